using UnityEngine;

/// <summary>
/// 户型漫游点 (a room of layout_move.xml)
/// </summary>
public class LMoveData
{
    public string Title;
    public Vector3 Position;
    public string MoveScene;

    public LMoveData(string title, Vector3 position, string movescene)
    {
        Title = title;
        Position = position;
        MoveScene = movescene;
    }
}
