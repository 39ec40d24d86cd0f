/*
 * Shows the paving plan of a saved design as a list of paving entries, each holding the products
 * it uses, and lets a product be viewed or an order be started from a plan. LoadPaving starts a
 * coroutine that reads paving.xml from the plan folder. The coroutine builds one PavingBase entry
 * per paving and one PackageBase item per known product, then swaps the plan window for the
 * package window; BackPlanList undoes that swap. Both stop the running load and destroy
 * LoadingPack first, so only one load fills PavingList at a time. GetLocalPlan reads saved plans
 * from UserDataHelper and hands them to the PlanPage list, whose buttons call back into this class
 * through UserPaving.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Data;

/// <summary>
/// 铺贴方案加载脚本
/// </summary>
public class ManagePaving : MonoBehaviour
{
    /// <summary>
    /// Shown once a plan's pavings have been loaded, and hidden again by BackPlanList.
    /// </summary>
    public GameObject PackageWindows;

    /// <summary>
    /// The saved-plan list window, hidden while PackageWindows is shown.
    /// </summary>
    public GameObject PlanWindows;

    /// <summary>
    /// 产品组面板
    /// </summary>
    public RectTransform PavingList;

    /// <summary>
    /// Shown by GetLocalPlan only when the database returns no plans.
    /// </summary>
    public GameObject NullText;

    /// <summary>
    /// 方案列表
    /// </summary>
    public static ManagePaving UserPaving;

    static Dictionary<string, int> GatheringWO;     //腰线数据
    static Dictionary<string, int> GatheringWP;     //墙砖数据
    static Dictionary<string, int> GatheringWQ;     //背景墙数据

    /// <summary>
    /// The last product item made; while its thumbnail loads it is in no list yet.
    /// </summary>
    GameObject LoadingPack;

    void Awake()
    {
        // Only the first instance is stored; a later instance's Awake leaves UserPaving unchanged,
        // so PlanPage reaches the first one loaded.
        if (UserPaving == null)
        {
            UserPaving = this;
        }
    }

    /// <summary>
    /// 加载指定工程的铺贴
    /// </summary>
    /// <param name="dirPath"></param>
    public void LoadPaving(string dirPath)
    {
        //存放铺贴xml文件的路径   
        string xmlpath = dirPath + "/paving.xml";
        // The coroutine clears and rebuilds PavingList, then swaps PlanWindows for PackageWindows.
        // A plan still loading is stopped first, with the item it has not yet put in a list, so
        // its items do not mix with this one's.
        StopAllCoroutines();
        Destroy(LoadingPack);
        StartCoroutine(CreatPavingInformation(xmlpath));
    }

    /// <summary>
    /// 读取方案数据
    /// </summary>
    /// <param name="xmlpath"></param>
    /// <returns></returns>
    IEnumerator CreatPavingInformation(string xmlpath)
    {
        // Old entries go and the scroll position resets before the file is read, so the previous
        // plan is not shown while the file loads.
        ClearList(PavingList);
        PavingList.anchoredPosition = new Vector2(0, 0);

        WWW LoadXml = new WWW("file://" + GlobalClass.EscapeURL(xmlpath));
        yield return LoadXml;
        if (string.IsNullOrEmpty(LoadXml.error))
        {
            //创建XML对象
            var xmldoc = new XmlDocument();
            //加载XML文件
            xmldoc.LoadXml(LoadXml.text);
            //获取根节点
            XmlNodeList pavnodes = xmldoc.SelectSingleNode("note").ChildNodes;
            // Pavings are keyed by their objectname attribute, so a repeated objectname makes Add
            // throw and ends the coroutine. Each node must carry objectname, pavingname, pavingnum
            // and productnames, or the attribute lookup fails. The list order follows Hashtable
            // enumeration, not the order of nodes in the file.
            Hashtable PavingModes = new Hashtable();
            foreach (XmlNode node in pavnodes)
            {
                ArrayList pns = new ArrayList();
                // productnames holds product ids joined by '$'; for example "a$b" gives the ids a
                // and b, in that order.
                for (int i = 0; i < (node.Attributes["productnames"].Value.Split('$')).Length; i++)
                {
                    pns.Add(node.Attributes["productnames"].Value.Split('$')[i]);
                }
                PavingModes.Add(node.Attributes["objectname"].Value, new ModePavingInformation(node.Attributes["pavingname"].Value, node.Attributes["pavingnum"].Value, pns));
            }

            //遍历数据
            foreach (DictionaryEntry temp in PavingModes)
            {
                ModePavingInformation paving = (ModePavingInformation)(temp.Value);
                // Pavings with no product ids are left out of the list.
                if (paving.ProductNames.Count > 0)
                {
                    //生成铺贴
                    GameObject pav = Instantiate(Resources.Load("Manage/PavingBase")) as GameObject;
                    pav.transform.SetParent(PavingList, false);
                    // The entry is named by its paving number. Its text shows the paving name and
                    // the number in upper case until the switch below replaces the name.
                    pav.name = paving.PavingNum;
                    pav.transform.localScale = new Vector3(1, 1, 1);
                    pav.transform.FindChild("PavingText").GetComponent<Text>().text = paving.PavingName + "\n" + paving.PavingNum.ToUpper();

                    // The first four kinds also get a thumbnail from their own image folder, named
                    // <number>.jpg. The next three only get an English label, and any other name
                    // keeps the text set above.
                    switch (paving.PavingName)
                    {
                        case "常规铺贴":
                            pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetConventionImage_Path() + "/" + paving.PavingNum + ".jpg", true);
                            pav.transform.FindChild("PavingText").GetComponent<Text>().text = "Regular\n" + paving.PavingNum.ToUpper();
                            break;
                        case "组合铺贴":
                            pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetHuapianImage_Path() + "/" + paving.PavingNum + ".jpg", true);
                            pav.transform.FindChild("PavingText").GetComponent<Text>().text = "Combination\n" + paving.PavingNum.ToUpper();
                            break;
                        case "不规则铺贴":
                            pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetIrregularImage_Path() + "/" + paving.PavingNum + ".jpg", true);
                            pav.transform.FindChild("PavingText").GetComponent<Text>().text = "Irregular\n" + paving.PavingNum.ToUpper();
                            break;
                        case "拼花":
                            pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + paving.PavingNum + ".jpg", true);
                            pav.transform.FindChild("PavingText").GetComponent<Text>().text = "Pattern\n" + paving.PavingNum.ToUpper();
                            break;
                        case "背景墙":
                            pav.transform.FindChild("PavingText").GetComponent<Text>().text = "Background wall\n" + paving.PavingNum.ToUpper();
                            break;
                        case "腰线":
                            pav.transform.FindChild("PavingText").GetComponent<Text>().text = "Waist line\n" + paving.PavingNum.ToUpper();
                            break;
                        case "创意":
                            pav.transform.FindChild("PavingText").GetComponent<Text>().text = "Originality\n" + paving.PavingNum.ToUpper();
                            break;

                        default:
                            break;
                    }
                    for (int i = 0; i < paving.ProductNames.Count; i++)
                    {

                       WWW LoadTexture = null;
                        string id = paving.ProductNames[i].ToString();
                        // Ids not in GlobalClass.Products get no item; if none of a paving's ids
                        // are found, the check after the loop shows a message instead.
                        if (GlobalClass.Products.ContainsKey(id))
                        {
                            ProductData data = GlobalClass.Products[id];
                            GameObject pack = Instantiate(Resources.Load("Manage/PackageBase")) as GameObject;
                            // Set before the wait below, so a load that is stopped can still
                            // destroy this item.
                            LoadingPack = pack;
                            // The item is named by product id, and ShowProduct reads that name
                            // back through the image button's parent to find the product.
                            pack.name = data.Id;
                            pack.transform.FindChild("ProductName").GetComponent<Text>().text = data.Name;
                            pack.transform.FindChild("ProductType").GetComponent<Text>().text = data.Ptitle;
                            pack.transform.FindChild("ProductSize").GetComponent<Text>().text = data.Size;
                            LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(data.MinPath));
                            yield return LoadTexture;
                            // If the thumbnail fails to load, the item is still added, only
                            // without an image.
                            if (string.IsNullOrEmpty(LoadTexture.error))
                            {
                                Texture2D texture = LoadTexture.texture;
                                pack.transform.FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(texture, 80, 80, true, true, false);
                                texture = null;
                            }
                            pack.transform.SetParent(pav.transform.FindChild("ProductList").transform, false);
                            pack.transform.localScale = new Vector3(1, 1, 1);
                            // The click handler is attached per item, and the WWW is disposed once
                            // its texture has been used.
                            pack.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
                            LoadTexture.Dispose();
                            LoadTexture = null;
                            // Waiting one frame per product spreads the building of a long list
                            // over several frames.
                            yield return null;
                        }
                    }

                    // Counted after the loop, so the message appears only for pavings where no
                    // product id matched.
                    if (pav.transform.FindChild("ProductList").transform.childCount == 0)
                    {
                        pav.transform.FindChild("Message").GetComponent<Text>().text = "The product has been off the shelf";
                        pav.transform.FindChild("Message").gameObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            Debug.Log(LoadXml.error);
        }

        // Unused assets from the destroyed entries and the loaded textures are released once the
        // list is built.
        Resources.UnloadUnusedAssets();

        // This also runs after an XML error, so the package window is shown even when nothing
        // could be listed.
        PlanWindows.SetActive(false);
        PackageWindows.SetActive(true);
    }

    /// <summary>
    /// 清空产品组列表
    /// </summary>
    /// <param name="List"></param>
    void ClearList(RectTransform List)
    {
        // Destroy is deferred to the end of the frame, so childCount does not shrink inside the
        // loop and every child is reached. DetachChildren then empties the list at once, so new
        // entries do not sit beside the ones about to go.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();

        Resources.UnloadUnusedAssets();
    }


    /// <summary>
    /// 根据产品父类ID获取对应的类型标题
    /// </summary>
    string GetTypeFromProduct(string parentid)
    {
        // Walks up the menu tree by parentid until it reaches a node whose own parentid is "6",
        // and returns that node's title. For example, with node tid 12 under parentid 9, and node
        // tid 9 under parentid 6 titled T, an id of 12 recurses once to 9 and gives T. An id found
        // in no node gives the empty string.
        string typetitle = string.Empty;
        foreach (XmlNode node in GlobalClass.ProductMenuNodes)
        {
            if (node.Attributes["tid"].Value == parentid)
            {
                if (node.Attributes["parentid"].Value == "6")
                {
                    typetitle = node.Attributes["title"].Value;
                    break;
                }
                else
                {
                    typetitle = GetTypeFromProduct(node.Attributes["parentid"].Value);
                    break;
                }
            }
        }
        return typetitle;
    }

    /// <summary>
    /// 显示方案产品
    /// </summary>
    /// <param name="Btn"></param>
    void ShowProduct(Button Btn)
    {
        // The button sits on the ProductImage child, so its parent is the product item that
        // CreatPavingInformation named by product id.
        string Key = Btn.transform.parent.name;
        if (GlobalClass.Products.ContainsKey(Key))
        {
            ProductData Data = GlobalClass.Products[Key];
            string Num = Data.Name;     //编号
            string Size = Data.Size;    //尺寸
            string ProductInfo = string.Empty;

            // Each part is added only when present; with both present the text reads "No.：<name>",
            // eight spaces, then "Size：<size>".
            if (!string.IsNullOrEmpty(Num))
            {
                ProductInfo = "No.：" + Num + "        ";
            }
            if (!string.IsNullOrEmpty(Size))
            {
                ProductInfo = ProductInfo + "Size：" + Size;
            }
            string path = ("file://" + GlobalClass.EscapeURL(Data.BigPath));
            uguiShowProduct.Show(path, ProductInfo);
        }
    }

    /// <summary>
    /// 通过铺贴方案生成订单
    /// </summary>
    /// <param name="Btn"></param>
    public void ShowCreatOrderByPlan(Button Btn)
    {
        // The row's name is "<id>*<plan name>" as set by PlanPage, so the second part is the plan
        // name; the scene number comes from the row's own SceneNumber text.
        string Plan_Name = Btn.transform.parent.name.Split('*')[1];
        string Scene_Number = Btn.transform.parent.Find("SceneNumber").GetComponent<Text>().text;
        //获取方案目录
        string dirPath = GlobalClass.GetUserPlan_Path() + "/" + Plan_Name;

        // The request asks the server for an order code, sending the user name and the device id
        // passed through GlobalClass.MD5Encrypt.
        WWWForm Postform = new WWWForm();
        Postform.AddField("a", "ordergetcode");
        Postform.AddField("username", UserDataHelper.User_Name);
        Postform.AddField("uuid", GlobalClass.MD5Encrypt(GlobalClass.GetDeviceId()));
        WWW PostWWW = new WWW(GlobalClass.NetworkApi, Postform);

        UguiWaitingBox.Show("In processing...", PostWWW, (ResultWWW) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(ResultWWW.error))
            {
                // The reply is "<code>*<payload>". Code -1 shows the payload as a message, code 1
                // passes it to the order controller before the plan details, and any other code
                // only closes the waiting box.
                string[] temparr = ResultWWW.text.Split('*');
                switch (temparr[0])
                {
                    case "-1":
                        UguiMessageBox.Show("Message", temparr[1]);
                        break;
                    case "1":
                        ManageOrderController.Init.SetNetInformation(temparr[1]);
                        ManageOrderController.Init.SetOrderInformation(Plan_Name, Scene_Number, dirPath);
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Server connection failed, please try again");
            }
        });
    }

    /// <summary>
    /// 返回方案列表
    /// </summary>
    public void BackPlanList()
    {
        // A plan still loading is stopped, with the item it has not yet put in a list, so it does
        // not fill the list or show the package window again. The package window is hidden before
        // its list is cleared, then the plan list is shown.
        StopAllCoroutines();
        Destroy(LoadingPack);
        PackageWindows.SetActive(false);
        ClearList(PavingList);
        PlanWindows.SetActive(true);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 获取本地方案数据
    /// </summary>
    public void GetLocalPlan()
    {
        // Each row becomes a PlanData whose folder is built from the persistent data path, the
        // user name and the plan name, kept in the table's row order.
        ArrayList PlanItems = new ArrayList();
        DataTable Table;
        Table = UserDataHelper.GetPlan();
        for (int i = 0; i < Table.Rows.Count; i++)
        {
            string Plan_Id = Table.Rows[i]["id"].ToString();
            string Plan_Name = Table.Rows[i]["plan_name"].ToString();
            string Scene_Number = Table.Rows[i]["scene_number"].ToString();
            string Plan_Time = Table.Rows[i]["plan_time"].ToString();
            string Plan_Path = Application.persistentDataPath + "/User/" + UserDataHelper.User_Name + "/Plan/" + Plan_Name;
            PlanItems.Add(new PlanData(Plan_Id, Plan_Name, Scene_Number, Plan_Path, Plan_Time));
        }
        // The empty-list text shows exactly when there are no rows; the list is still handed to
        // PlanPage even when it is empty.
        NullText.SetActive((0 == PlanItems.Count));
        transform.FindChild("PlanPanel/Mask").GetComponent<PlanPage>().SetItems(PlanItems);
    }
}
