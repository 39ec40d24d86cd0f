using System.Collections.Generic;

/// <summary>
/// 产品数据 (one node of products_content.xml); the image paths are full file paths
/// </summary>
public class ProductData
{
    public string Id;
    public string ParentId;
    public string Type;
    public string Name;
    public string Ptitle;
    public string Size;
    public string MinPath;
    public string PavPath;
    public string BigPath;
    public List<string> Xiaoguo;
    public List<PeiJian> Peijian;

    public ProductData(string cid, string parentid, string protype, string title, string src, string puthumb, string bigthumb, string size, string ptitle, List<string> xiaoguo, List<PeiJian> peijian)
    {
        Id = cid;
        ParentId = parentid;
        Type = protype;
        Name = title;
        Ptitle = ptitle;
        Size = size;
        Xiaoguo = xiaoguo;
        Peijian = peijian;
        if (cid == string.Empty)
        {
            MinPath = PavPath = BigPath = string.Empty;
            return;
        }
        // The user's own uploads live in the user folder, the brand's products in the product folder.
        string dir = parentid == GlobalClass.UserProductPid ? GlobalClass.GetUserProduct_Path() : GlobalClass.GetProduct_Path();
        MinPath = dir + "/" + src;
        PavPath = puthumb == string.Empty ? string.Empty : dir + "/" + puthumb;
        BigPath = dir + "/" + bigthumb;
    }

    public static ProductData GetEmpty()
    {
        return new ProductData(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, new List<string>(), new List<PeiJian>());
    }
}
