/// <summary>
/// 收藏数据 (one favourite; the app keeps its product id)
/// </summary>
public class ProductFavoriteData
{
    public string ProId;

    public ProductFavoriteData(string id, string proid)
    {
        ProId = proid;
    }
}
