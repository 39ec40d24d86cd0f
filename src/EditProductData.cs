/// <summary>
/// 编辑产品数据 (one node of products_content.xml, as EditProduct edits it; image names are file names)
/// </summary>
public class EditProductData
{
    public string Id;
    public string Name;
    public string Src;
    public string Puthumb;
    public string Bigthumb;
    public string Type;
    public string ParentId;
    public string Ptitle;
    public string Size;

    public EditProductData(string cid, string title, string src, string puthumb, string bigthumb, string protype, string parentid, string ptitle, string size)
    {
        Id = cid;
        Name = title;
        Src = src;
        Puthumb = puthumb;
        Bigthumb = bigthumb;
        Type = protype;
        ParentId = parentid;
        Ptitle = ptitle;
        Size = size;
    }
}
