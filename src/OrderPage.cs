/*
 * Paged order list on PageListBase. The page size is how many rows of ItemHeight fit the screen
 * height, and page turns slide the list 1000 units sideways. Showing a page runs a coroutine that,
 * row by row, downloads each order's small thumbnail, fills the row's ManageOrderBase and wires
 * its button to OnItemClick. A newer page stops a load that is still running.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 订单列表：每行一个 ManageOrderBase，行名为订单 id
/// </summary>
public class OrderPage : PageListBase
{
    [Serializable]
    public class OrderClickEvent : UnityEvent<GameObject> { }
    /// <summary>
    /// 点击订单行（场景中绑定 ManageOrderAdmin.ShowInformation）
    /// </summary>
    public OrderClickEvent OnItemClick = new OrderClickEvent();
    public float ItemHeight = 150;

    public override void AdaptiveScreen()
    {
        RectTransform RT = GetComponent<RectTransform>();
        float ListHeight = GlobalClass.GetScaleSceneHeight() - Mathf.Abs(RT.offsetMax.y) - Mathf.Abs(RT.offsetMin.y);
        // For example, a list height of 700 with rows of 150 gives 4 rows. A very short screen
        // still gets 1 row.
        pageItems = Mathf.Max(1, Mathf.FloorToInt(ListHeight / ItemHeight));
    }

    public override void ClearItem(GameObject Item)
    {
        Item.SetActive(false);
        // The placeholder name stays until ILoadItems names the row after an order id.
        Item.name = "object";
        Item.GetComponent<ManageOrderBase>().Clear();
    }

    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // Moves List, not the transform parameter. PageListBase restores the position in Complete.
        List.DOLocalMoveX(-1000, AnimSpeed).OnComplete(() => Complete());
    }

    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        List.DOLocalMoveX(1000, AnimSpeed).OnComplete(() => Complete());
    }

    public override void SetPageOrItems(ArrayList Items)
    {
        // The coroutine is started by name so it can be stopped by name. An earlier page still
        // loading is cut off before it fills more rows.
        StopCoroutine("ILoadItems");
        StartCoroutine("ILoadItems", Items);
    }

    IEnumerator ILoadItems(ArrayList Items)
    {
        for (int i = 0; i < Items.Count; i++)
        {
            OrderData Data = (OrderData)Items[i];
            GameObject Item = GameObjectItems[i];
            Item.name = Data.Id;
            Sprite MinImage = null;
            if (!string.IsNullOrEmpty(Data.MinThumb))
            {
                WWW Www = new WWW(Data.MinThumb);
                // Rows fill one after another, each waiting for its own thumbnail download.
                yield return Www;
                if (string.IsNullOrEmpty(Www.error))
                {
                    MinImage = ImageTool.LoadSpritSelfZoomByPath(Www.texture, 160, 90, true, true, false);
                }
                else
                {
                    Debug.Log(Www.error);
                }
            }
            Item.GetComponent<ManageOrderBase>().SetOrderInformation(Data.OrderId, Data.Time, Data.Shipping, Data.Total, Data.Paid, Data.State, Data.UserName, Data.Phone, Data.Address, MinImage, Data.Thumb);
            Button Btn = Item.GetComponent<Button>();
            // Removing the earlier listeners keeps a single click handler on a reused row.
            Btn.onClick.RemoveAllListeners();
            Btn.onClick.AddListener(() => OnItemClick.Invoke(Item));
            Item.SetActive(true);
        }
        // The click blocker raised by ShowPage is hidden only after every row of the page is
        // filled.
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(false);
        }
        Resources.UnloadUnusedAssets();
    }
}
