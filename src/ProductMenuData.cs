/// <summary>
/// 产品菜单数据 (one node of products_menu.xml, as EditProduct edits it)
/// </summary>
public class ProductMenuData
{
    public string Id = string.Empty;
    public string Name = string.Empty;
    public string ParentId = string.Empty;
    public string Prodiy = string.Empty;
    public string Type = string.Empty;

    public ProductMenuData() { }

    public ProductMenuData(string tid, string title, string parentid, string prodiy, string type)
    {
        Id = tid;
        Name = title;
        ParentId = parentid;
        Prodiy = prodiy;
        Type = type;
    }
}
