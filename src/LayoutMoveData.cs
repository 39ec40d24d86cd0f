using System.Collections.Generic;

/// <summary>
/// 户型漫游 (the rooms of a plan of layout_move.xml)
/// </summary>
public class LayoutMoveData
{
    public List<LMoveData> Datas;

    public LayoutMoveData(string title, List<LMoveData> datas)
    {
        Datas = datas;
    }
}
