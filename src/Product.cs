/*
 * Drives the product browsing screen: a tree menu or a search fills the ProductPage grid from the
 * shared GlobalClass.Products dictionary, and clicking a grid item opens a detail view built from
 * that product's data. The detail view keeps the current ProductData in ContentData, its gallery
 * paths in ProductImages and its share link in ProductShareUrl. The share, QR save, print and
 * order actions all read these fields, so they act on the product opened last, and Back resets
 * them. Toggle buttons built for the product, its effects and its parts all route through
 * ChangeImage, which decodes the button name to pick the image and captions. Favorites, orders, QR
 * scans and image search go through server requests or helper dialogs whose text replies are
 * parsed here.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Xml;

public class Product : MonoBehaviour
{

    #region PropertyAndFiled
    //静态Init
    public static Product Init;//静态初始化
    //初始化
    private ProductData ContentData = ProductData.GetEmpty();
    /// <summary>
    /// Gallery image paths for the open product: its own big image first, then those of its
    /// N-prefixed child entries, filled by GetProductImages.
    /// </summary>
    private List<string> ProductImages = new List<string>();
    /// <summary>
    /// Share link of the open product, built in CreatProductContent and reused for the QR image,
    /// sharing, saving and printing.
    /// </summary>
    private string ProductShareUrl = string.Empty;
    #region Obj
    public GameObject ProductPanelObjcet;
    public ProductPage PPage;
    public GameObject ProductContent;
    public RectTransform ContentBtnList;
    public RectTransform FilterPanel;
    public GameObject FilterBlocker;
    /// <summary>
    /// Guards the filter panel slide so a show or hide request is ignored while a tween is still
    /// running.
    /// </summary>
    private bool AnimPlay = false;

    public MyTreeView TreeViewMenu;

    public InputField SelectInputField;
    /// <summary>
    /// Id of the product in the detail view; it is static so SceneBtn_Click can hand it on to
    /// LoadProduct.
    /// </summary>
    public static string ProductId;
    /// <summary>
    /// Name of the selected detail toggle ("product", "xiaoguoN" or "peijianN"), read by
    /// XiaoGuoShow_Click to choose between the gallery and a single image.
    /// </summary>
    private string ShowImageName;


    public GameObject PrintListBtn;//打印列表按钮
    [Header("免费用户功能")]
    public GameObject EditProductBtn;//编辑列表按钮
    public RectTransform EditProductPanel;//编辑列表面板
    public GameObject FavoritesBtn;//收藏列表按钮
    public GameObject EditProductWindows;
    public GameObject QRButton;
    #endregion
    #endregion
    #region MonoBehaviour function

    void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
    }
    void Start()
    {
        Resources.UnloadUnusedAssets();
        // Grid item clicks raised by ProductPage open the detail view through Product_Click.
        PPage.Item_Click += Product_Click;
        ProductContent.SetActive(false);
        TreeViewMenu.Initialize(GlobalClass.ProductMenuNodes, "6");
        EditProductWindows.SetActive(false);
        // For role "5" the QR image, QR button, favorites and print list are hidden and the edit
        // button is shown; the prompt is delayed half a second through Invoke, which finds Message
        // by its method name.
        if (UserDataHelper.Role == "5")//如果是免费用户；
        {
            EditProductBtn.SetActive(true);
            ProductContent.transform.Find("QrCodeImage").gameObject.SetActive(false);
            QRButton.SetActive(false);
            FavoritesBtn.SetActive(false);
            Invoke("Message", 0.5f);
            PrintListBtn.SetActive(false);
        }
        else
        {
            EditProductBtn.SetActive(false);
        }
    }
    void Message(){
        // The prompt appears only while EditProduct reports that all products are still the
        // defaults.
        if(EditProduct.IsAllDefault){
            UguiMessageBox.Show("Message", "您是免费用户，请点击右上角《添加产品》按钮先来添加一款属于您自己的产品吧");
        }
    }
    //树
    public void MenuStart(MyTreeView Tree)
    {
        // Loads the grid for the tree's first selected item once the menu has started.
        StartCoroutine(GetProduct(Tree.FristSelectItemId));
    }
    public void MenuClick(MyTreeView Tree)
    {
        // Only leaf nodes load products; clicking a node that has children loads nothing here.
        if (!Tree.SelectItem.HaveChild)
        {
            StartCoroutine(GetProduct(Tree.SelectItem.Data.Id));
        }
    }

    public void Help_Click()
    {
        HelpController.HelpShow("ProductHelp");
    }

    public void UpdateData()
    {
        // Closes the edit window, rebuilds the global product dictionary and menu through
        // GlobalClass, then reinitialises the tree so that edits show up in the menu.
        EditProductWindows.SetActive(false);
        GlobalClass.Products.Clear();
        GlobalClass.Products = null;
        GlobalClass.ProductMenuNodes = null;
        GlobalClass.SetProductMenuAndContent();
        TreeViewMenu.Initialize(GlobalClass.ProductMenuNodes, "6");
    }
    public void ShowEditProduct()
    {
        EditProductWindows.SetActive(true);
        EditProduct.ShowEditProduct(EditProductPanel);
    }
    #endregion
    #region 产品点击
    private void ClearList(RectTransform List)
    {
        // Destroy is deferred to the end of the frame, so childCount does not shrink during the
        // loop; DetachChildren then takes the children off the list at once, so they are not mixed
        // with the new buttons.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }

    //获取对应分类的系列产品列表
    IEnumerator GetProduct(string parentid)
    {
        // Collects every product whose ParentId equals the selected menu id; the grid is set even
        // when nothing matched, so an empty series clears the previous list.
        ArrayList products = new ArrayList();
        foreach (var key in GlobalClass.Products.Keys)
        {
            var data = GlobalClass.Products[key];
            if (data.ParentId == parentid)
            {
                products.Add(data);
            }
        }
        PPage.SetItems(products);
        // The empty-series message appears one frame after the grid is updated.
        yield return null;
        if (products.Count == 0)
        {
            UguiMessageBox.Show("Message", "The series is not available yet.", UguiMessageButtonStyle.Ok);
        }
    }
    #endregion
    #region 产品预览界面
    void Product_Click(Button Btn)
    {
        // Swaps the grid panel for the detail view; the clicked item's name is the product id that
        // ProductPage assigned to it.
        ProductPanelObjcet.gameObject.SetActive(false);
        ProductContent.SetActive(true);
        StartCoroutine(CreatProductContent(Btn.name));
    }

    public void SelectProduct(InputField SelectText)
    {
        // An empty search box starts no search.
        if (SelectText.text != string.Empty)
        {
            StartCoroutine(GetSelectProduct(SelectText.text));
        }
    }
    /// <summary>
    /// 开始搜索产品
    /// </summary>
    /// <param name="SelectText">要搜索产品名称</param>
    /// <returns></returns>
    private IEnumerator GetSelectProduct(string SelectText)
    {
        yield return null;//等待关闭键盘
        ArrayList products = new ArrayList();
        foreach (var key in GlobalClass.Products.Keys)
        {
            var data = GlobalClass.Products[key];
            // Matching is a case-insensitive substring test on the name, e.g. "ab" matches
            // "XAB-1"; when nothing matches, the grid keeps its previous items.
            if (data.Name.ToUpper().Contains(SelectText.ToUpper()))
            {
                products.Add(data);
            }
        }
        if (products.Count == 0)
        {
            UguiMessageBox.Show("Message", "No qualified products were found", UguiMessageButtonStyle.Ok);
        }
        else
        {
            PPage.SetItems(products);
        }
        Resources.UnloadUnusedAssets();
    }

    //点击产品按钮
    IEnumerator CreatProductContent(string id)//生成产品详细
    {
        // The buttons are cleared and scrolling is reset before the one-frame wait; the view is
        // built only if the id exists in the dictionary, so an unknown id leaves the detail view
        // with no buttons.
        ProductId = id;
        RectTransform Content = ProductContent.GetComponent<RectTransform>();
        ClearList(ContentBtnList);//清空按钮列表
        (Content.Find("ButtonList").GetComponent<ScrollRect>()).horizontal = false;//禁用滑动
        ContentBtnList.anchoredPosition = new Vector2(0, 0);
        yield return null;

        if (GlobalClass.Products.ContainsKey(id))
        {
            ContentData = GlobalClass.Products[id];//获取产品基础数据			
            // Fills ProductImages before ChangeImage needs its count to decide whether the gallery
            // icon is shown.
            GetProductImages();

            (Content.FindChild("Image")).gameObject.SetActive(false);
            (Content.FindChild("ProductText/XilieName")).GetComponent<Text>().text = TreeViewMenu.SelectItem != null ? TreeViewMenu.SelectItem.Data.Title : string.Empty;
            (Content.FindChild("ProductText/ProducnName")).GetComponent<Text>().text = ContentData.Name;
            (Content.FindChild("ProductText/ProductSize")).GetComponent<Text>().text = ContentData.Size;
            // QRShow reads the same id query parameter back when a scanned code contains
            // GlobalClass.NetworkUrl.
            ProductShareUrl = string.Format("{0}/front/?a=product&id={1}&brandid={2}", GlobalClass.NetworkUrl, id, UserDataHelper.Brand);
            Content.Find("QrCodeImage").GetComponent<RawImage>().texture = QRTool.CreatQRTextureForString(ProductShareUrl, false);

            //Add产品按钮
            GameObject productBtn = Instantiate(Resources.Load("Prefabs/ProductContentBtn")) as GameObject;
            // ChangeImage switches on these button names: "product", then "xiaoguo1", "xiaoguo2"…
            // and "peijian1"…, which are numbered from 1 while the lists are indexed from 0.
            productBtn.name = "product";

            productBtn.transform.Find("Label").GetComponent<Text>().text = "Product";
            productBtn.transform.SetParent(ContentBtnList, false);
            productBtn.transform.localScale = new Vector3(1, 1, 1);
            // All buttons share the list's ToggleGroup, so only one of them is on at a time.
            productBtn.GetComponent<Toggle>().group = ContentBtnList.GetComponent<ToggleGroup>();
            productBtn.GetComponent<ToggleValueChange>().ValueChange += ChangeImage;
            //Add效果按钮
            for (int i = 0; i < ContentData.Xiaoguo.Count; i++)
            {
                GameObject XiaoGuoBtn = Instantiate(Resources.Load("Prefabs/ProductContentBtn")) as GameObject;
                XiaoGuoBtn.name = "xiaoguo" + (i + 1).ToString();
                XiaoGuoBtn.transform.Find("Label").GetComponent<Text>().text = "Effect" + (i + 1).ToString();
                XiaoGuoBtn.transform.SetParent(ContentBtnList, false);
                XiaoGuoBtn.transform.localScale = new Vector3(1, 1, 1);
                XiaoGuoBtn.GetComponent<Toggle>().group = ContentBtnList.GetComponent<ToggleGroup>();
                XiaoGuoBtn.GetComponent<ToggleValueChange>().ValueChange += ChangeImage;
            }
            //Add配件按钮
            for (int i = 0; i < ContentData.Peijian.Count; i++)
            {
                GameObject Peijian = Instantiate(Resources.Load("Prefabs/ProductContentBtn")) as GameObject;
                Peijian.name = "peijian" + (i + 1).ToString();
                Peijian.transform.Find("Label").GetComponent<Text>().text = "Parts" + (i + 1).ToString();
                Peijian.transform.SetParent(ContentBtnList, false);
                Peijian.transform.localScale = new Vector3(1, 1, 1);
                Peijian.GetComponent<Toggle>().group = ContentBtnList.GetComponent<ToggleGroup>();
                Peijian.GetComponent<ToggleValueChange>().ValueChange += ChangeImage;
            }
            // Horizontal scrolling is turned on once there are more than two buttons, e.g. the
            // product button plus two effect buttons.
            if (ContentBtnList.childCount > 2)
            {
                (Content.Find("ButtonList").GetComponent<ScrollRect>()).horizontal = true;//激活滑动
            }
            // The product toggle is turned on last, after every button has joined the group, which
            // makes it the initial selection.
            productBtn.GetComponent<Toggle>().isOn = true;
        }
    }
    #region 横向显示系列列表
    public void SceneBtn_Click()
    {
        // Passes the open product to LoadProduct before MenuController switches screens.
        LoadProduct.ProductId = ProductId;
        MenuController.Init.SelectPeiZhuan();
    }
    #endregion
    public void XiaoGuoShow_Click(Image XG)
    {
        RectTransform content = ProductContent.GetComponent<RectTransform>();
        // The caption comes from the labels currently displayed, so for a part it uses that part's
        // name and size.
        string ProductName = (content.FindChild("ProductText/ProducnName")).GetComponent<Text>().text;
        string ProductSize = (content.FindChild("ProductText/ProductSize")).GetComponent<Text>().text;
        string Message = string.Empty;
        // For example, name "A1" and size "60x60" give "No.：A1        Size：60x60"; an empty name
        // leaves only the size part, and both empty leave an empty caption.
        if (!string.IsNullOrEmpty(ProductName))
        {
            Message = "No.：" + ProductName + "        ";
        }
        if (!string.IsNullOrEmpty(ProductSize))
        {
            Message = Message + "Size：" + ProductSize;
        }

        // The gallery opens at its first image only for the product view with more than one image;
        // in every other case the sprite of the passed Image is shown alone.
        if (ShowImageName == "product" && ProductImages.Count > 1)
        {
            ArrayList Images = new ArrayList();
            for (int i = 0; i < ProductImages.Count; i++)
            {
                Images.Add(new uguiShowImageList.ImageItem(Message, ProductImages[i]));
            }
            uguiShowImageList.Show(Images, 0);//显示图片列表
        }
        else
        {
            uguiShowProduct.Show(XG.sprite, Message);//显示图片	
        }
    }
    /// <summary>
    /// 更换显示的图片
    /// </summary>
    /// <param name="Tog">按钮</param>
    public void ChangeImage(Toggle Tog)
    {
        if (Tog.isOn)
        {
            RectTransform content = ProductContent.GetComponent<RectTransform>();
            // Disabling the selected toggle keeps it from being clicked off, so one view stays
            // selected; the else branch re-enables it once another toggle takes over.
            Tog.interactable = false;
            ShowImageName = Tog.name;
            switch (Tog.name)
            {
                case "product":
                    (content.FindChild("ProductText/ProducnName")).GetComponent<Text>().text = ContentData.Name;
                    (content.FindChild("ProductText/ProductSize")).GetComponent<Text>().text = ContentData.Size;
                    (content.FindChild("Image")).GetComponent<Image>().sprite = GetBigImage(ContentData.BigPath);
                    (content.FindChild("Image")).gameObject.SetActive(true);
                    (content.Find("Image/Images")).gameObject.SetActive(ProductImages.Count > 1);
                    break;
                default:
                    int Index = -1;
                    (content.Find("Image/Images")).gameObject.SetActive(false);
                    if (Tog.name.Contains("xiaoguo"))
                    {
                        // Name "xiaoguo2" gives Index 1; that Xiaoguo entry is appended to
                        // GlobalClass.GetProduct_Path(), while BigPath and part images are used as
                        // stored.
                        Index = int.Parse(Tog.name.Replace("xiaoguo", string.Empty)) - 1;
                        (content.FindChild("ProductText/ProducnName")).GetComponent<Text>().text = ContentData.Name;
                        (content.FindChild("ProductText/ProductSize")).GetComponent<Text>().text = ContentData.Size;
                        (content.FindChild("Image")).GetComponent<Image>().sprite = GetBigImage(GlobalClass.GetProduct_Path() + "/" + ContentData.Xiaoguo[Index]);
                        (content.FindChild("Image")).gameObject.SetActive(true);
                    }
                    else if (Tog.name.Contains("peijian"))
                    {
                        // A part replaces the captions with its own name and size, so
                        // XiaoGuoShow_Click later shows those values.
                        Index = int.Parse(Tog.name.Replace("peijian", string.Empty)) - 1;
                        (content.FindChild("ProductText/ProducnName")).GetComponent<Text>().text = ContentData.Peijian[Index].Name;
                        (content.FindChild("ProductText/ProductSize")).GetComponent<Text>().text = ContentData.Peijian[Index].Size;
                        (content.FindChild("Image")).GetComponent<Image>().sprite = GetBigImage(ContentData.Peijian[Index].Image);
                        (content.FindChild("Image")).gameObject.SetActive(true);
                    }
                    break;
            }
            Resources.UnloadUnusedAssets();
        }
        else
        {
            Tog.interactable = true;
        }
    }
    //获取产品图片数据
    private void GetProductImages()

    {
        // Cleared first so the gallery holds only the current product's images.
        ProductImages.Clear();
        ProductImages.Add(ContentData.BigPath);//首图
        //获取Id+N的所有子产品列
        foreach (var key in GlobalClass.Products.Keys)
        {
            var data = GlobalClass.Products[key];
            // Child images come from products whose ParentId is "N" followed by this Id, e.g. Id
            // "12" matches ParentId "N12"; they follow the dictionary's enumeration order.
            if (data.ParentId == ("N" + ContentData.Id))
            {
                ProductImages.Add(data.BigPath);
            }
        }

    }
    private Sprite GetBigImage(string fileName)//加载图片
    {
        try
        {
            // LoadImage replaces the 1x1 starting size with the file's own dimensions, and the
            // sprite pivot is the bottom-left corner; any exception, such as a missing file, makes
            // the method return null.
            Texture2D SingleTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
            SingleTexture.LoadImage(File.ReadAllBytes(fileName), true);
            return Sprite.Create(SingleTexture, new Rect(0, 0, SingleTexture.width, SingleTexture.height), new Vector2(0, 0));
        }
        catch
        {
            return null;
        }
    }
    #endregion

    #region 返回按钮
    public void Back()
    {
        // The reset runs only while the detail view is open; otherwise Back does nothing.
        if (ProductContent.gameObject.activeSelf)
        {
            //重置产品预览界面
            ProductShareUrl = string.Empty;
            ProductContent.transform.FindChild("Image").GetComponent<Image>().sprite = null;
            ProductContent.transform.Find("Image/Images").gameObject.SetActive(false);
            ContentData = ProductData.GetEmpty();
            ProductContent.transform.FindChild("ProductText/XilieName").GetComponent<Text>().text = string.Empty;
            ProductContent.transform.FindChild("ProductText/ProducnName").GetComponent<Text>().text = string.Empty;
            ProductContent.transform.FindChild("ProductText/ProductSize").GetComponent<Text>().text = string.Empty;
            ProductContent.transform.Find("QrCodeImage").GetComponent<RawImage>().texture = null;

            ProductPanelObjcet.gameObject.SetActive(true);
            ProductContent.SetActive(false);
            Resources.UnloadUnusedAssets();

        }
    }

    #endregion

    #region 筛选
    public void ShowFilterPanel()
    {
        if (AnimPlay) return;
        AnimPlay = true;
        FilterBlocker.SetActive(true);
        // The panel moves by exactly its width, e.g. width 400 slides from x 50 to -350, and the
        // blocker is active from the start of the slide.
        FilterPanel.DOAnchorPosX(-FilterPanel.sizeDelta.x + 50, 0.3f).OnComplete(() => { AnimPlay = false; });
    }
    public void HideFilterPanel()
    {
        if (AnimPlay) return;
        AnimPlay = true;
        // The blocker is switched off only after the slide back has finished.
        FilterPanel.DOAnchorPosX(50, 0.3f).OnComplete(() => { AnimPlay = false; FilterBlocker.SetActive(false); });
    }
    #endregion

    #region 计算器按钮

    public void ShowJSQ()
    {
        JSQView.Show();
    }
    #endregion
    #region 收藏按钮
    public void Favorites_Click()
    {
        // Favorites need login way "1"; any other value shows the offline notice.
        if (UserDataHelper.Loginway == "1")
        {
            GetFavorites();
        }
        else
        {
            UguiMessageBox.Show("Message", "Is currently offline login, please open the network and log in again");
        }


    }
    void GetFavorites()
    {
        //向服务器获取
        WWWForm form = new WWWForm();
        form.AddField("a", "Get_Userfavorite");
        form.AddField("username", UserDataHelper.User_Name);
        form.AddField("brandid", UserDataHelper.Brand);
        WWW www = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("Get data...", www, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                XmlDocument doc = new XmlDocument();
                // Stops the document from resolving external resources that the response refers
                // to.
                doc.XmlResolver = null;
                doc.LoadXml(WWWResult.text);
                // Expects a root "note" element whose children each carry id and proid attributes;
                // a missing attribute throws inside the callback.
                XmlNodeList xnl = doc.SelectSingleNode("note").ChildNodes;
                ArrayList ProductDataList = new ArrayList();
                foreach (XmlNode node in xnl)
                {
                    ProductDataList.Add(new ProductFavoriteData(node.Attributes["id"].Value, node.Attributes["proid"].Value));
                }
                ProductFavorites.Show(ProductDataList);

            }
            else
            {
                UguiMessageBox.Show("Message", "Failed to get access. Please try again");
            }
        });

    }
    #endregion

    #region 分享产品按钮
    public void ShareProduct()
    {
        // Sharing needs the product's small image path, which is sent along with the share link.
        if (!string.IsNullOrEmpty(ContentData.MinPath))
        {
            string path = ContentData.MinPath;
            ShareController.CreatShare(ProductShareUrl, path);
        }
    }

    #region 生成二维码按钮
    public void SaveQRImage()
    {
        if (!string.IsNullOrEmpty(ContentData.Id))
        {
            string ProductName = ContentData.Name;
            // The caption joins the brand name and product name with "--"; the composed texture is
            // saved as a JPG at quality 100 under the product name, and a message appears only
            // when saving fails.
            CreateImageView.Creat(QRTool.CreatQRTextureForString(ProductShareUrl, 0), UserDataHelper.Brand_Name + "--" + ProductName, (Texture2D texture) =>
                {
                    byte[] images = texture.EncodeToJPG(100);
                    if(!ImageViewer.SaveImage(images, ProductName))
                        {
                        UguiMessageBox.Show("Message", "QR code saved failed");
                    }
                });
        }
    }
    #endregion
    #endregion

    #region 二维码显示按钮
    public void QRShow()
    {
        QRViewer.Show((string ResultText) =>
       {
           // Only codes that contain GlobalClass.NetworkUrl are handled. The id parameter is
           // mapped to a product name, which is put in the search box and searched like typed
           // text, so every product whose name contains it is listed.
           if (ResultText.Contains(GlobalClass.NetworkUrl))
           {
               string id = GlobalClass.GetUrlParameter(ResultText, "id");
               string ProductName = string.Empty;
               if (id != string.Empty)
               {
                   if (GlobalClass.Products.ContainsKey(id))
                   {
                       ProductName = GlobalClass.Products[id].Name;
                   }
                   if (ProductName != string.Empty)
                   {
                       SelectInputField.text = ProductName;
                       StartCoroutine(GetSelectProduct(ProductName));
                   }
               }
           }
       });
    }
    #endregion
    #region 语音搜索按钮
    public void ASR(InputField CallBackField)
    {
        ASRController.Show(CallBackField);
    }
    #endregion

    #region 图片搜索
    public void ImageSearch()
    {
        //创建图片搜产品
        ImageSearchController.Show((Result) =>
        {
            // Result has the form "type*payload". For type "1" the payload lists entries separated
            // by '$', and only the part of each entry before '-' is used, e.g. "1*12-a$15-b" gives
            // ids 12 and 15. Ids missing from the dictionary are skipped, and types other than "1"
            // and "-1" do nothing.
            string Type = Result.Split('*')[0];
            switch (Type)
            {
                case "1":
                    string[] Ids = Result.Split('*')[1].Split('$');
                    ArrayList Products = new ArrayList();
                    for (int i = 0; i < Ids.Length; i++)
                    {
                        string Id = Ids[i].Split('-')[0];
                        if (GlobalClass.Products.ContainsKey(Id))
                        {
                            ProductData data = GlobalClass.Products[Id];
                            Products.Add(data);
                        }
                    }
                    if (Products.Count == 0)
                    {
                        UguiMessageBox.Show("Message", "No search for qualified products", UguiMessageButtonStyle.Ok);
                    }
                    else
                    {
                        PPage.SetItems(Products);
                    }
                    break;
                case "-1":
                    UguiMessageBox.Show("Message", "Search error");
                    break;
            }
        });
    }
    #endregion

    #region 打印按钮
    public void PrintQR()
    {
        if (!string.IsNullOrEmpty(ContentData.Id))
        {
            PrintProductController.Show(ProductShareUrl, ContentData.Name, UserDataHelper.Brand_Name, ContentData.Size, null);
        }
    }
    #endregion

    #region 打印列表按钮
    public void PrintListShow()
    {
        PrintListController.Show();
    }
    #endregion
    #region 订购
    public void AddOrder()
    {
        //向服务器添加
        WWWForm form = new WWWForm();
        form.AddField("a", "ordergetcode");
        form.AddField("username", UserDataHelper.User_Name);
        // The device id is MD5-hashed before it is sent.
        form.AddField("uuid", GlobalClass.MD5Encrypt(GlobalClass.GetDeviceId()));
        WWW www = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("Processing...", www, (WWW ResultWWW) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(ResultWWW.error))
            {
                // The reply has the form "code*text": "-1" shows the text, and "1" passes the text
                // with the open product's Id to the order dialog; any other code does nothing.
                string[] result = ResultWWW.text.Split('*');
                switch (result[0])
                {
                    case "-1":
                        UguiMessageBox.Show("Message", result[1]);
                        break;
                    case "1":
                        ItemOrderController.Show(result[1], ContentData.Id);
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Server connection failed, please try again");
            }
        });
    }
    #endregion
}
