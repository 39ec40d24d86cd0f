/*
 * Edit list for product menu entries. Each row shows a name field, a type dropdown and a DIY
 * toggle. ChangeBtn sends an edited copy to ChangeItem, and deletion is decided by DeleteItem.
 * With no handler attached, both report failure.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 用户产品类型列表：每行可修改名称、类型、DIY 显示，或删除
/// </summary>
public class EditMenuGridView : EditGridView<ProductMenuData>
{
    public delegate bool DeleteItemHandle(string Id);
    public delegate bool ChangeItemHandle(ProductMenuData Data);
    public event DeleteItemHandle DeleteItem;
    public event ChangeItemHandle ChangeItem;

    protected override void SetRow(GameObject Row, ProductMenuData data)
    {
        Row.name = data.Id;
        Row.transform.Find("NameInputField").GetComponent<InputField>().text = data.Name;
        Dropdown TypeDropdown = Row.transform.Find("TypeDropdown").GetComponent<Dropdown>();
        // The three options are added only once per row, because SetRow runs again after each
        // change.
        if (TypeDropdown.options.Count == 0)
        {
            foreach (string Caption in new string[] { "Default", "Background wall", "Waist line" })
            {
                TypeDropdown.options.Add(new Dropdown.OptionData(Caption));
            }
        }
        // The stored type is mapped to its caption and looked up among the options; a negative
        // result is raised to the first option.
        TypeDropdown.value = Mathf.Max(0, EditProduct.GetTypeDropdownValue(TypeDropdown.options, EditProduct.GetTextType(data.Type)));
        // The toggle is on when Prodiy is "0"; Change maps it back the same way.
        Row.transform.Find("DiyToggle").GetComponent<Toggle>().isOn = data.Prodiy == "0";
    }

    protected override void AddRowButton(GameObject Row)
    {
        Row.transform.Find("ChangeBtn").GetComponent<Button>().onClick.AddListener(() => Change(Row));
    }

    protected override bool DeleteData(ProductMenuData data)
    {
        return DeleteItem != null && DeleteItem(data.Id);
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
        // Id and ParentId come from the old entry; only the name, DIY flag and type come from the
        // row.
        ProductMenuData Data = new ProductMenuData(Old.Id, Name, Old.ParentId, Prodiy, Type);
        if (ChangeItem != null && ChangeItem(Data))
        {
            items[Index] = Data;
            SetRow(Row, Data);
            UguiNoticeBox.Show("Success");
        }
        else
        {
            // On failure the row is redrawn from the old data, undoing the user's edits.
            SetRow(Row, Old);
            UguiMessageBox.Show("Message", "Modify failed, please try again");
        }
    }
}
