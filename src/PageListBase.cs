/*
 * Recycles one page of row objects over a longer Items list. The rows are made once, in a number
 * set by the subclass's AdaptiveScreen. Each page change clears them all, raises the click
 * blocker, and hands the page's slice of Items to SetPageOrItems. A page turn runs a subclass
 * animation, then puts List back and shows the new page, and the turning flag blocks other turns
 * meanwhile. Deleting removes the item from Items and chooses which page to redraw.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 分页列表：pageItems 个预制对象循环显示 Items 的一页
/// </summary>
public abstract class PageListBase : MonoBehaviour
{
    public RectTransform List;
    /// <summary>
    /// 加载页面时阻挡点击
    /// </summary>
    public GameObject ColliderGamgObject;
    public GameObject ItemBase;
    public Text PageText;
    /// <summary>
    /// Copied from GlobalClass when the component is created.
    /// </summary>
    [NonSerialized] public float AnimSpeed = GlobalClass.AnimSpeed;
    [NonSerialized] public int pageItems;
    [NonSerialized] public GameObject[] GameObjectItems;
    [NonSerialized] public ArrayList Items = new ArrayList();
    private int page;
    private bool turning;

    void Start()
    {
        CreatItems();
    }

    /// <summary>
    /// 按屏幕大小生成一页的预制对象
    /// </summary>
    private void CreatItems()
    {
        // This guard makes the rows get built once, whether SetItems or Start runs first.
        if (GameObjectItems != null)
        {
            return;
        }
        AdaptiveScreen();
        ItemBase.SetActive(false);
        GameObjectItems = new GameObject[pageItems];
        for (int i = 0; i < pageItems; i++)
        {
            GameObject Item = Instantiate(ItemBase) as GameObject;
            Item.transform.SetParent(List, false);
            ClearItem(Item);
            GameObjectItems[i] = Item;
        }
    }

    public void SetItems(ArrayList items)
    {
        CreatItems();
        Items = items;
        ShowPage(0);
    }

    private int PageCount()
    {
        // Ceiling division with a minimum of 1. For example, 0 items give 1 page, and 10 items
        // with 4 rows give 3.
        return Mathf.Max(1, (Items.Count + pageItems - 1) / pageItems);
    }

    private void ShowPage(int index)
    {
        // Clamping keeps start inside Items, so GetRange never gets a negative count. For example,
        // page 2 of 10 items with 4 rows takes items 8 and 9, and no items give an empty range.
        page = Mathf.Clamp(index, 0, PageCount() - 1);
        foreach (GameObject Item in GameObjectItems)
        {
            ClearItem(Item);
        }
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(true);
        }
        int start = page * pageItems;
        SetPageOrItems(Items.GetRange(start, Mathf.Min(pageItems, Items.Count - start)));
        ShowPageText();
    }

    private void ShowPageText()
    {
        if (PageText != null)
        {
            PageText.text = (page + 1) + "/" + PageCount();
        }
    }

    /// <summary>
    /// 下一页
    /// </summary>
    public void NextPage()
    {
        if (!turning && page < PageCount() - 1)
        {
            TurnPage(page + 1, true);
        }
    }

    /// <summary>
    /// 上一页
    /// </summary>
    public void ProPage()
    {
        if (!turning && page > 0)
        {
            TurnPage(page - 1, false);
        }
    }

    private void TurnPage(int index, bool next)
    {
        turning = true;
        Vector2 start = List.anchoredPosition;
        ChangePageAmimationOnCompleteEvent Complete = () =>
        {
            // The animation's end position is undone before the next page is drawn.
            List.anchoredPosition = start;
            turning = false;
            ShowPage(index);
        };
        if (next)
        {
            NextPageAnimation(List, Complete);
        }
        else
        {
            ProPageAnimation(List, Complete);
        }
    }

    /// <summary>
    /// 对象在 Items 中的序号
    /// </summary>
    public int GetIndexInItems(GameObject item)
    {
        // Row position plus the page's start. For example, the third row on page 1 with 4 rows is
        // item 6.
        return page * pageItems + Array.IndexOf(GameObjectItems, item);
    }

    /// <summary>
    /// 从列表中删除对象
    /// </summary>
    public void DeleteItem(GameObject item)
    {
        int index = Array.IndexOf(GameObjectItems, item);
        int ItemsIndex = GetIndexInItems(item);
        // ItemsIndex was computed before the removal, from the current page.
        Items.RemoveAt(ItemsIndex);
        if (Items.Count == 0)
        {
            // The list is now empty. By default page 0 is shown, which clears every row.
            DeleteFirstItem(item);
        }
        else if (index == 0 && ItemsIndex >= Items.Count)
        {
            // The only row of the last page was removed, so the previous page is shown. For
            // example, with 9 items and 4 rows, deleting item 8 leaves 8 items on 2 pages.
            ShowPage(page - 1);
        }
        else
        {
            // By default the same page is redrawn, so later items move up one row.
            DeleteUpdateItems(index, ItemsIndex);
        }
        // The page count may have dropped, and an override of the methods above might not refresh
        // the text.
        ShowPageText();
    }

    public abstract void ClearItem(GameObject Item);
    public abstract void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete);
    public abstract void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete);
    public abstract void SetPageOrItems(ArrayList Items);
    public abstract void AdaptiveScreen();

    /// <summary>
    /// 删除最后一个对象
    /// </summary>
    public virtual void DeleteFirstItem(GameObject Item)
    {
        ShowPage(0);
    }

    /// <summary>
    /// 删除后更新显示：index 为对象于显示集合中的序号，ItemsIndex 为其于总集合中的序号（即删除后接替它的对象）
    /// </summary>
    public virtual void DeleteUpdateItems(int index, int ItemsIndex)
    {
        ShowPage(page);
    }
}
