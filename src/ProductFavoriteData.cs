/// <summary>
/// 收藏数据 (one favourite: its id and the product id)
/// </summary>
public class ProductFavoriteData
{
    public string Id;
    public string ProId;

    public ProductFavoriteData(string id, string proid)
    {
        Id = id;
        ProId = proid;
    }
}
