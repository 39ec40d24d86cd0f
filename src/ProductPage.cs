/*
 * Shows one page of products in a five-column grid and reports clicks on its items. AdaptiveScreen
 * sizes the grid and sets pageItems from the available height. SetPageOrItems fills the visible
 * items one per frame from ProductData and names each item after its product id, so Item_Click
 * subscribers and Collection_Click can recover the product from the GameObject name. Page changes
 * slide the list off-screen before the completion callback runs, and Collection_Click posts a
 * favorite to the server.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;


#region 列表类
/// <summary>
/// 产品列表
/// </summary>
public class ProductPage : PageListBase
{

    public float MaxSpacingY = 40;
    /// <summary>
    /// 清空单项
    /// </summary>
    /// <param name="Item"></param>
    public override void ClearItem(GameObject Item)
    {
        // Resets the name to "object" so that a cleared slot no longer carries a product id.
        Item.SetActive(false);
        Item.name = "object";
        Item.transform.FindChild("ProductName").GetComponent<Text>().text = string.Empty;
        Item.transform.FindChild("ProductImage").GetComponent<Image>().sprite = null;
    }

    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // Slides the list 1000 units left and only then calls Complete; ProPageAnimation mirrors
        // this to the right.
        List.GetComponent<RectTransform>().DOLocalMoveX(-1000, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }
    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        List.GetComponent<RectTransform>().DOLocalMoveX(1000, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    public override void SetPageOrItems(ArrayList Items)
    {
        // Stopping the running fill first keeps a page change from mixing the items of two pages.
        StopCoroutine("ISetProduct");
        StartCoroutine("ISetProduct", Items);
    }
    public override void AdaptiveScreen()
    {
        GridLayoutGroup GridLayout = List.GetComponent<GridLayoutGroup>();
        // tabH is the screen height minus the panel's top and bottom offsets and 60, raised to at
        // least one cell. For example, 1080 minus offsets 100 and 100 and 60 gives 820; a cell
        // height of 250 gives 3 rows, and padding of 10 + 10 gives spacing (820-750-20)/2 = 25,
        // capped at MaxSpacingY. A page then holds 15 items.
        float tabH = (GlobalClass.GetScaleSceneHeight() - Mathf.Abs(GetComponent<RectTransform>().offsetMax.y) - Mathf.Abs(GetComponent<RectTransform>().offsetMin.y) - 60);
        if (tabH < GridLayout.cellSize.y)
        {
            tabH = GridLayout.cellSize.y;
        }
        int Hcount = Mathf.FloorToInt(tabH / GridLayout.cellSize.y);
        float spaceY = 0;
        if (Hcount > 1)
        {
            spaceY = (tabH - Hcount * GridLayout.cellSize.y - GridLayout.padding.top - GridLayout.padding.bottom) / (Hcount - 1);
        }
        if (spaceY > MaxSpacingY)
        {
            spaceY = MaxSpacingY;
        }
        GridLayout.spacing = new Vector2(GridLayout.spacing.x, spaceY);
        pageItems = Hcount * 5;

        // The list is resized to exactly five columns and Hcount rows, using the spacing chosen
        // above.
        float tabW = 5 * GridLayout.cellSize.x + 4 * GridLayout.spacing.x + GridLayout.padding.left + GridLayout.padding.right;
        float tabH1 = Hcount * GridLayout.cellSize.y + (Hcount - 1) * GridLayout.spacing.y + GridLayout.padding.top + GridLayout.padding.bottom;
        List.sizeDelta = new Vector2(tabW, tabH1);
    }
    IEnumerator ISetProduct(ArrayList Items)

    {
        // Items must not outnumber GameObjectItems, since both are indexed by i; the collection
        // icon is hidden when offline (Loginway "0") and for role "5".
        for (int i = 0; i < Items.Count; i++)
        {
            var data = (ProductData)Items[i];
            GameObjectItems[i].transform.FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(data.MinPath, true);
            if ((UserDataHelper.Loginway=="0")||(UserDataHelper.Role=="5"))//如果是离线或者是免费用户
            {
                GameObjectItems[i].transform.FindChild("Collection").gameObject.SetActive(false);
            }
            else
            {
                GameObjectItems[i].transform.FindChild("Collection").gameObject.SetActive(true);
            }
            // Product_Click and Collection_Click read this product id back from the item's name.
            GameObjectItems[i].name = data.Id;
            GameObjectItems[i].transform.FindChild("ProductName").GetComponent<Text>().text = "No.：" + data.Name;
            GameObjectItems[i].SetActive(true);
            // Yielding after each item spreads the image loading over several frames.
            yield return null;
        }

        // The collider object is switched off only after the whole page has been filled.
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(false);
        }
        Resources.UnloadUnusedAssets();
    }
    public delegate void ItemClickEventHandler(Button Btn);
    public event ItemClickEventHandler Item_Click;
    public void ItemClick(Button Btn)
    {
        if (Item_Click != null)
        {
            Item_Click(Btn);
        }
    }

    /// <summary>
    /// 收藏
    /// </summary>
    /// <param name="Item"></param>
    public void Collection_Click(GameObject Item)
    {
        // Sends a pointer exit to the item first, so its tooltip is gone before the waiting dialog
        // appears.
        ExecuteEvents.Execute<IPointerExitHandler>(Item, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);//移除ToolTip
        string Id = Item.name;
        UpdateCollection(Id);//向服务器发送收藏信息
    }
    void UpdateCollection(string Pid)
    {
        //向服务器添加
        WWWForm form = new WWWForm();
        form.AddField("a", "Add_Userfavorite");
        form.AddField("proid", Pid);
        form.AddField("username", UserDataHelper.User_Name);
        form.AddField("brandid", UserDataHelper.Brand);
        WWW www = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("Waiting...", www, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // A reply of "1" shows success and "-1*text" shows the text; any other reply shows
                // nothing.
                string[] result = WWWResult.text.Split('*');
                switch (result[0])
                {
                    case "1":
                        UguiNoticeBox.Show("Success");
                        break;
                    case "-1":
                        UguiNoticeBox.Show(result[1]);
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Add failed. Check network connection");
            }
        });
    }

}
#endregion
