using UnityEngine;

/// <summary>
/// 户型图上的点 (a labelled point of the floor plan, set in the Inspector)
/// </summary>
[System.Serializable]
public class HXFPointInformation
{
    public string Text;
    public Vector2 Position;
}
