using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 收藏列表: the favourites whose products are in the catalogue; clicking one opens it in Product.
/// </summary>
public class ProductFavorites : MonoBehaviour
{
    public GameObject ItemBase;
    public RectTransform List;
    public Text MessageText;
    public Button CloseButton;

    public static void Show(ArrayList items)
    {
        GameObject go = Instantiate(Resources.Load("ProductFavorites")) as GameObject;
        go.name = "ProductFavorites";
        ProductFavorites view = go.GetComponent<ProductFavorites>();
        int count = 0;
        foreach (ProductFavoriteData favorite in items)
        {
            if (!GlobalClass.Products.ContainsKey(favorite.ProId))
            {
                continue;
            }
            ProductData data = GlobalClass.Products[favorite.ProId];
            GameObject item = Instantiate(view.ItemBase) as GameObject;
            // Named by the product id, as the product list's items, for Product_Click.
            item.name = data.Id;
            item.transform.SetParent(view.List, false);
            item.SetActive(true);
            item.transform.Find("ProductName").GetComponent<Text>().text = "No.：" + data.Name;
            item.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(data.MinPath, true);
            item.GetComponent<Button>().onClick.AddListener(() => view.Item_Click(item));
            count++;
        }
        view.MessageText.text = count == 0 ? "No favorites yet" : string.Empty;
    }

    void Awake()
    {
        ItemBase.SetActive(false);
        CloseButton.onClick.AddListener(Close_Click);
    }

    /// <summary>
    /// Opens the product as a click in the product list does.
    /// </summary>
    public void Item_Click(GameObject Item)
    {
        Close_Click();
        Product.Init.PPage.ItemClick(Item.GetComponent<Button>());
    }
    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
