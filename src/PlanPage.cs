/*
 * Drives the paged list of saved plans on top of PageListBase, from which List, Items,
 * GameObjectItems and pageItems are inherited. AdaptiveScreen works out how many rows fit the
 * screen, SetPageOrItems fills the rows with thumbnails and details in a coroutine, and
 * DeleteUpdateItems shifts rows up after a delete. Each row is named "<id>*<plan name>", and the
 * row buttons split that name to reach the plan for restoring, deleting, sharing or listing its
 * pavings through ManagePaving. Restoring loads the plan's scene additively: either the DrawHome
 * scene, or a scene asset bundle checked against its database version.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using System.IO;
using UnityEngine.SceneManagement;
using System;
using System.Data;

public class PlanPage : PageListBase
{
    /// <summary>
    /// Holds the image path of the last plan that SharePlanImage passed to ShareController.
    /// </summary>
    public string ShareImagePath;
    /// <summary>
    /// Row height in layout units, used both to fit rows and as the smallest list height.
    /// </summary>
    public float ItemHeight = 100;

    /// <summary>
    /// 根据屏幕大小自适应显示方案列表
    /// </summary>
    public override void AdaptiveScreen()
    {
        VerticalLayoutGroup Layout = List.GetComponent<VerticalLayoutGroup>();
        // The available height is the scaled scene height minus the panel's top and bottom offsets
        // and a further 80, but never less than one row.
        float ListHeight = GlobalClass.GetScaleSceneHeight() - Mathf.Abs(GetComponent<RectTransform>().offsetMax.y) - Mathf.Abs(GetComponent<RectTransform>().offsetMin.y) - 80;
        if (ListHeight < ItemHeight)
        {
            ListHeight = ItemHeight;
        }
        // The padding is left out of the height that items fill, so the spacing is never negative.
        int ItemsCount = Mathf.Max(1, Mathf.FloorToInt((ListHeight - Layout.padding.top - Layout.padding.bottom) / ItemHeight));
        // For example, a list 560 high with padding of 10 at top and bottom fits floor(540 / 100)
        // = 5 rows, with (560 - 500 - 20) / 4 = 10 spacing. A single row gets no spacing, and
        // spacing is capped at 20.
        float Spacing = 0;
        if (ItemsCount > 1)
        {
            Spacing = (ListHeight - ItemsCount * ItemHeight - Layout.padding.top - Layout.padding.bottom) / (ItemsCount - 1);
        }
        if (Spacing > 20)
        {
            Spacing = 20;
        }
        Layout.spacing = Spacing;

        // Stored as the number of rows per page, which DeleteUpdateItems and IDeleteUpdateItems
        // rely on.
        pageItems = ItemsCount;
    }

    /// <summary>
    /// 将方案数据初始化
    /// </summary>
    /// <param name="Item">预制对象</param>
    public override void ClearItem(GameObject Item)
    {
        // A cleared row is hidden and renamed "object", so its name no longer splits into a plan
        // id and a plan name.
        Item.SetActive(false);
        Item.name = "object";
        Item.transform.Find("PlanNumber").GetComponent<Text>().text = string.Empty;
        Item.transform.Find("SceneNumber").GetComponent<Text>().text = string.Empty;
        Item.transform.Find("PlanTime").GetComponent<Text>().text = string.Empty;
        Item.transform.Find("PlanImage").GetComponent<Image>().sprite = null;
    }

    /// <summary>
    /// 翻页到下一页面的动画
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="Complete"></param>
    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // The list slides 900 units left over AnimSpeed, and Complete runs only once the tween
        // ends.
        List.GetComponent<RectTransform>().DOLocalMoveX(-900, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    /// <summary>
    /// 翻页到上一页面的动画
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="Complete"></param>
    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // Same as the next-page slide, but 900 units to the right.
        List.GetComponent<RectTransform>().DOLocalMoveX(900, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    /// <summary>
    /// 设置列表的数据
    /// </summary>
    /// <param name="Items"></param>
    public override void SetPageOrItems(ArrayList Items)
    {
        // Started by name, so StopCoroutine with the same name can stop it.
        StartCoroutine("ILoadItems", Items);
    }

    /// <summary>
    /// 加载页面数据
    /// </summary>
    /// <param name="Items"></param>
    /// <returns></returns>
    IEnumerator ILoadItems(ArrayList Items)
    {
        WWW Www = null;
        // Row i shows Items[i], so Items must hold no more entries than GameObjectItems. Each
        // thumbnail is awaited before its row is filled and shown, so rows appear one by one.
        for (int i = 0; i < Items.Count; i++)
        {
            PlanData Temp = (PlanData)Items[i];

            //显示方案缩略图
            Www = new WWW("file://" + GlobalClass.EscapeURL(Temp.Plan_Path + "/SceneImage.jpg"));
            yield return Www;
            // A missing thumbnail is logged, and the row is still filled and shown without a new
            // image.
            if (string.IsNullOrEmpty(Www.error))
            {
                GameObjectItems[i].transform.Find("PlanImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(Www.texture, 160, 90, true, true, false);
            }
            else
            {
                Debug.Log(Www.error);
            }
            Www.Dispose();

            GameObjectItems[i].name = Temp.Plan_Id + "*" + Temp.Plan_Name;
            // PlanNumber is i + 1, counted over the items handed in.
            GameObjectItems[i].transform.Find("PlanNumber").GetComponent<Text>().text = (i + 1).ToString();
            GameObjectItems[i].transform.Find("SceneNumber").GetComponent<Text>().text = Temp.Scene_Number;
            //免费用户无法分享微信方案，且不能之间自动下单
            if (UserDataHelper.Role == "5")
            {
                GameObjectItems[i].transform.Find("ProductShare").GetComponent<Button>().interactable = false;
                GameObjectItems[i].transform.Find("Sumbit").GetComponent<Button>().interactable = false;
            }
            GameObjectItems[i].transform.Find("PlanTime").GetComponent<Text>().text = Temp.Plan_Time;
            GameObjectItems[i].SetActive(true);
        }

        // The blocking collider, if one is set, is hidden once every row has been filled.
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(false);
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 删除方案
    /// </summary>
    public void Delete_Click(GameObject Item)
    {
        UguiMessageBox.Show("Message", "Are you sure you want to delete the plan?", UguiMessageButtonStyle.OkAndCanel, (Ubtn) =>
        {
            if (Ubtn == UguiMessageButton.Ok)
            {
                    //工程名称
                    string Plan_Name = Item.name.Split('*')[1];
                    // The row's position in Items comes from the inherited GetIndexInItems, and
                    // its PlanData gives the folder to remove.
                    int TempIndex = GetIndexInItems(Item);
                    PlanData TempPlanData = (PlanData)Items[TempIndex];
                    //在数据库中删除该方案
                    if (UserDataHelper.DeletePlan(Plan_Name))
                    {
                        // The scene number is read before DeleteItem changes the row. The scene
                        // check below runs after the database delete, so this plan's row no longer
                        // counts toward it.
                        string SceneNumber = Item.transform.Find("SceneNumber").GetComponent<Text>().text;
                        //删除工程
                        string tempPath = TempPlanData.Plan_Path;
                        // The folder and everything inside it are removed only after the database
                        // row is gone.
                        if (Directory.Exists(tempPath))
                        {
                            Directory.Delete(tempPath, true);
                        }

                        //检查数据表中是否还有对应的场景编号，如果没有才删除对应的场景编号
                        if (!UserDataHelper.ExistsSceneNumber(SceneNumber))
                        {
                            //删除当前设计中生成的场景图文件
                            File.Delete(GlobalClass.GetUser_FilePath() + "/DHPlan/" + SceneNumber + ".xml");
                        }

                        // The row leaves the list only when the database delete has succeeded.
                        DeleteItem(Item);
                    }
                    else
                    {
                        UguiMessageBox.Show("Message", "Delete failed, please try again");
                    }
                    Resources.UnloadUnusedAssets();
            }
        });
    }

    /// <summary>
    /// 删除对象-直接初始化
    /// </summary>
    /// <param name="Item"></param>
    public override void DeleteFirstItem(GameObject Item)
    {
        ClearItem(Item);
    }

    /// <summary>
    /// 删除对象-更新列表
    /// </summary>
    /// <param name="index">对象于显示集合中的序号</param>
    /// <param name="ItemsIndex">对象于总集合中的序号</param>
    public override void DeleteUpdateItems(int index, int ItemsIndex)
    {
        // Moves rows up from the deleted slot. While data remains, each slot copies the next
        // slot's texts, image and name, and the last slot is refilled from Items[ItemsIndex] by
        // IDeleteUpdateItems. The first slot past the data is cleared, which ends the loop. For
        // example, with 5 slots, a delete at slot 1 and ItemsIndex 1, slots 1 to 3 copy slots 2 to
        // 4, and slot 4 loads Items[4] if Items.Count is above 4; otherwise it is cleared.
        for (int i = index; i < pageItems; i++)
        {
            if (ItemsIndex < Items.Count)
            {
                if (i < pageItems - 1)
                {
                    GameObjectItems[i].name = GameObjectItems[i + 1].name;
                    // The number shown is the slot position plus one.
                    GameObjectItems[i].transform.Find("PlanNumber").GetComponent<Text>().text = (i + 1).ToString();
                    GameObjectItems[i].transform.Find("SceneNumber").GetComponent<Text>().text = GameObjectItems[i + 1].transform.Find("SceneNumber").GetComponent<Text>().text;
                    GameObjectItems[i].transform.Find("PlanTime").GetComponent<Text>().text = GameObjectItems[i + 1].transform.Find("PlanTime").GetComponent<Text>().text;
                    GameObjectItems[i].transform.Find("PlanImage").GetComponent<Image>().sprite = GameObjectItems[i + 1].transform.Find("PlanImage").GetComponent<Image>().sprite;
                    GameObjectItems[i].SetActive(true);
                }
                else
                {
                    StartCoroutine(IDeleteUpdateItems(ItemsIndex));
                }
            }
            else
            {
                ClearItem(GameObjectItems[i]);
                break;
            }
            ItemsIndex++;
        }
    }

    /// <summary>
    /// 删除照片后更新列表
    /// </summary>
    /// <param name="ItemIndex"></param>
    /// <returns></returns>
    IEnumerator IDeleteUpdateItems(int ItemIndex)
    {
        PlanData Temp = (PlanData)Items[ItemIndex];
        // The last slot's texts are filled and the row is shown at once, numbered pageItems as the
        // last position plus one. The frame wait lets the row appear before the thumbnail file is
        // read.
        GameObjectItems[pageItems - 1].name = Temp.Plan_Id + "*" + Temp.Plan_Name;
        GameObjectItems[pageItems - 1].transform.Find("PlanNumber").GetComponent<Text>().text = pageItems.ToString();
        GameObjectItems[pageItems - 1].transform.Find("SceneNumber").GetComponent<Text>().text = Temp.Scene_Number;
        GameObjectItems[pageItems - 1].transform.Find("PlanTime").GetComponent<Text>().text = Temp.Plan_Time;
        GameObjectItems[pageItems - 1].SetActive(true);

        yield return null;

        //显示缩略图
        WWW Www = new WWW("file://" + GlobalClass.EscapeURL(Temp.Plan_Path + "/SceneImage.jpg"));
        yield return Www;
        if (string.IsNullOrEmpty(Www.error))
        {
            // The width keeps the image's aspect ratio at a height of 90; a 1280 by 720 image
            // gives 1280 * 90 / 720 = 160.
            int Width = Mathf.FloorToInt(Www.texture.width * 90 / Www.texture.height);
            GameObjectItems[pageItems - 1].transform.Find("PlanImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(Www.texture, Width, 90, true, true, false);
        }
        Www.Dispose();
    }

    /// <summary>
    /// 还原方案
    /// </summary>
    /// <param name="Item"></param>
    public void RestorePlan(GameObject Item)
    {
        // Scene numbers starting with "DH" open the DrawHome scene and skip the VIP and file
        // checks below; all other scene numbers need a downloaded .unity3d scene file.
        string SceneNumber = Item.transform.Find("SceneNumber").GetComponent<Text>().text;

        //执行画图引擎场景还原
        if (SceneNumber.Substring(0, 2) == "DH")
        {
            string Plan_Name = Item.name.Split('*')[1];

            // The static fields record the plan name, the scene number and the current scene name
            // for the DrawHome scene, which is added on top of the current scene.
            PlanController.IsLoadPlan = true;
            PlanController.LoadPlanName = Plan_Name;
            DrawHome.UIController.PlanId = SceneNumber;
            GlobalClass.OpenSceneName = SceneNumber;
            GlobalClass.HideSceneName = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene("DrawHome", LoadSceneMode.Additive);
        }
        else
        {
            //验证免费用户无法加载收费的场景
            if (UserDataHelper.Role == "5")
            {
                // Role "5" users are stopped when the scene's scene_vip is "1", or when the scene
                // number matches no row or more than one.
                DataTable table = DataHelper.SelectSceneBySceneNumber(SceneNumber);
                if (table != null && table.Rows.Count == 1)
                {
                    string SceneVip = table.Rows[0]["scene_vip"].ToString();
                    if (SceneVip == "1")
                    {
                        UguiMessageBox.Show("Message", "This scenario is a VIP scenario and is not yet open to free users.");
                        return;
                    }
                }
                else
                {
                    UguiMessageBox.Show("Message", "Scene record not found");
                    return;
                }
            }
            //验证场景文件是否存在
            if (File.Exists(GlobalClass.GetScene_Path() + "/" + SceneNumber + ".unity3d"))
            {
                string Plan_Name = Item.name.Split('*')[1];

                // LoadScene closes the waiting box itself on each of its failure paths.
                PlanController.IsLoadPlan = true;
                PlanController.LoadPlanName = Plan_Name;

                //设置gui等待窗体
                UguiWaitingBox.Show("Loading...");

                StartCoroutine(LoadScene(SceneNumber));
            }
            else
            {
                UguiMessageBox.Show("Message", "You haven't downloaded the scenario required for this solution yet. Please download it.");
            }
        }
    }

    /// <summary>
    /// 加载场景
    /// </summary>
    /// <param name="scenenum"></param>
    /// <returns></returns>
    IEnumerator LoadScene(string scenenum)
    {
        // The using block disposes the WWW only after the scene load has finished or failed.
        using (WWW LoadFile = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetScene_Path() + "/" + scenenum + ".unity3d")))
        {
            yield return LoadFile;
            if (string.IsNullOrEmpty(LoadFile.error))
            {
                // PressData.ByteToStruct unpacks the file into a MySceneFile, which holds a
                // version and the asset bundle bytes.
                MySceneFile msf = PressData.ByteToStruct(LoadFile.bytes);
                DataTable table = DataHelper.SelectSceneBySceneNumber(scenenum);
                string SceneVersion = string.Empty;
                // Without exactly one database row, the file's own version is used and the check
                // below passes; with one row, the two versions must match.
                if (table.Rows.Count == 1)
                {
                    SceneVersion = table.Rows[0]["scene_version"].ToString();
                }
                else
                {
                    SceneVersion = msf.Version;
                }

                if (msf.Version == SceneVersion)
                {
                    // The bundle is loaded from memory and kept in PeiZhuanController.SceneTemp
                    // before the scene is loaded additively.
                    PeiZhuanController.SceneTemp = AssetBundle.LoadFromMemory(msf.AbByte);
                    GlobalClass.HideSceneName = SceneManager.GetActiveScene().name;
                    GlobalClass.OpenSceneName = scenenum;
                    //异步加载场景
                    yield return SceneManager.LoadSceneAsync(scenenum, LoadSceneMode.Additive);
                }
                else
                {
                    UguiWaitingBox.Close();
                    UguiMessageBox.Show("Message", "The scenario file has been updated and cannot be restored");
                }
            }
            else
            {
                UguiWaitingBox.Close();
                UguiMessageBox.Show("Message", LoadFile.error);
            }
        }
    }

    /// <summary>
    /// 显示铺贴列表
    /// </summary>
    /// <param name="Item"></param>
    public void ShowProductList(GameObject Item)
    {
        // The plan folder is built from GlobalClass.GetUserPlan_Path and handed to the
        // ManagePaving instance, which swaps this list for the paving list.
        string plan_name = Item.name.Split('*')[1];
        string dirPath = GlobalClass.GetUserPlan_Path() + "/" + plan_name;
        ManagePaving.UserPaving.LoadPaving(dirPath);
    }

    /// <summary>
    /// 扫一扫生成分享二维码
    /// </summary>
    public void SharePlanImage(GameObject Item)
    {
        string PlanName = Item.name.Split('*')[1];
        // Every plan with a matching name is shared, so ShareImagePath ends up holding the last
        // match.
        for (int i = 0; i < Items.Count; i++)
        {
            PlanData tempdata = (PlanData)Items[i];
            if (tempdata.Plan_Name == PlanName)
            {
                ShareImagePath = tempdata.Plan_Path + "/SceneImage.jpg";
                ShareController.CreatShare(ShareImagePath);
            }
        }
    }
}
