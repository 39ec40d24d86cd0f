using System.Collections.Generic;

/// <summary>
/// 户型漫游 (a plan of layout_move.xml with its rooms)
/// </summary>
public class LayoutMoveData
{
    public string Title;
    public List<LMoveData> Datas;

    public LayoutMoveData(string title, List<LMoveData> datas)
    {
        Title = title;
        Datas = datas;
    }
}
