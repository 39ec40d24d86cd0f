/*
 * Opens a picker of catalogue products. Show builds one toggle item per product, skipping the
 * user's uploads and any id that is a key of existing. Confirm_Click reads the toggles back by
 * item name and passes the chosen ids to the stored callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 产品选择: the catalogue's products, except the user's own uploads and those already listed, each
/// with a toggle; confirm calls back with the ids chosen.
/// </summary>
public class ProductViewer : MonoBehaviour
{
    public GameObject ItemBase;
    public RectTransform List;
    public Button ConfirmButton;
    public Button CloseButton;
    private UnityAction<ArrayList> CallBack;

    public static void Show(Hashtable existing, UnityAction<ArrayList> callback)
    {
        GameObject go = Instantiate(Resources.Load("ProductViewer")) as GameObject;
        go.name = "ProductViewer";
        ProductViewer view = go.GetComponent<ProductViewer>();
        view.CallBack = callback;
        foreach (ProductData data in GlobalClass.Products.Values)
        {
            // Only the keys of existing are checked, so its values play no part here.
            if (data.ParentId == GlobalClass.UserProductPid || existing.ContainsKey(data.Id))
            {
                continue;
            }
            GameObject item = Instantiate(view.ItemBase) as GameObject;
            // The item's name carries the product id, and Confirm_Click reads it back from there.
            item.name = data.Id;
            item.transform.SetParent(view.List, false);
            item.SetActive(true);
            item.transform.Find("ProductName").GetComponent<Text>().text = "No.：" + data.Name + "\nSize：" + data.Size;
            item.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(data.MinPath, true);
            item.GetComponent<Toggle>().isOn = false;
        }
    }

    void Awake()
    {
        ItemBase.SetActive(false);
        ConfirmButton.onClick.AddListener(Confirm_Click);
        CloseButton.onClick.AddListener(Close_Click);
    }

    public void Confirm_Click()
    {
        ArrayList ids = new ArrayList();
        for (int i = 0; i < List.childCount; i++)
        {
            if (List.GetChild(i).GetComponent<Toggle>().isOn)
            {
                ids.Add(List.GetChild(i).name);
            }
        }
        // With nothing ticked, the view stays open and shows a message instead of calling back
        // with an empty list.
        if (ids.Count == 0)
        {
            UguiMessageBox.Show("Message", "Please select the product");
            return;
        }
        // Closing comes before the callback, but Destroy only takes effect at the end of the
        // frame.
        Close_Click();
        CallBack(ids);
    }
    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
