using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 用户产品列表：每行显示图片、名称、尺寸，可编辑或删除
/// </summary>
public class EditProductGridView : MonoBehaviour
{
    public delegate bool DeleteItemHandle(string Id);
    public delegate void EditItemHandle(string Id);
    public event DeleteItemHandle DeleteItem;
    public event EditItemHandle EditItem;
    public RectTransform Content;
    public GameObject ItemBase;
    private readonly List<EditProductData> items = new List<EditProductData>();
    private readonly List<GameObject> Rows = new List<GameObject>();

    public List<EditProductData> Items
    {
        get { return items; }
        set
        {
            ClearGridView();
            foreach (EditProductData Data in value)
            {
                AddItem(Data);
            }
        }
    }

    public void ClearGridView()
    {
        foreach (GameObject Row in Rows)
        {
            Row.transform.SetParent(null, false);
            Destroy(Row);
        }
        Rows.Clear();
        items.Clear();
    }

    public void AddItem(EditProductData data)
    {
        ItemBase.SetActive(false);
        GameObject Row = Instantiate(ItemBase) as GameObject;
        Row.transform.SetParent(Content, false);
        Row.SetActive(true);
        items.Add(data);
        Rows.Add(Row);
        SetRow(Row, data);
        Row.transform.Find("DeleteBtn").GetComponent<Button>().onClick.AddListener(() => Delete(Row));
        Row.transform.Find("EditBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (EditItem != null)
            {
                EditItem(items[Rows.IndexOf(Row)].Id);
            }
        });
    }

    public void UpdateItem(EditProductData data)
    {
        int Index = items.FindIndex(Item => Item.Id == data.Id);
        if (Index >= 0)
        {
            items[Index] = data;
            SetRow(Rows[Index], data);
        }
    }

    private void SetRow(GameObject Row, EditProductData data)
    {
        Row.name = data.Id;
        Row.transform.Find("ProductName").GetComponent<Text>().text = data.Name;
        Row.transform.Find("ProductSize").GetComponent<Text>().text = data.Size;
        Row.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(GlobalClass.GetProduct_Path() + "/" + data.Src, true);
    }

    private void Delete(GameObject Row)
    {
        int Index = Rows.IndexOf(Row);
        if (DeleteItem != null && DeleteItem(items[Index].Id))
        {
            Rows.RemoveAt(Index);
            items.RemoveAt(Index);
            Row.transform.SetParent(null, false);
            Destroy(Row);
        }
        else
        {
            UguiMessageBox.Show("Message", "Delete failed, please try again");
        }
    }
}
