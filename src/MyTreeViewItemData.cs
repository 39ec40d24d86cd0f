/// <summary>
/// 树形菜单节点数据
/// </summary>
public class MyTreeViewItemData
{
    public string Id;
    public string ParentId;
    public string Title;

    /// <summary>
    /// Stores the node's id, parent id and title. MyTreeView links nodes by matching ParentId to
    /// another node's Id.
    /// </summary>
    public MyTreeViewItemData(string id, string parentId, string title)
    {
        Id = id;
        ParentId = parentId;
        Title = title;
    }
}
