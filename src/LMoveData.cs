using UnityEngine;

/// <summary>
/// 户型漫游点 (a room of layout_move.xml: its position and the scene it moves to)
/// </summary>
public class LMoveData
{
    public Vector3 Position;
    public string MoveScene;

    public LMoveData(string title, Vector3 position, string movescene)
    {
        Position = position;
        MoveScene = movescene;
    }
}
