/*
 * Base for editable lists. Each item gets a row copied from the hidden ItemBase under Content, and
 * items and Rows stay aligned by index. Subclasses fill a row in SetRow, wire its second button in
 * AddRowButton and decide deletions in DeleteData. The base wires DeleteBtn and removes the item
 * and its row only when DeleteData returns true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 编辑列表：每项一行，行的删除按钮先问 DeleteData，返回 true 才移除该行
/// </summary>
public abstract class EditGridView<T> : MonoBehaviour
{
    public RectTransform Content;
    public GameObject ItemBase;
    protected readonly List<T> items = new List<T>();
    protected readonly List<GameObject> Rows = new List<GameObject>();

    public List<T> Items
    {
        get { return items; }
        set
        {
            // Old rows are destroyed first, so the list ends up holding just the given values.
            ClearGridView();
            foreach (T Data in value)
            {
                AddItem(Data);
            }
        }
    }

    public void ClearGridView()
    {
        foreach (GameObject Row in Rows)
        {
            // Unparenting takes the row out of Content's layout at once, because Destroy acts only
            // at the end of the frame.
            Row.transform.SetParent(null, false);
            Destroy(Row);
        }
        Rows.Clear();
        items.Clear();
    }

    public void AddItem(T data)
    {
        ItemBase.SetActive(false);
        GameObject Row = Instantiate(ItemBase) as GameObject;
        Row.transform.SetParent(Content, false);
        Row.SetActive(true);
        items.Add(data);
        Rows.Add(Row);
        SetRow(Row, data);
        Row.transform.Find("DeleteBtn").GetComponent<Button>().onClick.AddListener(() => Delete(Row));
        AddRowButton(Row);
    }

    /// <summary>
    /// 显示一项（行名为其 Id）
    /// </summary>
    protected abstract void SetRow(GameObject Row, T data);
    /// <summary>
    /// 行的第二个按钮（修改或编辑）
    /// </summary>
    protected abstract void AddRowButton(GameObject Row);
    protected abstract bool DeleteData(T data);

    private void Delete(GameObject Row)
    {
        // The index is looked up at click time, since earlier deletions shift positions.
        int Index = Rows.IndexOf(Row);
        if (DeleteData(items[Index]))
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
