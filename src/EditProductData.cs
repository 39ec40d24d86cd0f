/// <summary>
/// 编辑产品数据 (one node of products_content.xml, as the product list shows it; Src is a file name)
/// </summary>
public class EditProductData
{
    public string Id;
    public string Name;
    public string Src;
    public string ParentId;
    public string Size;

    public EditProductData(string cid, string title, string src, string puthumb, string bigthumb, string protype, string parentid, string ptitle, string size)
    {
        Id = cid;
        Name = title;
        Src = src;
        ParentId = parentid;
        Size = size;
    }
}
