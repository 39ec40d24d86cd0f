/*
 * Edit list for products. Each row shows the product image, loaded from the product folder by Src,
 * along with its name and size. EditBtn hands the Id to EditItem, deletion is decided by
 * DeleteItem, and UpdateItem redraws the row whose Id matches.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 用户产品列表：每行显示图片、名称、尺寸，可编辑或删除
/// </summary>
public class EditProductGridView : EditGridView<EditProductData>
{
    public delegate bool DeleteItemHandle(string Id);
    public delegate void EditItemHandle(string Id);
    public event DeleteItemHandle DeleteItem;
    public event EditItemHandle EditItem;

    public void UpdateItem(EditProductData data)
    {
        // Matched by Id; data whose Id is not in the list is ignored.
        int Index = items.FindIndex(Item => Item.Id == data.Id);
        if (Index >= 0)
        {
            items[Index] = data;
            SetRow(Rows[Index], data);
        }
    }

    protected override void SetRow(GameObject Row, EditProductData data)
    {
        Row.name = data.Id;
        Row.transform.Find("ProductName").GetComponent<Text>().text = data.Name;
        Row.transform.Find("ProductSize").GetComponent<Text>().text = data.Size;
        Row.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(GlobalClass.GetProduct_Path() + "/" + data.Src, true);
    }

    protected override void AddRowButton(GameObject Row)
    {
        Row.transform.Find("EditBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (EditItem != null)
            {
                // The row's position is found at click time, since deletions can shift it.
                EditItem(items[Rows.IndexOf(Row)].Id);
            }
        });
    }

    protected override bool DeleteData(EditProductData data)
    {
        return DeleteItem != null && DeleteItem(data.Id);
    }
}
