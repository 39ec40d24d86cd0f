/*
 * Manages a set of categories and the products inside them, keeping both in two XML files whose
 * root note element holds an index counter for the next id. Start loads both files into
 * MenuDataList and Products, builds one toggle per category, and hooks the grid views' delete,
 * change and edit callbacks to the methods here. Turning on a category toggle filters Products by
 * that category's id into the product grid. The create panel either adds a product or, once
 * EditItemProduct has set OldId, rewrites an existing one, writing three JPG files each time.
 * Deletes and changes use one position to index the XML children, the in-memory list and the UI
 * children, so each pair must stay in the same order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;

/// <summary>
/// Single panel component that owns both XML files and the in-memory copies of them; the other
/// scripts reach it through the static Init and the static helpers.
/// </summary>
public class EditProduct : MonoBehaviour
{
    /// <summary>
    /// Both paths are set in Start from GlobalClass.GetXml_Path(), so no method that reads them may
    /// run before Start.
    /// </summary>
    string ProductMenuXmlPath;
    string ProductXmlPath;

    [Header("左侧菜单滑动空间")]
    public ToggleGroup MenuToggleGroup;
    public ScrollRect SR;
    public RectTransform MenuList;

    [Header("菜单编辑面板")]
    public GameObject EditMenuPanel;
    public EditMenuGridView MenuGridView;
    public InputField MenuNameInputField;
    public Dropdown MenuTypeDropdown;
    public Toggle ProdiyToggle;

    /// <summary>
    /// One entry per menu node, in the same order as the XML children and the toggles under
    /// MenuList; DeleteProductMenu and ChangeProductMenu depend on this.
    /// </summary>
    List<ProductMenuData> MenuDataList = new List<ProductMenuData>();

    [Header("产品编辑面板")]
    public GameObject EditProductPanel;
    /// <summary>
    /// The category chosen by the last successful ShowEditProduct; ShowCreatProduct and AddProduct
    /// read its Id, Name and Type, so they need a category to have been opened first.
    /// </summary>
    ProductMenuData SelectMenuData;
    public Text MenuNameText;
    public Text TypeText;
    public Text ProdiyText;

    [Header("创建产品")]
    public GameObject CreatProductPanel;
    public CutImageMask CutMask;
    public TransformImageMask TransMask;
    public InputField Width;
    public InputField Height;
    public InputField ProductName;
    public Dropdown ProductType;
    public Image ShowImage;
    public GameObject OpneCutBtn;
    public GameObject CutPanel;
    public GameObject TransBtn;
    public GameObject TransPanel;
    public Text SizeText;

    [Header("产品列表")]
    public GameObject ProductPanel;
    public EditProductGridView ProductGridView;

    /// <summary>
    /// Every product from the content file, in XML order; DeleteProduct and DeleteProductsByMenuId
    /// remove entries by the XML position, so the order must match.
    /// </summary>
    List<EditProductData> Products = new List<EditProductData>();

    public Text NavigationText;

    /// <summary>
    /// Set by the first instance to wake; later instances leave it as it is.
    /// </summary>
    public static EditProduct Init;
    /// <summary>
    /// Edit state: OldId is empty in add mode and holds a product id in edit mode, and the other
    /// Old fields hold the values loaded for that product, for change detection in AddProduct.
    /// </summary>
    string OldId;
    Texture2D OldTexture;
    string OldName;
    string OldType;
    string OldSize;

    /// <summary>
    /// Kept in step with IsDefault, and set to false by every add or edit that gets written to the
    /// file.
    /// </summary>
    public static bool IsAllDefault = true;

    /// <summary>
    /// Instantiates the "EditProduct" prefab from Resources; passing false to SetParent keeps the
    /// prefab's local layout rather than its world position.
    /// </summary>
    public static void ShowEditProduct(RectTransform Parent)
    {
        GameObject EditProductPanel = Instantiate(Resources.Load("EditProduct")) as GameObject;
        EditProductPanel.name = "EditProduct";
        EditProductPanel.transform.SetParent(Parent, false);
    }

    /// <summary>
    /// Returns false as soon as any product node has no type attribute or has type "0", and true
    /// otherwise, including when the file has no product nodes. doc.Load throws if the file is
    /// missing, because this static method does not create it as LoadProducts does.
    /// </summary>
    public static bool IsDefault()
    {
        string XmlPath = GlobalClass.GetXml_Path() + "/products_content.xml";

        XmlDocument doc = new XmlDocument();
        doc.Load(XmlPath);
        XmlNodeList ProductNode = doc.SelectNodes("note/xml");
        for (int i = 0; i < ProductNode.Count; i++)
        {
            XmlNode node = ProductNode[i];
            if (node.Attributes["type"] == null)
            {
                IsAllDefault = false;
                return false;
            }
            else if (node.Attributes["type"].Value == "0")
            {
                IsAllDefault = false;
                return false;
            }

        }
        IsAllDefault = true;
        return true;
    }

    /// <summary>
    /// Unity's overloaded equality treats a destroyed instance as null, so a panel opened after an
    /// earlier one was closed takes over Init.
    /// </summary>
    void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
    }

    /// <summary>
    /// Product.Init refreshes before this object is destroyed, so it sees the file state left by
    /// this panel's saves.
    /// </summary>
    public void Close()
    {
        Product.Init.UpdateData();
        Destroy(gameObject);
    }

    /// <summary>
    /// The paths must be set before both loads, and both loads must finish before the handlers and
    /// ShowEditMenu use MenuDataList and Products.
    /// </summary>
    void Start()
    {
        ProductMenuXmlPath = GlobalClass.GetXml_Path() + "/products_menu.xml";
        ProductXmlPath = GlobalClass.GetXml_Path() + "/products_content.xml";

        LoadUserProductMenu();
        LoadProducts();




        MenuGridView.DeleteItem += new EditMenuGridView.DeleteItemHandle(DeleteProductMenu);
        MenuGridView.ChangeItem += new EditMenuGridView.ChangeItemHandle(ChangeProductMenu);
        ProductGridView.DeleteItem += new EditProductGridView.DeleteItemHandle(DeleteProduct);
        ProductGridView.EditItem += new EditProductGridView.EditItemHandle(EditItemProduct);

        // The crop and correct buttons stay hidden until SetShowImageSprite has a picture to work
        // on.
        OpneCutBtn.SetActive(false);
        TransBtn.SetActive(false);
        CutPanel.SetActive(false);
        TransPanel.SetActive(false);
        EditProductPanel.SetActive(false);
        ShowEditMenu();
    }



    //加载用户菜单
    public void LoadUserProductMenu()
    {
        // Both the list and the toggles are rebuilt from scratch, so calling this twice adds no
        // duplicates.
        MenuDataList.Clear();
        GlobalClass.ClearList(MenuList);

        //如果菜单Xml文件不存在则创建
        if (!File.Exists(ProductMenuXmlPath))
        {
            // A new file starts with index 0, so the first category added gets tid "0".
            string XmlString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note index='0'></note>";
            File.WriteAllText(ProductMenuXmlPath, XmlString);
        }

        XmlDocument doc = new XmlDocument();
        doc.Load(ProductMenuXmlPath);

        Object ListItem = Resources.Load("MenuBase");
        XmlNodeList TypeNode = doc.SelectNodes("note/xml");
        for (int i = 0; i < TypeNode.Count; i++)
        {
            XmlNode node = TypeNode[i];



            // Every menu node must carry all five attributes; a missing one makes .Value throw a
            // NullReferenceException.
            string tid = node.Attributes["tid"].Value;
            string title = node.Attributes["title"].Value;
            string parentid = node.Attributes["parentid"].Value;
            string prodiy = node.Attributes["prodiy"].Value;
            string type = node.Attributes["protype"].Value;
            MenuDataList.Add(new ProductMenuData(tid, title, parentid, prodiy, type));
            GameObject tmpItem = Instantiate(ListItem) as GameObject;
            // The toggle's name is the category id; MenuChangeValue passes Tog.name to
            // ShowEditProduct as the id to look up.
            tmpItem.name = tid;

            tmpItem.transform.Find("Text").GetComponent<Text>().text = title;
            tmpItem.transform.SetParent(MenuList, false);
            tmpItem.GetComponent<Toggle>().group = MenuToggleGroup;
            // All toggles share MenuToggleGroup, so turning one on turns the previously selected
            // one off.
            tmpItem.GetComponent<UIEvent>().OnToggleValueChange += MenuChangeValue;
        }
    }
    //加载产品数据
    void LoadProducts()
    {
        // The list is cleared first, so a reload replaces the old entries instead of adding to
        // them.
        Products.Clear();
        //如果Xml文件不存在则创建
        if (!File.Exists(ProductXmlPath))
        {
            string XmlString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note index='0'></note>";
            File.WriteAllText(ProductXmlPath, XmlString);
        }

        XmlDocument doc = new XmlDocument();
        doc.Load(ProductXmlPath);

        XmlNodeList EditProductNode = doc.SelectNodes("note/xml");



        for (int i = 0; i < EditProductNode.Count; i++)
        {
            XmlNode node = EditProductNode[i];
            // All nine attributes are required here, in the same way as the menu attributes in
            // LoadUserProductMenu.
            string cid = node.Attributes["cid"].Value;
            string title = node.Attributes["title"].Value;
            string parentid = node.Attributes["parentid"].Value;
            string protype = node.Attributes["protype"].Value;
            string src = node.Attributes["src"].Value;
            string puthumb = node.Attributes["puthumb"].Value;
            string bigthumb = node.Attributes["bigthumb"].Value;
            string size = node.Attributes["size"].Value;
            string ptitle = node.Attributes["ptitle"].Value;
            Products.Add(new EditProductData(cid, title, src, puthumb, bigthumb, protype, parentid, ptitle,size));
        }
    }
    void ShowEditMenu()
    {
        // Clearing the product grid and hiding the product panel means only the category editor is
        // visible.
        NavigationText.text = "--  Type Management";
        EditMenuPanel.SetActive(true);
        ProductGridView.ClearGridView();
        EditProductPanel.SetActive(false);
        MenuGridView.Items = MenuDataList;
    }

    //显示编辑产品
    void ShowEditProduct(string MenuId)
    {
        NavigationText.text = "--  Product Management";
        // A half-filled create form is discarded through HideCreatProduct, which also resets the
        // edit state.
        if (CreatProductPanel.activeSelf)
        {
            HideCreatProduct();
        }
        ProductMenuData itemData = SearchTool.SearchData<ProductMenuData>(MenuDataList, MenuId);
        // The code goes on only when the returned item's Id equals the id asked for; otherwise the
        // view stays as it was.
        if (itemData.Id == MenuId)
        {
            SelectMenuData = itemData;
            List<EditProductData> FilterData = new List<EditProductData>();
            MenuGridView.ClearGridView();
            // Products are matched on ParentId, so a product whose parentid names no existing
            // category appears under none.
            for (int i = 0; i < Products.Count; i++)
            {
                if (Products[i].ParentId == itemData.Id)
                {
                    FilterData.Add(Products[i]);
                }
            }
            MenuNameText.text = itemData.Name;
            TypeText.text = GetTextType(itemData.Type);
            // prodiy "0" is what AddProudctMenu writes when ProdiyToggle is on, shown here as "DIY
            // Show".
            ProdiyText.text = itemData.Prodiy == "0" ? "DIY Show" : "DIY Hide";

            EditMenuPanel.SetActive(false);
            CreatProductPanel.SetActive(false);
            EditProductPanel.SetActive(true);

            ProductPanel.SetActive(true);
            ProductGridView.Items = FilterData;
        }
    }

    //打开产品列表
    public void MenuChangeValue(Toggle Tog)
    {
        // A toggle that is on becomes non-interactable, so the user cannot switch it off by
        // clicking it again; it only goes off when another toggle in the group turns on.
        Tog.interactable = !Tog.isOn;
        if (Tog.isOn)
        {
            // "EditMenuToggle" is the one toggle that opens the category editor; every other
            // toggle's name is a category id.
            if (Tog.name == "EditMenuToggle")
            {
                ShowEditMenu();
            }
            else
            {
                ShowEditProduct(Tog.name);
            }
        }
    }

    //更新SR显示到顶部
    IEnumerator UpdateSR()
    {
        // Waits one frame so the item added this frame is part of the content before the position
        // is set.
        yield return null;
        // In a ScrollRect a normalized position of 0 is the bottom, where AddProudctMenu has just
        // appended the new toggle.
        SR.verticalNormalizedPosition = 0.0f;
    }

    //添加菜单
    public void AddProudctMenu()
    {
        // Empty names and names already in MenuDataList are rejected with a message box before the
        // file is touched.
        if (MenuNameInputField.text != string.Empty)
        {
            if (!ExistsMenuName(MenuNameInputField.text))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ProductMenuXmlPath);

                XmlNode note = doc.SelectSingleNode("note");
                // The root index is the next free id. The value 6 is skipped, and 6 is also the
                // parentid written for every added category, so no added category gets tid 6. For
                // example, index 5 gives tid "5" and stores 6; the next add moves 6 to 7, gives
                // tid "7" and stores 8.
                int aIndex = int.Parse(note.Attributes["index"].Value);
                if (aIndex == 6)
                {
                    aIndex += 1;
                }
                string tid = aIndex.ToString();
                string title = MenuNameInputField.text;
                string parentid = "6";
                string prodiy = ProdiyToggle.isOn ? "0" : "1";
                // The caption text is mapped to the stored type value; any caption other than the
                // two known ones becomes "public".
                string type = GetTypeValue(MenuTypeDropdown.captionText.text);
                XmlElement subEl = doc.CreateElement("xml");
                subEl.SetAttribute("tid", tid);
                subEl.SetAttribute("title", title);
                subEl.SetAttribute("parentid", parentid);
                subEl.SetAttribute("prodiy", prodiy);
                subEl.SetAttribute("protype", type);
                note.AppendChild(subEl);
                // The counter is written back after the id is used, so each id is handed out once.
                aIndex += 1;
                note.Attributes["index"].Value = aIndex.ToString();
                doc.Save(ProductMenuXmlPath);
                // The data list, the grid view and the toggle list all get the new entry, so the
                // three collections keep the same order as the XML children.
                MenuDataList.Add(new ProductMenuData(tid, title, parentid, prodiy, type));
                MenuGridView.AddItem(new ProductMenuData(tid, title, parentid, prodiy, type));


                Object listItem = Resources.Load("MenuBase");
                GameObject tmpitem = Instantiate(listItem) as GameObject;
                tmpitem.name = tid;
                tmpitem.transform.Find("Text").GetComponent<Text>().text = title;
                tmpitem.transform.SetParent(MenuList, false);
                tmpitem.GetComponent<Toggle>().group = MenuToggleGroup;
                tmpitem.GetComponent<UIEvent>().OnToggleValueChange += MenuChangeValue;
                StartCoroutine(UpdateSR());
            }
            else
            {
                UguiMessageBox.Show("Message", "Type name already exists");
            }

        }
        else
        {
            UguiMessageBox.Show("Message", "Please enter a type name");
        }
    }
    //删除菜单
    public bool DeleteProductMenu(string Id)
    {
        // Any exception, including a failed load or save, becomes false for the grid view's delete
        // callback.
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ProductMenuXmlPath);
            XmlNode note = doc.SelectSingleNode("note");
            XmlNodeList MenuNode = note.ChildNodes;
            for (int i = 0; i < MenuNode.Count; i++)
            {
                XmlNode node = MenuNode[i];
                // Every child is expected to have a tid attribute; one without it throws, and the
                // catch turns that into false.
                if (node.Attributes["tid"].Value == Id)
                {
                    // The category's products are removed first; if that fails, the node, the list
                    // entry and the toggle all stay and false is returned, so the file is saved
                    // only after a successful delete.
                    if (DeleteProductsByMenuId(Id))
                    {
                        note.RemoveChild(node);
                        // Position i in the XML children is used for MenuDataList and MenuList
                        // too, which relies on the three having the same order.
                        MenuDataList.RemoveAt(i);
                        Destroy(MenuList.GetChild(i).gameObject);
                    }
                    else { return false; }
                    break;
                }

            }
            // When no node matches the id, the file is saved unchanged and true is still returned.
            doc.Save(ProductMenuXmlPath);
            return true;
        }
        catch { return false; }

    }
    //删除菜单下的产品
    bool DeleteProductsByMenuId(string ParentId)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ProductXmlPath);
            XmlNode note = doc.SelectSingleNode("note");
            XmlNodeList ProductNode = doc.SelectNodes("note/xml");
            // Walking backwards means that removing Products[i] does not shift the indexes of
            // entries not yet visited.
            for (int i = ProductNode.Count - 1; i >= 0; i--)
            {
                XmlNode node = ProductNode[i];
                if (node.Attributes["parentid"].Value == ParentId)
                {
                    // File-deletion errors are ignored, so the record is removed even when an
                    // image file is already gone.
                    try
                    {
                        File.Delete(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value);
                        File.Delete(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                        File.Delete(GlobalClass.GetProduct_Path() + "/" + node.Attributes["bigthumb"].Value);
                    }
                    catch { }
                    // Products is indexed by the XML position, which needs both to be in the same
                    // order.
                    Products.RemoveAt(i);
                    note.RemoveChild(node);
                }

            }
            doc.Save(ProductXmlPath);

            return true;
        }
        catch { return false; }

    }
    //修改菜单
    public bool ChangeProductMenu(ProductMenuData pmdata)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ProductMenuXmlPath);
            XmlNode note = doc.SelectSingleNode("note");
            XmlNodeList MenuNode = note.ChildNodes;
            for (int i = 0; i < MenuNode.Count; i++)
            {
                XmlNode node = MenuNode[i];
                // Only the first node with this tid is changed, and the list entry and toggle
                // label at the same position are updated to match.
                if (node.Attributes["tid"].Value == pmdata.Id)
                {
                    node.Attributes["title"].Value = pmdata.Name;
                    node.Attributes["prodiy"].Value = pmdata.Prodiy;
                    node.Attributes["parentid"].Value = pmdata.ParentId;
                    node.Attributes["protype"].Value = pmdata.Type;

                    MenuDataList[i] = pmdata;
                    MenuList.GetChild(i).Find("Text").GetComponent<Text>().text = pmdata.Name;
                    break;
                }

            }
            // As with deletion, an id that matches no node still saves and returns true.
            doc.Save(ProductMenuXmlPath);
            return true;
        }
        catch { return false; }

    }

    //检查更改的菜单名称是否已存在
    bool ExistsMenuName(string MenuName)
    {
        // The comparison is exact and case-sensitive, so names that differ only in case both pass.
        for (int i = 0; i < MenuDataList.Count; i++)
        {
            if (MenuDataList[i].Name == MenuName)
            {
                return true;
            }
        }
        return false;
    }

    //根据文本获取类型值
    public static string GetTypeValue(string TypeText)
    {
        // Unknown captions fall back to "public", and GetTextType maps "public" to "Default",
        // which maps back to "public", so the round trip is stable.
        string Type = "public";
        switch (TypeText)
        {
            case "Background wall":
                Type = "beijingqiang";
                break;
            case "Waist line":
                Type = "yaoxian";
                break;
        }
        return Type;
    }
    //根据类型获取文本
    public static string GetTextType(string Value)
    {
        // Any stored value other than the two known ones, including "public", is shown as
        // "Default".
        string TypeText = "Default";
        switch (Value)
        {
            case "beijingqiang":
                TypeText = "Background wall";
                break;
            case "yaoxian":
                TypeText = "Waist line";
                break;
        }

        return TypeText;
    }
    //根据类型默认值获取Dropdown下标
    public static int GetTypeDropdownValue(List<Dropdown.OptionData> options, string Value)
    {
        // The first option whose text matches exactly wins; -1 means no option matched.
        for (int i = 0; i < options.Count; i++)
        {
            if (options[i].text == Value)
            {
                return i;
            }
        }
        return -1;
    }

    //打开创建产品
    public void ShowCreatProduct()
    {
        NavigationText.text = "--  Add Product";
        // OldId is null until first assigned, and null is not equal to string.Empty, so the first
        // call also runs this reset. That turns OldId into the empty string, which AddProduct
        // needs in order to take its new-product branch.
        if (OldId != string.Empty)
        {
            OldId = OldName = OldSize = OldType = string.Empty;
            OldTexture = null;
            ShowImage.sprite = null;
            ShowImage.gameObject.SetActive(false);
            SizeText.text = string.Empty;
            OpneCutBtn.SetActive(false);
            TransBtn.SetActive(false);
            Width.text = string.Empty;
            Height.text = string.Empty;
            ProductName.text = string.Empty;

            // The preview sprite and OldTexture were just released, so textures that nothing else
            // references can now be unloaded.
            Resources.UnloadUnusedAssets();
        }

        ProductPanel.SetActive(false);
        CreatProductPanel.SetActive(true);
        // The type dropdown starts at the open category's type; a stored value that matches no
        // option text passes -1.
        ProductType.value = GetTypeDropdownValue(ProductType.options, GetTextType(SelectMenuData.Type));
    }

    //关闭创建产品
    public void HideCreatProduct()
    {
        ProductPanel.SetActive(true);
        CreatProductPanel.SetActive(false);
        // Both masks lose their textures and every field and Old value is cleared, so the next
        // ShowCreatProduct or AddProduct starts in add mode.
        CutMask.OriginalImage.texture = null;
        TransPanel.SetActive(false);
        TransMask.OriginalImage.texture = null;
        SizeText.text = Width.text = Height.text = ProductName.text = OldId = OldName = OldSize = OldType = string.Empty;
        ShowImage.sprite = null;
        ShowImage.gameObject.SetActive(false);
        OpneCutBtn.SetActive(false);
        TransBtn.SetActive(false);
        OldTexture = null;
        Width.text = string.Empty;
        Height.text = string.Empty;
        ProductName.text = string.Empty;

        Resources.UnloadUnusedAssets();
    }
    //打开照片
    public void OpenImage(GameObject Btn)
    {
        // The texture from the image viewer goes straight into the preview.
        ImageViewer.GetImageForPhoto((Texture2D Tex) =>
        {
            SetShowImageSprite(Tex);
        }, Btn);
    }
    //设置预览图片的Sprite
    void SetShowImageSprite(Texture2D Tex)
    {
        // Every picture change, whether loaded, cropped or corrected, goes through here, so the
        // crop and correct buttons and the pixel size text always match the current preview.
        ShowImage.sprite = ImageTool.CreatSprite(Tex);
        ShowImage.gameObject.SetActive(true);
        OpneCutBtn.SetActive(true);
        TransBtn.SetActive(true);
        SizeText.text = "Size：" + ShowImage.sprite.texture.width.ToString() + "x" + ShowImage.sprite.texture.height.ToString();
    }

    //打开裁剪面板
    public void OpenCut()
    {
        // The panel is shown before SetOriginalImage and hidden again if the mask rejects the
        // picture.
        CutPanel.SetActive(true);
        if (!CutMask.SetOriginalImage(ShowImage.sprite.texture))
        {
            CutPanel.SetActive(false);
            UguiMessageBox.Show("Message", "Picture size does not meet cutting requirements");
        }
    }
    //保存裁剪
    public void SaveCut()
    {
        // The cropped texture replaces the preview before CancelCut clears the mask, so it is kept
        // even though the mask's copy is dropped.
        SetShowImageSprite(CutMask.GetCutTex());
        CancelCut();
        Resources.UnloadUnusedAssets();
    }
    //取消裁剪
    public void CancelCut()
    {
        CutPanel.SetActive(false);
        CutMask.OriginalImage.texture = null;
    }
    //打开矫正面板
    public void OpenTrans()
    {
        TransPanel.SetActive(true);
        if (!TransMask.SetOriginalImage(ShowImage.sprite.texture, false))
        {
            TransPanel.SetActive(false);
            UguiMessageBox.Show("Message", "Picture size does not meet corrective requirements");
        }
    }
    //保存矫正
    public void SaveTrans()
    {
        // The corrected texture is read from the mask before CancelTrans sets it to null;
        // reversing the two calls would pass null to SetShowImageSprite.
        Texture2D CurrTex = TransMask.OriginalImage.texture as Texture2D;
        SetShowImageSprite(CurrTex);
        CancelTrans();
        Resources.UnloadUnusedAssets();
    }
    //取消矫正
    public void CancelTrans()
    {
        TransPanel.SetActive(false);
        TransMask.OriginalImage.texture = null;
    }

    //添加商品
    public void AddProduct()
    {
        // Checks run in order: name, then width, then height, and the first empty one stops with a
        // message box.
        if (ProductName.text != string.Empty)
        {
            if (Width.text != string.Empty)
            {
                if (Height.text != string.Empty)
                {
                    // An empty OldId means a new product; any other value is the cid being edited.
                    if (OldId == string.Empty)
                    {
                        // Duplicate names are rejected only when adding.
                        for (int i = 0; i < Products.Count; i++)
                        {
                            if (Products[i].Name == ProductName.text)
                            {
                                UguiMessageBox.Show("Message", "No. already exists");
                                return;
                            }
                        }
                        if (ShowImage.sprite == null)
                        {
                            UguiMessageBox.Show("Message", "Please select a picture");
                            return;
                        }
                        // int.Parse throws on text that is not a whole number, and nothing here
                        // catches it.
                        int NewWidth = int.Parse(Width.text);
                        int NewHeight = int.Parse(Height.text);
                        Texture2D CurrTex = ShowImage.sprite.texture;


                        // File names are a random number from 0 to 999 followed by a timestamp and
                        // ".jpg"; the "0" and "1" prefixes give the other two files their names,
                        // so the three share one stem.
                        string RandomValue = UnityEngine.Random.Range(0, 1000) + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
                        string SrcName = RandomValue;
                        string PutHumName = "0" + RandomValue;
                        string BigHumName = "1" + RandomValue;
                        //存储文件(图片)
                        #region 文件存储图片
                        //扣图
                        Texture2D CutTex = ImageTool.ZoomTextureByTexture(CurrTex, NewWidth, NewHeight, false, false);
                        //写入本地
                        File.WriteAllBytes(GlobalClass.GetProduct_Path() + "/" + SrcName, CutTex.EncodeToJPG(100));


                        //原图
                        float ProportionOrg = Mathf.Max(NewWidth / 336.0f, NewHeight / 336.0f);//比例
                        // The second file fits the requested size inside 336 on its longer side,
                        // keeping its aspect: 672x336 gives a ratio of 2 and a 336x168 image.
                        // Sizes below 336 give a ratio under 1 and are scaled up, for example
                        // 200x100 to 336x168.
                        Texture2D OriginalTex = ImageTool.ZoomTextureByTexture(CurrTex, Mathf.FloorToInt(NewWidth / ProportionOrg), Mathf.FloorToInt(NewHeight / ProportionOrg), false, false);
                        //写入本地
                        File.WriteAllBytes(GlobalClass.GetProduct_Path() + "/" + PutHumName, OriginalTex.EncodeToJPG(100));

                        //原图最大1024
                        float ProportionMax = Mathf.Max(CurrTex.width / 1024.0f, CurrTex.height / 1024.0f);//比例
                        if (ProportionMax > 1)
                        {
                            // The large copy keeps the picture's aspect with its longer side at
                            // 1024, so a 4000x3000 texture becomes 1024x768.
                            Texture2D MaxTex = ImageTool.ZoomTextureByTexture(CurrTex, Mathf.FloorToInt(CurrTex.width / ProportionMax), Mathf.FloorToInt(CurrTex.height / ProportionMax), false, false);
                            //写入本地
                            File.WriteAllBytes(GlobalClass.GetProduct_Path() + "/" + BigHumName, MaxTex.EncodeToJPG(100));
                        }
                        else
                        {
                            // A picture already within 1024 on both sides is written at its own
                            // size.
                            File.WriteAllBytes(GlobalClass.GetProduct_Path() + "/" + BigHumName, CurrTex.EncodeToJPG(100));
                        }
                        #endregion

                        //存储Xml
                        XmlDocument doc = new XmlDocument();
                        doc.Load(ProductXmlPath);
                        XmlNode note = doc.SelectSingleNode("note");
                        // cid is taken from the content file's index counter in the same way tid
                        // is taken for categories, but without skipping any value.
                        int aIndex = int.Parse(note.Attributes["index"].Value);
                        string cid = aIndex.ToString();
                        string title = ProductName.text;
                        // The src attribute gets the 336-bounded file and puthumb gets the file at
                        // the exact requested size.
                        string src = PutHumName;
                        string puthumb = SrcName;
                        string bigthumb = BigHumName;
                        string parentid = SelectMenuData.Id;
                        string ptitle = SelectMenuData.Name;
                        // Size is stored as width, "X", height and "mm", for example "600X300mm";
                        // EditItemProduct splits this form back into the two fields.
                        string size = NewWidth.ToString() + "X" + NewHeight.ToString() + "mm";
                        string protype = GetTypeValue(ProductType.captionText.text);

                        XmlElement subEl = doc.CreateElement("xml");
                        subEl.SetAttribute("cid", cid);
                        subEl.SetAttribute("title", title);
                        subEl.SetAttribute("src", src);
                        subEl.SetAttribute("puthumb", puthumb);
                        subEl.SetAttribute("bigthumb", bigthumb);
                        subEl.SetAttribute("parentid", parentid);
                        subEl.SetAttribute("ptitle", ptitle);
                        subEl.SetAttribute("protype", protype);
                        subEl.SetAttribute("size", size);
                        note.AppendChild(subEl);
                        aIndex += 1;
                        note.Attributes["index"].Value = aIndex.ToString();
                        doc.Save(ProductXmlPath);

                        //更新数据
                        EditProductData EditData = new EditProductData(cid, title, src, puthumb, bigthumb, protype, parentid, ptitle, size);
                        Products.Add(EditData);

                        // The form is reset before the grid gets the new item, which also clears
                        // OldId for the next add.
                        HideCreatProduct();
                        ProductGridView.AddItem(EditData);//添加产品至GridView
                        IsAllDefault = false;
                    }
                    else
                    {
                        // In edit mode a picture is not required to be picked again, because
                        // EditItemProduct has already put the stored one into the preview.
                        int NewWidth = int.Parse(Width.text);
                        int NewHeight = int.Parse(Height.text);
                        Texture2D CurrTex = ShowImage.sprite.texture;
                        string CurrSize = NewWidth.ToString() + "X" + NewHeight.ToString() + "mm";
                        //新类型
                        string CurrType = GetTypeValue(ProductType.captionText.text);
                        //新名称
                        string CurrName = ProductName.text;
                        // When name, type, size text and the texture object all equal what
                        // EditItemProduct loaded, nothing is written and the form just closes.
                        if (CurrName == OldName
                            && CurrType == OldType
                            && CurrTex == OldTexture
                            && CurrSize == OldSize)
                        {
                            HideCreatProduct();
                        }
                        else
                        {

                            // A change to any of the four values rewrites all three image files
                            // under new names, even when only the name or type changed.
                            string RandomValue = UnityEngine.Random.Range(0, 1000) + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
                            string SrcName = RandomValue;
                            string PutHumName = "0" + RandomValue;
                            string BigHumName = "1" + RandomValue;
                            //存储文件(图片)
                            #region 文件存储图片
                            //扣图
                            Texture2D CutTex = ImageTool.ZoomTextureByTexture(CurrTex, NewWidth, NewHeight, false, false);
                            //写入本地
                            File.WriteAllBytes(GlobalClass.GetProduct_Path() + "/" + SrcName, CutTex.EncodeToJPG(100));


                            //原图
                            float ProportionOrg = Mathf.Max(NewWidth / 336.0f, NewHeight / 336.0f);//比例
                            Texture2D OriginalTex = ImageTool.ZoomTextureByTexture(CurrTex, Mathf.FloorToInt(NewWidth / ProportionOrg), Mathf.FloorToInt(NewHeight / ProportionOrg), false, false);
                            //写入本地
                            File.WriteAllBytes(GlobalClass.GetProduct_Path() + "/" + PutHumName, OriginalTex.EncodeToJPG(100));

                            //原图最大1024
                            float ProportionMax = Mathf.Max(CurrTex.width / 1024.0f, CurrTex.height / 1024.0f);//比例
                            if (ProportionMax > 1)
                            {
                                Texture2D MaxTex = ImageTool.ZoomTextureByTexture(CurrTex, Mathf.FloorToInt(CurrTex.width / ProportionMax), Mathf.FloorToInt(CurrTex.height / ProportionMax), false, false);
                                //写入本地
                                File.WriteAllBytes(GlobalClass.GetProduct_Path() + "/" + BigHumName, MaxTex.EncodeToJPG(100));
                            }
                            else
                            {
                                File.WriteAllBytes(GlobalClass.GetProduct_Path() + "/" + BigHumName, CurrTex.EncodeToJPG(100));
                            }
                            #endregion

                            XmlDocument doc = new XmlDocument();
                            doc.Load(ProductXmlPath);
                            XmlNode note = doc.SelectSingleNode("note");
                            XmlNodeList EditProductNode = note.ChildNodes;
                            //只修改下列信息
                            string src = PutHumName;
                            string puthumb = SrcName;
                            string bigthumb = BigHumName;

                            //类ID
                            string parentid = SelectMenuData.Id;
                            //类名称
                            string ptitle = SelectMenuData.Name;
                            string cid = OldId;
                            for (int i = 0; i < EditProductNode.Count; i++)
                            {
                                XmlNode node = EditProductNode[i];
                                if (node.Attributes["cid"].Value == OldId)
                                {
                                    try
                                    {
                                        // The old files are deleted after the new ones have been
                                        // written, and deletion errors are ignored.
                                        File.Delete(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value);
                                        File.Delete(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                                        File.Delete(GlobalClass.GetProduct_Path() + "/" + node.Attributes["bigthumb"].Value);
                                    }
                                    catch { }
                                    node.Attributes["title"].Value = CurrName;
                                    node.Attributes["src"].Value = src;
                                    node.Attributes["puthumb"].Value = puthumb;
                                    node.Attributes["bigthumb"].Value = bigthumb;
                                    node.Attributes["protype"].Value = CurrType;
                                    node.Attributes["size"].Value = CurrSize;
                                    // A product that has a type attribute gets it set to "0",
                                    // which makes IsDefault return false from then on.
                                    if (node.Attributes["type"] != null)
                                    {
                                        node.Attributes["type"].Value = "0";
                                    }
                                    EditProductData EditData = new EditProductData(cid, CurrName, src, puthumb, bigthumb, CurrType, parentid, ptitle, CurrSize);
                                    // The in-memory record is replaced by matching Id, not by
                                    // position.
                                    for (int j = 0; j < Products.Count; j++)
                                    {
                                        if (Products[j].Id == EditData.Id)
                                        {
                                            Products[j] = EditData;
                                            break;
                                        }
                                    }


                                    HideCreatProduct();
                                    ProductGridView.UpdateItem(EditData);//更新GridView中的产品
                                    break;
                                }
                            }
                            // The file is saved even when no node has OldId, in which case it is
                            // unchanged.
                            doc.Save(ProductXmlPath);
                            IsAllDefault = false;

                        }
                    }

                }
                else
                {
                    UguiMessageBox.Show("Message", "Please enter Height");
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Please enter    Width");
            }
        }
        else
        {
            UguiMessageBox.Show("Message", "Please enter No.");
        }
    }

    //删除选中产品
    public bool DeleteProduct(string ProductId)
    {
        // Unlike the other deletes, nothing here catches a load or save error, so one propagates
        // to the caller.
        XmlDocument doc = new XmlDocument();
        doc.Load(ProductXmlPath);
        XmlNode note = doc.SelectSingleNode("note");
        XmlNodeList EditProductNode = doc.SelectNodes("note/xml");
        for (int i = 0; i < EditProductNode.Count; i++)
        {
            XmlNode node = EditProductNode[i];
            if (node.Attributes["cid"].Value == ProductId)
            {
                try
                {
                    File.Delete(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value);
                    File.Delete(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                    File.Delete(GlobalClass.GetProduct_Path() + "/" + node.Attributes["bigthumb"].Value);
                }
                catch { }

                // Products is indexed by the XML position, relying on the same order as the file.
                Products.RemoveAt(i);
                note.RemoveChild(node);
                doc.Save(ProductXmlPath);
                // The file is saved and the method returns on the first match; false means no
                // product had this cid.
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Puts one product's stored values into the create form and sets the Old fields, which
    /// switches AddProduct into edit mode.
    /// </summary>
    public void EditItemProduct(string ProductId)
    {
        NavigationText.text = "--  Modify Product";
        XmlDocument doc = new XmlDocument();
        doc.Load(ProductXmlPath);
        XmlNode note = doc.SelectSingleNode("note");
        XmlNodeList EditProductNode = doc.SelectNodes("note/xml");
        for (int i = 0; i < EditProductNode.Count; i++)
        {
            XmlNode node = EditProductNode[i];
            if (node.Attributes["cid"].Value == ProductId)
            {
                string path = GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value;
                OldId = ProductId;
                // The preview texture comes from the puthumb file, which AddProduct writes at the
                // exact requested size.
                OldTexture = ImageTool.LoadTexture2DByPath(path, false);
                OldName = node.Attributes["title"].Value;
                OldType = node.Attributes["protype"].Value;
                OldSize = node.Attributes["size"].Value;
                CreatProductPanel.SetActive(true);
                try
                {
                    // For a size like "600X300mm", the text before 'X' is "600", and after
                    // removing "mm" the part after 'X' is "300". A size without 'X' throws here,
                    // and the catch leaves the rest of the fields as they were.
                    ProductType.value = GetTypeDropdownValue(ProductType.options, GetTextType(OldType));
                    ProductName.text = OldName;
                    Width.text = OldSize.Split('X')[0];
                    Height.text = OldSize.Replace("mm", string.Empty).Split('X')[1];
                }catch{}
                // The loop does not stop at a match, so if two nodes share a cid, the last one
                // fills the form.
                SetShowImageSprite(OldTexture);
            }
        }

    }

}
