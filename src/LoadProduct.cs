/*
 * Drives a product browser panel. It builds a category tree from the menu XML nodes held in
 * GlobalClass. When a leaf category is picked, it slides the panel over and fills a scrolling list
 * with product tiles. The tiles come from the product dictionary, from saved combination and
 * corner-line images on disk, from a text search or from an image-search result. Picking a tile
 * loads its full-size image through WWW and hands it to TextureController and DIYProcess.
 * XilieName holds the shown category and also acts as a stop flag: each list-filling coroutine
 * checks it between items and quits once it changes. Products with extra faces open a second list,
 * guarded the same way by SelectProductId.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using DG.Tweening;

public class LoadProduct : MonoBehaviour
{
    /// <summary>
    /// Static handle to the live instance, assigned in Awake so other scripts can reach this panel;
    /// a second instance in the scene would overwrite it.
    /// </summary>
    public static LoadProduct LoadProductObject;

    /// <summary>
    /// Id of the root menu node. It is passed to the tree as the root, serves as parent of the
    /// three extra entries added in GetMenuItems, and is the fallback result of GetXiliePid.
    /// </summary>
    public string XiLie1Pid = "6";
    private string XiLiePid = string.Empty;

    public RectTransform Product;
    public RectTransform ProductList;
    [NonSerialized]
    public string XilieName;
    public Text BackText;

    public MyTreeView TreeViewMenu;

    /// <summary>
    /// When non-empty, the next GetProduct call shows only this product instead of the whole
    /// category, and then clears the field. Being static, it can be set before this panel exists.
    /// </summary>
    public static string ProductId = string.Empty;
    /// <summary>
    /// "public" or a product's own Type. IsPublic(true) runs for "public", IsPublic(false) for any
    /// other value, and the value is also passed to DIYProcess.ChangeTexture.
    /// </summary>
    public string ProductType = "public";

    /// <summary>
    /// Set by Product_Click from the tile's face icon, so it reports whether the last picked tile
    /// has extra faces.
    /// </summary>
    public bool IsNFace;
    public GameObject NFace;
    public RectTransform NFaceList;
    /// <summary>
    /// Id of the product whose face list is open. LoadNFace stops adding tiles once this changes,
    /// and Product_Click uses it to skip reloading the same face list.
    /// </summary>
    private string SelectProductId;
    [Header("一石N面")]
    private List<ProductData> NFaceDatas = new List<ProductData>();

    void Awake()
    {
        // Set in Awake rather than Start so other components' Start methods already see the
        // handle.
        LoadProductObject = this;
    }

    // Use this for initialization
    void Start()
    {
        GetMenuItems();
    }

    /// <summary>
    /// Walks down the menu tree by always taking the first child found, and returns the first node
    /// reached that has no children. Example: if 6 has child 7 and 7 has child 9, which has none,
    /// GetChildMenu("6") returns "9". An id with no children is returned as is.
    /// </summary>
    public string GetChildMenu(string id)
    {
        string TemPid = string.Empty;

        foreach (XmlNode node in GlobalClass.ProductMenuNodes)
        {
            if (node.Attributes["parentid"].Value == id)
            {
                TemPid = GetChildMenu(node.Attributes["tid"].Value);
                break;
            }
        }
        // An empty result means no child was found at this level, so the id itself is the leaf.
        if (TemPid == string.Empty)
        {
            TemPid = id;
        }
        return TemPid;
    }

    /// <summary>
    /// Returns the protype attribute of the node whose tid matches, or an empty string when no node
    /// matches.
    /// </summary>
    private string GetTypeByID(string id)
    {
        string MenuType = string.Empty;
        foreach (XmlNode node in GlobalClass.ProductMenuNodes)
        {
            if (node.Attributes["tid"].Value == id)
            {
                MenuType = node.Attributes["protype"].Value;
                break;
            }
        }
        return MenuType;
    }

    #region 产品菜单
    /// <summary>
    /// 获得菜单栏
    /// </summary>
    private void GetMenuItems()
    {
        // Must run first: it fills GlobalClass.ProductMenuNodes, which this method and every menu
        // lookup in the class read.
        GlobalClass.SetProductMenuAndContent();

        List<MyTreeViewItemData> Nodes = new List<MyTreeViewItemData>();

        for (int i = 0; i < GlobalClass.ProductMenuNodes.Count; i++)
        {
            XmlNode node = GlobalClass.ProductMenuNodes[i];
            // Only nodes with prodiy "0" become tree entries; the others stay in the node list,
            // where the lookup helpers still see them.
            if (node.Attributes["prodiy"].Value == "0")
            {
                Nodes.Add(new MyTreeViewItemData(node.Attributes["tid"].Value, node.Attributes["parentid"].Value, node.Attributes["title"].Value));
            }
        }
        // The second character of the permission string must be "1" and the role must not be "5"
        // before the user's own upload category is offered. Substring throws if the string is
        // shorter than two characters.
        if (UserDataHelper.Permissions.Substring(1, 1) == "1" && UserDataHelper.Role != "5")
        {
            Nodes.Add(new MyTreeViewItemData(GlobalClass.UserProductPid, XiLie1Pid, "Custom"));
        }
        // These two ids do not exist in the menu XML. TreeViewItem_Click recognises them by name
        // and loads the saved files instead of products.
        Nodes.Add(new MyTreeViewItemData("ZDYHP", XiLie1Pid, "Combination"));
        Nodes.Add(new MyTreeViewItemData("ZJBDX", XiLie1Pid, "Corner line"));

        TreeViewMenu.Initialize(Nodes, XiLie1Pid);
    }

    /// <summary>
    /// 菜单点击
    /// </summary>
    /// <param name="Tree"></param>
    public void TreeViewItem_Click(MyTreeView Tree)
    {
        // Clicks on branch nodes only expand the tree; only leaves load a list.
        if (!Tree.SelectItem.HaveChild)
        {
            // Setting XilieName before starting a coroutine matters: the coroutines compare it on
            // each item, and a coroutine still running from an earlier click sees the new value
            // and stops.
            XilieName = Tree.SelectItem.Data.Id;

            switch (Tree.SelectItem.Data.Id)
            {
                case "ZDYHP":
                    StartCoroutine("GetZDYHP");
                    break;
                case "ZJBDX":
                    StartCoroutine("GetZJBDX");
                    break;
                default:
                    StartCoroutine(GetProduct(Tree.SelectItem.Data.Id));
                    break;
            }
            // Slides the tree 150 units left and the product panel into place over 0.3 seconds;
            // BackMenu plays the reverse.
            TreeViewMenu.GetComponent<RectTransform>().DOLocalMoveX(-150, 0.3f);
            Product.DOLocalMoveX(0, 0.3f);
            BackText.text = Tree.SelectItem.Data.Title;
        }
    }

    /// <summary>
    /// 返回到上级菜单
    /// </summary>
    public void BackMenu()
    {
        TreeViewMenu.GetComponent<RectTransform>().DOLocalMoveX(0, 0.3f);
        // XilieName is cleared only when the 0.3 second slide finishes, so a list coroutine still
        // running keeps adding tiles until then.
        Product.DOLocalMoveX(150, 0.3f).OnComplete(() =>
        {
            XilieName = string.Empty;
            BackText.text = string.Empty;
        });
        
        ClearList(NFaceList);
        NFace.SetActive(false);

        // Unchecks the selected tree entry and makes it clickable again so the same category can
        // be opened next time.
        TreeViewMenu.SelectItem.GetComponent<Toggle>().isOn = false;
        TreeViewMenu.SelectItem.GetComponent<Toggle>().interactable = true;
    }
    #endregion

    #region 产品条目
    /// <summary>
    /// True when at least one menu node lists this id as its parent.
    /// </summary>
    private bool IsHaveMenuTwo(string id)
    {
        bool HaveChild = false;
        foreach (XmlNode node in GlobalClass.ProductMenuNodes)
        {
            if (node.Attributes["parentid"].Value == id)
            {
                HaveChild = true;
                break;
            }
        }
        return HaveChild;
    }

    /// <summary>
    /// Returns the parent id of the node with this tid, or XiLie1Pid when no node matches.
    /// </summary>
    private string GetXiliePid(string id)
    {
        string Back = string.Empty;
        Back = XiLie1Pid;
        foreach (XmlNode node in GlobalClass.ProductMenuNodes)
        {
            if (node.Attributes["tid"].Value == id)
            {
                Back = node.Attributes["parentid"].Value;
                break;
            }
        }
        return Back;
    }
    #endregion

    #region 自定义组合拼花
    /// <summary>
    /// Toggle handler for the combination entry. While the toggle is on it is made
    /// non-interactable, so clicking it again cannot turn it off; it becomes clickable again once
    /// something else turns it off.
    /// </summary>
    private void CreatZDYHP(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            XilieName = Tog.name;
            // The check comes first because GetZDYHP calls DirectoryInfo.GetFiles, which throws
            // when the folder is missing.
            if (Directory.Exists(GlobalClass.GetZDYHP_Path()))
            {
                StartCoroutine("GetZDYHP");
            }
            else
            {
                UguiMessageBox.Show("Message", "You have not saved the combination scheme yet.");
            }
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// Reloads the combination list from disk, for example after a new scheme has been saved;
    /// XilieName is set first so the coroutine's per-item check passes.
    /// </summary>
    public void RefreshZDYHP()
    {
        XilieName = "ZDYHP";
        StartCoroutine("GetZDYHP");
    }

    /// <summary>
    /// Lists every file in the combination folder and adds a tile for each readable .jpg or .png,
    /// loading one image per frame. The extension test is case-sensitive, so a ".PNG" file is
    /// skipped. If the folder has files but none are images, the list is cleared and stays empty
    /// with no message.
    /// </summary>
    private IEnumerator GetZDYHP()
    {
        // The grid component is turned off while tiles are added; this method does not turn it
        // back on.
        ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = false;
        // Waits one frame before touching the disk.
        yield return null;
        DirectoryInfo dir = new DirectoryInfo(GlobalClass.GetZDYHP_Path());
        FileInfo[] images = dir.GetFiles();
        WWW LoadTexture = null;
        if (images.Length > 0)
        {
            ClearList(ProductList);

            foreach (FileInfo temp in images)
            {
                if (temp.Extension == ".jpg" || temp.Extension == ".png")
                {
                    LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(temp.FullName));

                    yield return LoadTexture;

                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        // Stops adding tiles once the user has moved to another category.
                        if (XilieName == "ZDYHP")
                        {
                            GameObject go = Instantiate(Resources.Load("Prefabs/ZDYHPProduct")) as GameObject;
                            // The file name becomes the tile name; GetBigZDYHP and
                            // DeleteZDYHP_Click rebuild the file path from it.
                            go.name = temp.Name;
                            Texture2D Tex = LoadTexture.texture;

                            // The thumbnail is built at 70 by 70 from the loaded texture.
                            go.GetComponent<RectTransform>().FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(Tex, 70, 70);

                            go.GetComponent<RectTransform>().SetParent(ProductList, false);
                            go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                            go.GetComponent<Toggle>().isOn = false;
                            go.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();

                            go.GetComponent<ProductDrag>().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect>();

                            go.GetComponent<ToggleValueChange>().ValueChange += ZDYHP_Click;

                            go.GetComponent<RectTransform>().FindChild("DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteZDYHP_Click;

                            Tex = null;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Yields one frame between files whether or not the file was an image.
                yield return 0;
            }

            LoadTexture = null;
            // Frees the textures created by the WWW loads now that the tiles hold their own
            // sprites.
            Resources.UnloadUnusedAssets();
        }
        else
        {
            UguiMessageBox.Show("Message", "You have not saved the combination scheme yet.");
            ClearList(ProductList);
        }
    }

    /// <summary>
    /// 自定义组合拼花铺贴
    /// </summary>
    /// <param name="Tog"></param>
    private void ZDYHP_Click(Toggle Tog)
    {
        // Only the switch-on event applies the scheme; switching off is ignored.
        if (Tog.isOn)
        {
            StartCoroutine(GetBigZDYHP(Tog.name));
        }
    }

    /// <summary>
    /// Applies a saved combination image as the laying texture. The name used to skip reloading is
    /// the prefix plus the file name up to its first dot, so "plan.v2.png" gives "...@plan".
    /// </summary>
    private IEnumerator GetBigZDYHP(string name)
    {
        // Unchecks any other selection the main UI is holding before this texture takes over.
        if (UIController.UIObject.IsSelect != null)
        {
            UIController.UIObject.IsSelect.isOn = false;
        }
        ProductType = "public";
        IsPublic(true);
        // When the same scheme is already selected, the file is not read again, but ChangeTexture
        // still runs below.
        if (TextureController.UserTexture.SelectTextureName != "组合铺贴@" + name.Split('.')[0])
        {
            WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetZDYHP_Path() + "/" + name));

            yield return LoadTexture;

            if (string.IsNullOrEmpty(LoadTexture.error))
            {
                int w = LoadTexture.texture.width;
                int h = LoadTexture.texture.height;

                TextureController.UserTexture.SelectTextureName = "组合铺贴@" + name.Split('.')[0];
                // The texture is registered at twice its pixel size: a 300 by 200 image is passed
                // as 600 by 400.
                TextureController.UserTexture.SetSelectTexture(ImageTool.ApplyTextureByTexture(LoadTexture.texture), w * 2, h * 2);

                CombinationClass.CmbObject.IsChangedTexture = true;
            }

            LoadTexture = null;
            Resources.UnloadUnusedAssets();
        }

        // Runs even when the image failed to load, so the previously selected texture is laid
        // again.
        DIYProcess.Init.ChangeTexture(ProductType);
    }

    private void DeleteZDYHP_Click(Button btn)
    {
        // The button sits directly under the tile, whose name is the image's file name, so the
        // path points at that file; the file is deleted before the tile is destroyed.
        string Path = GlobalClass.GetZDYHP_Path() + "/" + btn.transform.parent.name;
        File.Delete(Path);
        Destroy(btn.transform.parent.gameObject);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Public products hide the bottom blocker. Anything else shows it, hides the middle bar, makes
    /// the four bottom toggles clickable again, turns off three of them (Convention keeps its
    /// state) and cancels the matching three modes.
    /// </summary>
    private void IsPublic(bool Public)
    {
        if (Public)
        {
            UIController.UIObject.BottomBlocker.SetActive(false);
        }
        else
        {
            UIController.UIObject.BottomBlocker.SetActive(true);
            UIController.UIObject.BottomMiddle.SetActive(false);

            UIController.UIObject.BottomList.Find("Convention").GetComponent<Toggle>().interactable = true;

            UIController.UIObject.BottomList.Find("Irregular").GetComponent<Toggle>().interactable = true;
            UIController.UIObject.BottomList.Find("Irregular").GetComponent<Toggle>().isOn = false;

            UIController.UIObject.BottomList.Find("Combination").GetComponent<Toggle>().interactable = true;
            UIController.UIObject.BottomList.Find("Combination").GetComponent<Toggle>().isOn = false;

            UIController.UIObject.BottomList.Find("Pinhua").GetComponent<Toggle>().interactable = true;
            UIController.UIObject.BottomList.Find("Pinhua").GetComponent<Toggle>().isOn = false;

            UIController.UIObject.Irregular_Canel();
            UIController.UIObject.Pinhua_Canel();
            UIController.UIObject.Combination_Canel();
        }
    }
    #endregion

    #region 自定义拐角波浪线
    /// <summary>
    /// Same pattern as CreatZDYHP, but for the corner wave line folder and list.
    /// </summary>
    private void CreatZJBDX(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            XilieName = Tog.name;
            if (Directory.Exists(GlobalClass.GetZJBDX_Path()))
            {
                StartCoroutine("GetZJBDX");
            }
            else
            {
                UguiMessageBox.Show("Message", "You have not saved the corner wave line plan");
            }
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// Same flow as GetZDYHP for the corner wave line folder. The sprite here is made from the
    /// whole texture rather than a 70 by 70 copy, and ZJBDX_Click later reads its texture back from
    /// that sprite.
    /// </summary>
    private IEnumerator GetZJBDX()
    {
        // As in GetZDYHP, the grid is turned off here and this method does not turn it back on.
        ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = false;
        yield return null;
        DirectoryInfo dir = new DirectoryInfo(GlobalClass.GetZJBDX_Path());
        FileInfo[] images = dir.GetFiles();
        WWW LoadTexture = null;
        if (images.Length > 0)
        {
            ClearList(ProductList);

            foreach (FileInfo temp in images)
            {
                if (temp.Extension == ".jpg" || temp.Extension == ".png")
                {
                    LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(temp.FullName));

                    yield return LoadTexture;

                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        // Stops once the shown list is no longer the corner wave line list.
                        if (XilieName == "ZJBDX")
                        {
                            GameObject go = Instantiate(Resources.Load("Prefabs/ZJBDXProduct")) as GameObject;
                            go.name = temp.Name;
                            Texture2D Tex = LoadTexture.texture;

                            go.GetComponent<RectTransform>().FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.CreatSprite(LoadTexture.texture);

                            go.GetComponent<RectTransform>().SetParent(ProductList, false);
                            go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                            go.GetComponent<Toggle>().isOn = false;
                            go.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();

                            go.GetComponent<ProductDrag>().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect>();

                            go.GetComponent<ToggleValueChange>().ValueChange += ZJBDX_Click;
                            go.GetComponent<RectTransform>().FindChild("DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteZJBDX_Click;
                            Tex = null;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Yields one frame per file so a long folder does not stall a frame.
                yield return null;
            }

            LoadTexture = null;
            Resources.UnloadUnusedAssets();
        }
        else
        {
            UguiMessageBox.Show("Message", "You have not saved the corner wave line plan");
            ClearList(ProductList);
        }
    }

    /// <summary>
    /// 自定义拐角波浪线铺贴
    /// </summary>
    /// <param name="Tog"></param>
    private void ZJBDX_Click(Toggle Tog)
    {
        // Only the switch-on event applies the line; switching off is ignored.
        if (Tog.isOn)
        {
            if (UIController.UIObject.IsSelect != null)
            {
                UIController.UIObject.IsSelect.isOn = false;
            }
            // Corner lines are always treated as public products, which hides the bottom blocker.
            ProductType = "public";
            IsPublic(true);
            if (UIController.UIObject.IsSelect != null)
            {
                UIController.UIObject.IsSelect.isOn = false;
            }
            // The compare uses the same name prefix that GetBigZDYHP writes, so a tile whose name
            // matches the current selection is not applied again.
            if (TextureController.UserTexture.SelectTextureName != "组合铺贴@" + Tog.name.Split('.')[0])
            {
                // The texture is taken from the tile's sprite, not re-read from disk, and is
                // registered at its own size, not doubled.
                Texture2D tex = Tog.GetComponent<RectTransform>().FindChild("ProductImage").GetComponent<Image>().sprite.texture;

                int width = tex.width;
                int height = tex.height;

                // The selected name is only updated for file names containing "@"; otherwise the
                // old name stays and the skip check above never matches this tile.
                if (Tog.name.Contains("@"))
                {
                    TextureController.UserTexture.SelectTextureName = "组合铺贴@" + Tog.name.Split('.')[0];
                }

                TextureController.UserTexture.SetSelectTexture(ImageTool.ApplyTextureByTexture(tex), width, height);   

                CombinationClass.CmbObject.IsChangedTexture = true;
            }
            // Runs on every switch-on, even when the texture was not replaced.
            DIYProcess.Init.ChangeTexture(ProductType);
        }
    }

    private void DeleteZJBDX_Click(Button btn)
    {
        // The path is rebuilt from the tile name, which GetZJBDX set to the file name.
        string Path = GlobalClass.GetZJBDX_Path() + "/" + btn.transform.parent.name;
        File.Delete(Path);
        Destroy(btn.transform.parent.gameObject);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Reloads the corner wave line list, with XilieName set first so the loader's per-item check
    /// passes.
    /// </summary>
    public void RefreshZJBDX()
    {
        XilieName = "ZJBDX";
        StartCoroutine("GetZJBDX");
    }

    #endregion

    /// <summary>
    /// 清空列表
    /// </summary>
    /// <param name="List"></param>
    private void ClearList(RectTransform List)
    {
        // Destroy only takes effect at the end of the frame, so the loop still sees every child.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        // Detaching removes the children from the list at once, so childCount drops to zero now
        // and the count of 10 checked by the loaders covers only newly added tiles.
        List.DetachChildren();

        Resources.UnloadUnusedAssets();
    }

    #region 常规地砖产品
    /// <summary>
    /// Fills the product list for one category. With ProductId set it shows that single product if
    /// it is known. Otherwise it walks the whole product dictionary in its enumeration order and
    /// adds, one per frame, each product whose ParentId equals parentid and that has a large image
    /// path.
    /// </summary>
    private IEnumerator GetProduct(string parentid)
    {
        Debug.Log(parentid);
        // Any open face list belongs to the previous selection, so it is cleared and hidden.
        ClearList(NFaceList);
        NFace.SetActive(false);
        ClearList(ProductList);
        ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = false;

        // Stops any scroll motion and moves the list back to the top so the new tiles start in
        // view.
        ProductList.transform.parent.parent.GetComponent<ScrollRect>().velocity = Vector2.zero;
        ProductList.anchoredPosition = new Vector2(ProductList.anchoredPosition.x, 0);

        // Becomes true when the loop stops because the category changed; the grid is then left off
        // for the newer loader to handle.
        bool IsBreak = false;
        // A single-product request does not check XilieName and yields no frames.
        if (ProductId != string.Empty)
        {
            if (GlobalClass.Products.ContainsKey(ProductId))
            {
                ProductData data = GlobalClass.Products[ProductId];
                string ImagePath = "file://" + GlobalClass.EscapeURL(data.MinPath);
                GameObject ProductObject = Instantiate(Resources.Load("Prefabs/DIYProductBase")) as GameObject;
                if (parentid == GlobalClass.UserProductPid)
                {
                    // Only tiles in the user's own upload category get the long-press delete
                    // handler.
                    ProductObject.GetComponent<ToggleValueChange>().LongPress += DeleteProduct;
                }
                ProductObject.name = data.Id;
                // Products with face variants get the face icon and lose their drag component.
                // Destroy is deferred to the end of the frame, so the GetComponent<ProductDrag>()
                // call further down still finds it.
                if (GetNFace(data.Id))
                {
                    ProductObject.transform.Find("MainPanel/NFaceIco").gameObject.SetActive(true);
                    Destroy(ProductObject.GetComponent<ProductDrag>());
                }
                ProductObject.GetComponent<RectTransform>().FindChild("MainPanel/ProductName").GetComponent<Text>().text = data.Name;
                ProductObject.GetComponent<ImageItem>().ImagePath = ImagePath;

                ProductObject.GetComponent<RectTransform>().SetParent(ProductList, false);
                ProductObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                ProductObject.GetComponent<Toggle>().isOn = false;

                ProductObject.GetComponent<ProductDrag>().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect>();
                ProductObject.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();

                ProductObject.GetComponent<ToggleValueChange>().ValueChange += Product_Click;
            }
        }
        else
        {
            Debug.Log("loadproduct");

            foreach (string temp in GlobalClass.Products.Keys)
            {
                ProductData data = GlobalClass.Products[temp];

                if (data.ParentId == parentid && !string.IsNullOrEmpty(data.PavPath))
                {
                    Debug.Log("loadproduct:" + data.Id);
                    string ImagePath = "file://" + GlobalClass.EscapeURL(data.MinPath);

                    // parentid must still equal XilieName; a later menu click changes XilieName,
                    // and this run then stops at its next matching product.
                    if (parentid == XilieName)
                    {
                        GameObject ProductObject = Instantiate(Resources.Load("Prefabs/DIYProductBase")) as GameObject;
                        if (parentid == GlobalClass.UserProductPid)
                        {
                            ProductObject.GetComponent<ToggleValueChange>().LongPress += DeleteProduct;
                        }
                        ProductObject.name = data.Id;
                        if (GetNFace(data.Id))
                        {
                            ProductObject.transform.Find("MainPanel/NFaceIco").gameObject.SetActive(true);
                            Destroy(ProductObject.GetComponent<ProductDrag>());
                        }
                        ProductObject.GetComponent<RectTransform>().FindChild("MainPanel/ProductName").GetComponent<Text>().text = data.Name;

                        ProductObject.GetComponent<ImageItem>().ImagePath = ImagePath;

                        ProductObject.GetComponent<RectTransform>().SetParent(ProductList, false);
                        ProductObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                        ProductObject.GetComponent<Toggle>().isOn = false;

                        ProductObject.GetComponent<ProductDrag>().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect>();
                        ProductObject.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();

                        ProductObject.GetComponent<ToggleValueChange>().ValueChange += Product_Click;

                        // The grid is turned on once the tenth tile exists, without waiting for
                        // the rest of the category.
                        if (ProductList.childCount == 10)
                        {
                            ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
                        }

                        yield return null;
                    }
                    else
                    {
                        IsBreak = true;
                        break;
                    }
                }
            }
        }

        // For categories with fewer than ten tiles, the grid is turned on here after a complete
        // run.
        if (!ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled && !IsBreak)
        {
            ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
        }
        // Cleared after each call, so a single-product request applies only once.
        ProductId = string.Empty;
    }

    /// <summary>
    /// 长按删除自己产品
    /// </summary>
    /// <param name="tog"></param>
    private void DeleteProduct(Toggle tog)
    {
        // The confirmation text shows the tile's displayed product name; only Ok starts the
        // deletion, with the tile name as the product id.
        UguiMessageBox.Show("Message", "Are you sure you want to delete this product " + tog.transform.Find("MainPanel/ProductName").GetComponent<Text>().text + " ?", UguiMessageButtonStyle.OkAndCanel, (ubtn) =>
        {
            if (ubtn == UguiMessageButton.Ok)
            {
                StartCoroutine(DeleteUserProductByNetwork(tog.name, tog.gameObject));
            }
        });
    }

    /// <summary>
    /// 从服务器端删除产品
    /// </summary>
    /// <param name="id"></param>
    /// <param name="go"></param>
    /// <returns></returns>
    private IEnumerator DeleteUserProductByNetwork(string id, GameObject go)
    {
        // Waits one frame before reading the local content file.
        yield return null;

        // Stays empty when the content file or its version attribute is missing, and is then sent
        // as an empty field.
        string LocalVersion = string.Empty;

        if (File.Exists(GlobalClass.GetUserProduct_Path() + "/products_content.xml"))
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(GlobalClass.GetUserProduct_Path() + "/products_content.xml");

            XmlNode root = xmlDoc.SelectSingleNode("note");

            if (root.Attributes["version"] != null)
            {
                LocalVersion = root.Attributes["version"].Value;
            }
        }

        WWWForm message = new WWWForm();
        message.AddField("a", "delproduct");
        message.AddField("id", id);
        message.AddField("name", UserDataHelper.User_Name);
        message.AddField("version", LocalVersion);

        // Posts the action, product id, user name and local version to the shared API address.
        WWW NetworkObject = new WWW(GlobalClass.NetworkApi, message);
        yield return NetworkObject; 

        if (string.IsNullOrEmpty(NetworkObject.error))
        {
            // The reply is fields separated by '*': "-1*text" shows text to the user, and "1*v"
            // means deleted with v as the new content version. So "1*12" writes version 12. Other
            // first fields do nothing, and a reply without '*' throws when Results[1] is read.
            string[] Results = NetworkObject.text.Split('*');
            Debug.Log(NetworkObject.text);
            switch (Results[0])
            {
                case "-1":
                    UguiMessageBox.Show("Message", Results[1]);
                    break;
                case "1":
                    XmlDocument myXmlDoc = new XmlDocument();
                    myXmlDoc.XmlResolver = null;
                    myXmlDoc.Load(GlobalClass.GetUserProduct_Path() + "/products_content.xml");

                    XmlNodeList nodes = myXmlDoc.SelectSingleNode("note").ChildNodes;

                    XmlNode root = myXmlDoc.SelectSingleNode("note");

                    if (root.Attributes["version"] != null)
                    {
                        // The server's version is stored so later requests send the updated local
                        // version.
                        root.Attributes["version"].Value = Results[1];
                    }
                    else
                    {
                        XmlElement note = (XmlElement)root;
                        note.SetAttribute("version", Results[1]);
                    }

                    foreach (XmlNode node in nodes)
                    {
                        // Only the first entry with a matching cid is removed; the loop breaks
                        // right after the RemoveChild below, so the child list is not enumerated
                        // after it changes.
                        if (node.Attributes["cid"].Value == id)
                        {
                            // Removes the product's large image and thumbnail files named by its
                            // src and puthumb attributes.
                            File.Delete(GlobalClass.GetUserProduct_Path() + "/" + node.Attributes["src"].Value);
                            File.Delete(GlobalClass.GetUserProduct_Path() + "/" + node.Attributes["puthumb"].Value);

                            //删除产品对应的zip包
                            try
                            {
                                string zipsPath = GlobalClass.GetBrand_FilePath() + "/zips.xml";

                                XmlDocument XDT = new XmlDocument();
                                XDT.XmlResolver = null;
                                XDT.Load(zipsPath);
                                XmlNodeList XmlNodes = XDT.SelectNodes("note/xml");
                                XmlNode zipsroot = XDT.SelectSingleNode("note");

                                int removed = 0;
                                // Walks backward so removing an entry does not shift the indices
                                // still to be visited. It stops after two removals, one for the
                                // image and one for the thumbnail.
                                for (int j = XmlNodes.Count - 1; j >= 0; j--)
                                {
                                    if (XmlNodes[j].Attributes["title"].Value == "user/" + UserDataHelper.User_Name + "/" + node.Attributes["src"].Value || XmlNodes[j].Attributes["title"].Value == "user/" + UserDataHelper.User_Name + "/" + node.Attributes["puthumb"].Value)
                                    {
                                        zipsroot.RemoveChild(XmlNodes[j]);
                                        removed++;
                                    }
                                    if (removed == 2)
                                    {
                                        break;
                                    }

                                }

                                XDT.Save(GlobalClass.GetBrand_FilePath() + "/zips.xml");

                            }
                            catch { }

                            myXmlDoc.SelectSingleNode("note").RemoveChild(node);

                            Destroy(go);
                            break;
                        }
                    }

                    // Saved even when no entry matched, so the new version is kept either way.
                    myXmlDoc.Save(GlobalClass.GetUserProduct_Path() + "/products_content.xml");

                    // Rebuilds the shared product data from the edited file so later lists no
                    // longer show the product.
                    GlobalClass.ResetProductContent();
        
                    break;
            }
        }
        else
        {
            Debug.Log(NetworkObject.error);
        }
    }

    /// <summary>
    /// 刷新自己上传产品菜单
    /// </summary>
    public void RefreshUserProduct()
    {
        // Reloads only while the user's own upload category is on screen; otherwise the next visit
        // loads fresh data anyway.
        if (XilieName == GlobalClass.UserProductPid)
        {
            StartCoroutine(GetProduct(GlobalClass.UserProductPid));
        }
    }

    /// <summary>
    /// 产品选中的回调
    /// </summary>
    /// <param name="Tog"></param>
    private void Product_Click(Toggle Tog)
    {
        if (Tog.isOn)
        {
            // The face icon, switched on in GetProduct, marks products with face variants.
            IsNFace = Tog.transform.Find("MainPanel/NFaceIco").gameObject.activeSelf;
            if (IsNFace)
            {
                // Picking the same product with faces again leaves its open face list as it is.
                if (SelectProductId != Tog.name)
                {
                    // SelectProductId is set before LoadNFace starts, because the loader stops as
                    // soon as the two differ.
                    SelectProductId = Tog.name;
                    ClearList(NFaceList);
                    NFace.SetActive(true);
                    StartCoroutine(LoadNFace(Tog.name));
                }
            }
            else
            {
                // A plain product is applied at once; its id is still recorded so a later click on
                // a product with faces reloads that list.
                SelectProductId = Tog.name;
                NFace.SetActive(false);
                ClearList(NFaceList);
                StartCoroutine(GetBigProduct(Tog.name));
            }
        }
    }

    /// <summary>
    /// 铺贴选中的常规瓷砖，此处涉及高清大图
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private IEnumerator GetBigProduct(string id)
    {
        // Unchecks any selection the main UI is holding before this product's texture takes over.
        if (UIController.UIObject.IsSelect != null)
        {
            UIController.UIObject.IsSelect.isOn = false;
        }

        // When the product is already the selected texture, nothing is loaded, but ChangeTexture
        // still runs.
        if (TextureController.UserTexture.SelectTextureName != id)
        {
            WWW LoadTexture = null;

            // An unknown id skips loading; ProductType keeps its earlier value for the
            // ChangeTexture call.
            if (GlobalClass.Products.ContainsKey(id))
            {
                ProductData data = GlobalClass.Products[id];

                ProductType = data.Type;

                LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(data.PavPath));

                // Public products hide the bottom blocker; other types reset the bottom tools as
                // IsPublic(false) does.
                if (ProductType == "public")
                {
                    IsPublic(true);
                }
                else
                {
                    IsPublic(false);
                }
                // The name is set before the load finishes, so a second click on the same tile
                // while loading does not start another load.
                TextureController.UserTexture.SelectTextureName = id;

                yield return LoadTexture;

                if (string.IsNullOrEmpty(LoadTexture.error))
                {
                    int w = LoadTexture.texture.width;

                    int h = LoadTexture.texture.height;

                    //用户上传的产品不计数据
                    if (data.ParentId != GlobalClass.UserProductPid)
                    {
                        // A use message goes to the server only when no texture is selected yet or
                        // the selected one has a different name, so re-applying the same texture
                        // is not counted twice.
                        if (TextureController.UserTexture.SelectTexture != null)
                        {
                            if (TextureController.UserTexture.SelectTexture.name != id)
                            {
                                SendMessageToServer.SendProductMessage(id);
                            }
                        }
                        else
                        {
                            SendMessageToServer.SendProductMessage(id);
                        }
                    }

                    // The texture is registered at its own pixel size.
                    TextureController.UserTexture.SetSelectTexture(ImageTool.ApplyTextureByTexture(LoadTexture.texture), w, h);
                }
                else
                {
                    // A failed load keeps no name, so the next click on this product loads it again.
                    TextureController.UserTexture.SelectTextureName = string.Empty;
                }
            }

            LoadTexture = null;

            Resources.UnloadUnusedAssets();
        }

        // Runs on every call, including when the texture was already selected or failed to load.
        DIYProcess.Init.ChangeTexture(ProductType);
    }
    #endregion

    #region 一石N面

    /// <summary>
    /// Fills the face list with the picked product followed by its variants, one per frame,
    /// stopping once SelectProductId no longer equals parentid.
    /// </summary>
    private IEnumerator LoadNFace(string parentid)
    {
        GetNFaceDatas(parentid);
        NFaceList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = false;

        NFaceList.transform.parent.parent.GetComponent<ScrollRect>().velocity = Vector2.zero;
        NFaceList.anchoredPosition = new Vector2(NFaceList.anchoredPosition.x, 0);

        bool IsBreak = false;
        
        // NFaceDatas always holds at least the product itself, so the list shows at least one
        // tile.
        for (int i = 0; i < NFaceDatas.Count; i++)
        {
            ProductData data = NFaceDatas[i];
            string ImagePath = "file://" + GlobalClass.EscapeURL(data.MinPath);

            if (parentid == SelectProductId)
            {
                GameObject ProductObject = Instantiate(Resources.Load("Prefabs/DIYProductBase")) as GameObject;
                ProductObject.name = data.Id;
                ProductObject.GetComponent<RectTransform>().FindChild("MainPanel/ProductName").GetComponent<Text>().text = data.Name;

                ProductObject.GetComponent<ImageItem>().ImagePath = ImagePath;

                ProductObject.GetComponent<RectTransform>().SetParent(NFaceList, false);
                ProductObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                ProductObject.GetComponent<Toggle>().isOn = false;

                ProductObject.GetComponent<ProductDrag>().ParentScrollRect = NFaceList.transform.parent.parent.GetComponent<ScrollRect>();
                ProductObject.GetComponent<Toggle>().group = NFaceList.GetComponent<ToggleGroup>();

                ProductObject.GetComponent<ToggleValueChange>().ValueChange += NFaceProduct_Click;

                // As in GetProduct, the grid is turned on once the tenth tile exists.
                if (NFaceList.childCount == 10)
                {
                    NFaceList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
                }

                yield return null;
            }
            else
            {
                IsBreak = true;
                break;
            }
        }

        // Shorter face lists get the grid turned on here after a complete run.
        if (!NFaceList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled && !IsBreak)
        {
            NFaceList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
        }
    }

    private void NFaceProduct_Click(Toggle Tog)
    {
        // A face tile is applied like a plain product.
        if (Tog.isOn)
        {
            StartCoroutine(GetBigProduct(Tog.name));
        }

    }

    /// <summary>
    /// The picked product comes first, then each product whose ParentId is "N" followed by this id,
    /// in dictionary order. The id must be a dictionary key, or the indexer throws.
    /// </summary>
    private void GetNFaceDatas(string id)
    {
        NFaceDatas.Clear();
        NFaceDatas.Add(GlobalClass.Products[id]);
        foreach (string temp in GlobalClass.Products.Keys)
        {
            ProductData data = GlobalClass.Products[temp];
            if (data.ParentId == "N" + id)
            {
                NFaceDatas.Add(data);
            }
        }
    }

    /// <summary>
    /// True as soon as any product names this one as its face parent. Example: a product with
    /// ParentId "N25" makes GetNFace("25") true. The whole dictionary is scanned on each call.
    /// </summary>
    private bool GetNFace(string id)
    {
        foreach (string temp in GlobalClass.Products.Keys)
        {
            ProductData data = GlobalClass.Products[temp];
            if (data.ParentId == "N" + id)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region 产品搜索
    public void SelectProduct(InputField SelectText)
    {
        // Empty search text does nothing and leaves the current list as it is.
        if (SelectText.text != string.Empty)
        {
            StartCoroutine(GetSelectProduct(SelectText.text));
        }
    }

    /// <summary>
    /// Searches every product, not only the current category, for names containing the text,
    /// case-insensitively: "oak" matches "Light OAK". Products without a large image are skipped.
    /// </summary>
    private IEnumerator GetSelectProduct(string SelectText)
    {
        ClearList(ProductList);
        ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = false;

        ProductList.transform.parent.parent.GetComponent<ScrollRect>().velocity = Vector2.zero;
        ProductList.anchoredPosition = new Vector2(ProductList.anchoredPosition.x, 0);
        bool IsBreak = false;
        // The category at the start is kept, and the search stops once XilieName changes.
        string parentid = XilieName;
        foreach (string temp in GlobalClass.Products.Keys)
        {
            if (parentid == XilieName)
            {
                ProductData data = GlobalClass.Products[temp];
                if (data.Name.ToUpper().Contains(SelectText.ToUpper()) && !string.IsNullOrEmpty(data.PavPath))
                {
                    string ImagePath = "file://" + GlobalClass.EscapeURL(data.MinPath);
                    GameObject ProductObject = Instantiate(Resources.Load("Prefabs/DIYProductBase")) as GameObject;
                    // Matching tiles get the delete handler only when the search was started from
                    // the user's own category.
                    if (parentid == GlobalClass.UserProductPid)
                    {
                        ProductObject.GetComponent<ToggleValueChange>().LongPress += DeleteProduct;
                    }
                    ProductObject.name = data.Id;
                    ProductObject.GetComponent<RectTransform>().FindChild("MainPanel/ProductName").GetComponent<Text>().text = data.Name;

                    ProductObject.GetComponent<ImageItem>().ImagePath = ImagePath;

                    ProductObject.GetComponent<RectTransform>().SetParent(ProductList, false);
                    ProductObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                    ProductObject.GetComponent<Toggle>().isOn = false;

                    ProductObject.GetComponent<ProductDrag>().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect>();
                    ProductObject.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();

                    ProductObject.GetComponent<ToggleValueChange>().ValueChange += Product_Click;

                    // As in GetProduct, the grid is turned on once the tenth tile exists.
                    if (ProductList.childCount == 10)
                    {
                        ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
                    }

                    yield return null;
                }
            }
            else
            {
                IsBreak = true;
                break;
            }
        }

        // Short results get the grid turned on here after a complete run.
        if (!ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled && !IsBreak)
        {
            ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
        }
    }

    public void ASR(InputField CallBackField)
    {
        // Passes the input field on to the speech controller.
        ASRController.Show(CallBackField);
    }

    public void ImageSearch()
    {
        ImageSearchController.Show((string Result) =>
        {
            // The result is "code*ids". Code "1" carries ids separated by '$'; "-1" shows an
            // error, and any other code is ignored.
            string Back = Result.Split('*')[0];
            
            switch (Back)
            {
                case "1":
                    // Each entry is cut at '-' in ISearchImage, so "1*12-a$7-b" yields the ids 12
                    // and 7.
                    string[] ProductIds = Result.Split('*')[1].Split('$');
                    StartCoroutine(ISearchImage(ProductIds));
                    break;
                case "-1":
                    UguiMessageBox.Show("Message", "Retrieval error");
                    break;
            }
        });
    }
 
    /// <summary>
    /// Lists the returned products in the order given, skipping ids the local dictionary does not
    /// hold, and stops once XilieName changes.
    /// </summary>
    private IEnumerator ISearchImage(string[] productIds)
    {
        ClearList(ProductList);

        ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = false;

        ProductList.transform.parent.parent.GetComponent<ScrollRect>().velocity = Vector2.zero;
        ProductList.anchoredPosition = new Vector2(ProductList.anchoredPosition.x, 0);

        string parentid = XilieName;
        bool IsBreak = false;
        for (int i = 0; i < productIds.Length; i++)
        {
            if (parentid == XilieName)
            {
                string id = productIds[i].Split('-')[0];
                if (GlobalClass.Products.ContainsKey(id))
                {
                    ProductData data = GlobalClass.Products[id];

                    string ImagePath = "file://" + GlobalClass.EscapeURL(data.MinPath);
                    GameObject ProductObject = Instantiate(Resources.Load("Prefabs/DIYProductBase")) as GameObject;
                    if (parentid == GlobalClass.UserProductPid)
                    {
                        ProductObject.GetComponent<ToggleValueChange>().LongPress += DeleteProduct;
                    }
                    ProductObject.name = data.Id;
                    ProductObject.GetComponent<RectTransform>().FindChild("MainPanel/ProductName").GetComponent<Text>().text = data.Name;

                    ProductObject.GetComponent<ImageItem>().ImagePath = ImagePath;

                    ProductObject.GetComponent<RectTransform>().SetParent(ProductList, false);
                    ProductObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                    ProductObject.GetComponent<Toggle>().isOn = false;

                    ProductObject.GetComponent<ProductDrag>().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect>();
                    ProductObject.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();

                    ProductObject.GetComponent<ToggleValueChange>().ValueChange += Product_Click;

                    if (ProductList.childCount == 10)
                    {
                        ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
                    }

                    // Yields a frame only after adding a tile; unknown ids move on straight away.
                    yield return null;
                }
            }
            else
            {
                IsBreak = true;
                break;
            }
        }

        if (!ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled && !IsBreak)
        {
            ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
        }
    }
    #endregion

    /// <summary>
    /// Clears the face selection and unchecks any checked tile in the product list. When one was
    /// checked, it also empties and hides the face list and clears the selected texture and its
    /// name, so the next click loads afresh.
    /// </summary>
    public void CancelSelect()
    {
        SelectProductId = string.Empty;
        for (int i = 0; i < ProductList.childCount; i++)
        {
            if (ProductList.GetChild(i).GetComponent<Toggle>().isOn)
            {
                ProductList.GetChild(i).GetComponent<Toggle>().isOn = false;

                NFaceDatas.Clear();
                GlobalClass.ClearList(NFaceList);
                NFace.SetActive(false);

                TextureController.UserTexture.SelectTexture = null;
                TextureController.UserTexture.SelectTextureName = string.Empty;
            }
        }
    }
}
