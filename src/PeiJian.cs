using System.Collections.Generic;

/// <summary>
/// 配件 (an accessory of a product)
/// </summary>
public class PeiJian
{
    public string Name;
    public string Size;
    private string ProductId;

    public PeiJian(string id, string num, string size)
    {
        ProductId = id;
        Name = num;
        Size = size;
    }

    /// <summary>
    /// The big image of the accessory's product, read when shown (the products are still being read when this is built).
    /// </summary>
    public string Image
    {
        get
        {
            ProductData data;
            return GlobalClass.Products != null && GlobalClass.Products.TryGetValue(ProductId, out data) ? data.BigPath : string.Empty;
        }
    }
}
