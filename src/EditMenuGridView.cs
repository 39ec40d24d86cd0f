using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 用户产品类型列表：每行可修改名称、类型、DIY 显示，或删除
/// </summary>
public class EditMenuGridView : MonoBehaviour
{
    public delegate bool DeleteItemHandle(string Id);
    public delegate bool ChangeItemHandle(ProductMenuData Data);
    public event DeleteItemHandle DeleteItem;
    public event ChangeItemHandle ChangeItem;
    public RectTransform Content;
    public GameObject ItemBase;
    private readonly List<ProductMenuData> items = new List<ProductMenuData>();
    private readonly List<GameObject> Rows = new List<GameObject>();

    public List<ProductMenuData> Items
    {
        get { return items; }
        set
        {
            ClearGridView();
            foreach (ProductMenuData Data in value)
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

    public void AddItem(ProductMenuData data)
    {
        ItemBase.SetActive(false);
        GameObject Row = Instantiate(ItemBase) as GameObject;
        Row.name = data.Id;
        Row.transform.SetParent(Content, false);
        Row.SetActive(true);
        items.Add(data);
        Rows.Add(Row);
        SetRow(Row, data);
        Row.transform.Find("DeleteBtn").GetComponent<Button>().onClick.AddListener(() => Delete(Row));
        Row.transform.Find("ChangeBtn").GetComponent<Button>().onClick.AddListener(() => Change(Row));
    }

    private void SetRow(GameObject Row, ProductMenuData data)
    {
        Row.transform.Find("NameInputField").GetComponent<InputField>().text = data.Name;
        Dropdown TypeDropdown = Row.transform.Find("TypeDropdown").GetComponent<Dropdown>();
        if (TypeDropdown.options.Count == 0)
        {
            foreach (string Caption in new string[] { "Default", "Background wall", "Waist line" })
            {
                TypeDropdown.options.Add(new Dropdown.OptionData(Caption));
            }
        }
        TypeDropdown.value = Mathf.Max(0, EditProduct.GetTypeDropdownValue(TypeDropdown.options, EditProduct.GetTextType(data.Type)));
        Row.transform.Find("DiyToggle").GetComponent<Toggle>().isOn = data.Prodiy == "0";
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

    private void Change(GameObject Row)
    {
        int Index = Rows.IndexOf(Row);
        ProductMenuData Old = items[Index];
        string Name = Row.transform.Find("NameInputField").GetComponent<InputField>().text;
        if (Name == string.Empty)
        {
            UguiMessageBox.Show("Message", "Please enter a type name");
            return;
        }
        string Prodiy = Row.transform.Find("DiyToggle").GetComponent<Toggle>().isOn ? "0" : "1";
        string Type = EditProduct.GetTypeValue(Row.transform.Find("TypeDropdown").GetComponent<Dropdown>().captionText.text);
        ProductMenuData Data = new ProductMenuData(Old.Id, Name, Old.ParentId, Prodiy, Type);
        if (ChangeItem != null && ChangeItem(Data))
        {
            items[Index] = Data;
            SetRow(Row, Data);
            UguiNoticeBox.Show("Success");
        }
        else
        {
            SetRow(Row, Old);
            UguiMessageBox.Show("Message", "Modify failed, please try again");
        }
    }
}
