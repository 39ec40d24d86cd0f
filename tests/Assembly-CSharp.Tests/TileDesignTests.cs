/*
 * Tests the tile-design page's product panels by driving the running app: logging in, clicking
 * tree leaves and list items, calling panel methods by name, and then checking child lists, the
 * floor material, stored files and the back end's records. The helpers are meant to be combined:
 * Items reads a list's child names, OpenLeaf slides back to the tree and opens one leaf, and Pave
 * chooses the surface that a picked product is laid on. Most tests pick a surface before a
 * product, since picking without one only opens a message box.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Plugins.Devices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The tile-design page's product panel (LoadProduct, PSBLoadProduct) in the PeiZhuan scene.</summary>
public class TileDesignTests : AppTest
{
    const string Tree = "LoadProduct/TreeViewMenu/Content", List = "LoadProduct/Product/ScrollView/Viewport/ProductList",
        Faces = "LoadProduct/NFace/ScrollView/Viewport/NFaceList", Psb = "PSBLoadProduct/ScrollView/Viewport/ProductList",
        Field = "LoadProduct/SelectInputField";

    /// <summary>
    /// Joins the child names in their order with single spaces, so an empty list compares equal to
    /// "" and the order of the items is part of each check.
    /// </summary>
    string Items(string list) => string.Join(" ", Children(list));
    /// <summary>
    /// Goes back to the tree and waits 0.4 seconds before clicking the leaf; the first test shows
    /// the tree in its place after that wait.
    /// </summary>
    void OpenLeaf(string id) { Call("LoadProduct", "LoadProduct.BackMenu"); Run(0.4f); Click(Tree + "/" + id, 15); }
    void Pave(string surface) => Call("DIYProcess", "DIYProcess.SelectPavingArea", "@Room/" + surface);
    Material Floor => Find<MeshRenderer>("Room/Floor").material;
    float X(string path) => Find(path).transform.localPosition.x;
    /// <summary>
    /// Invokes a public or non-public instance method of the live LoadProduct object by reflection
    /// and returns the boxed result, so theory rows can expect either a string or a bool.
    /// </summary>
    static object Rule(string method, string id) => typeof(LoadProduct).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
        .Invoke(LoadProduct.LoadProductObject, new object[] { id });

    [Fact]
    public void LeafSlidesItsListInAndBackMenuOut()
    {
        EnterAppAs("bizuser", "biz123456");
        // The list as the page opens, before any leaf is clicked.
        Assert.Equal("101 102 103 109", Items(List));   // the first leaf, selected at the start
        Call("LoadProduct", "LoadProduct.BackMenu"); Run(0.4f);
        // After BackMenu the tree sits at x 0 with the product list moved 150 to the right and no
        // back caption; opening a leaf reverses both by 150.
        Assert.Equal((0f, 150f, ""), (X("LoadProduct/TreeViewMenu"), X("LoadProduct/Product"), Text("LoadProduct/BackText")));
        Click(Tree + "/13", 15); Run(0.4f);
        Assert.Equal((-150f, 0f, "Wall tiles"), (X("LoadProduct/TreeViewMenu"), X("LoadProduct/Product"), Text("LoadProduct/BackText")));
        Assert.Equal("104 105", Items(List));
    }

    [Theory]
    [InlineData("bizuser", "biz123456", "010005", "12 13 14 15 upeizhuanbao ZDYHP ZJBDX")]
    [InlineData("bizuser", "biz123456", "000005", "12 13 14 15 ZDYHP ZJBDX")]
    [InlineData("freeuser", "free123456", "010003", "12 13 14 15 ZDYHP ZJBDX")]   // role 5: no "Custom" even with the permission
    public void CustomEntryNeedsThePermissionAndARoleOtherThanFive(string user, string password, string permissions, string items)
    {
        // The rows differ only in the account and the permission string set before login, and only
        // the first row's tree gains the upeizhuanbao leaf.
        BackEnd.Users[user].Permissions = permissions;
        EnterAppAs(user, password);
        Assert.Equal(items, Items(Tree));
    }

    [Fact]
    public void PickingAProductPavesTheSelectedSurfaceOnce()
    {
        EnterAppAs("bizuser", "biz123456");
        // The list item shows a 32-pixel-wide thumbnail, which is a separate texture from the one
        // that is later laid on the floor.
        Assert.Equal(32, Find<ImageItem>(List + "/101").ImageBase.sprite.texture.width);   // the thumbnail
        Pave("Floor");
        Click(List + "/101", 15);
        var texture = TextureController.UserTexture.SelectTexture;
        // The floor takes the product's texture, with an x scale of 4000/600 (about 6.67) and a y
        // scale of 3000/600 (5).
        Assert.Equal(("101", 4000f / 600, 3000f / 600), (Floor.mainTexture.name, Floor.mainTextureScale.x, Floor.mainTextureScale.y));
        Assert.Equal(1, BackEnd.ProductUses["101"]);
        // Clicking the selected item unselects it and a third click selects it again; the same
        // texture object and a use count that stays at 1 show that it was not fetched a second
        // time.
        Click(List + "/101", 15); Click(List + "/101", 15);   // off, and on again: not loaded again
        Assert.Same(texture, TextureController.UserTexture.SelectTexture);
        Assert.Equal(1, BackEnd.ProductUses["101"]);
    }

    [Theory]
    [InlineData("12", "101", false, 4000f / 600, true)]   // floor tile: tiled at its size, counted
    [InlineData("14", "106", true, 1f, true)]             // background wall: one picture, the paving modes off
    [InlineData("upeizhuanbao", "201", false, 4000f / 600, false)]   // the user's own upload is not counted
    public void PavingModeAndCountFollowTheProduct(string leaf, string id, bool blocked, float tiling, bool counted)
    {
        EnterAppAs("bizuser", "biz123456");
        Pave("Floor");
        OpenLeaf(leaf);
        Click(List + "/" + id, 15);
        // The three values are checked together: whether the bottom blocker shows, the floor's x
        // scale, and whether a use was recorded for the id.
        Assert.Equal((blocked, tiling, counted), (UIController.UIObject.BottomBlocker.activeSelf, Floor.mainTextureScale.x, BackEnd.ProductUses.ContainsKey(id)));
    }

    [Fact]
    public void PickingWithoutASurfaceAsksForOne()
    {
        EnterAppAs("bizuser", "biz123456");
        Click(List + "/102", 15);
        Assert.Contains("Please select the area to be paved", OpenBoxes.Single());
    }

    [Fact]
    public void VariantsOpenTheirListAndCancelSelectClearsTheChoice()
    {
        EnterAppAs("bizuser", "biz123456");
        Pave("Floor");
        // Only products that have variants show the NFaceIco marker; 103 has one and 101 does not.
        Assert.True(Find(List + "/103/MainPanel/NFaceIco").activeSelf);
        Assert.False(Find(List + "/101/MainPanel/NFaceIco").activeSelf);
        Click(List + "/103", 15);
        // The variant list begins with the product itself and is followed by its variants.
        Assert.Equal("103 111 112", Items(Faces));
        Click(Faces + "/111", 15);
        Assert.Equal("111", Floor.mainTexture.name);
        Call("LoadProduct", "LoadProduct.CancelSelect");
        // CancelSelect turns the toggle off, hides the variant panel and clears both the selected
        // texture and its name.
        Assert.Equal((false, false, null, ""), (Find<Toggle>(List + "/103").isOn, Find("LoadProduct/NFace").activeSelf,
            TextureController.UserTexture.SelectTexture, TextureController.UserTexture.SelectTextureName));
    }

    [Fact]
    public void CatalogueProductIsListedAloneOnlyOnce()
    {
        EnterAppAs("bizuser", "biz123456");
        // Set before the scene is entered, so the list opens with that one product only; opening
        // leaf 14 afterwards shows the normal list, and the id is not applied again.
        LoadProduct.ProductId = "107";   // as Product.SceneBtn_Click sets it
        Call("MenuController", "MenuController.SelectPeiZhuan"); Frames(10);
        Assert.Equal("107", Items(List));
        OpenLeaf("14");
        Assert.Equal("106 107", Items(List));
    }

    [Theory]
    [InlineData("ZDYHP", "combo.jpg", 4000f / 600)]  // a combination is laid at twice its size
    [InlineData("ZJBDX", "wave@1.png", 4000f / 300)]  // a corner line at its own size
    public void SavedCombinationsAndCornerLinesPaveAndDelete(string leaf, string file, float tiling)
    {
        EnterAppAs("bizuser", "biz123456");
        // The saved file goes into the combination folder or the corner-line folder, depending on
        // the leaf, and a copy of product 104's image serves as its content.
        string saved = Path.Combine(leaf == "ZDYHP" ? GlobalClass.GetZDYHP_Path() : GlobalClass.GetZJBDX_Path(), file);
        File.Copy(GlobalClass.GetProduct_Path() + "/104p.jpg", saved);
        Pave("Floor");
        OpenLeaf(leaf);
        Click(List + "/" + file, 15);
        // The corner line's expected scale of 4000/300 is twice the combination's 4000/600.
        Assert.Equal(tiling, Floor.mainTextureScale.x);
        Click(List + "/" + file + "/DeleteBtn", 15);
        // Deleting removes the list item as well as the file on disk.
        Assert.Equal(("", false), (Items(List), File.Exists(saved)));
    }

    [Theory]
    [InlineData("ZDYHP", "You have not saved the combination scheme yet.")]
    [InlineData("ZJBDX", "You have not saved the corner wave line plan")]
    public void NoneSavedShowsItsMessage(string leaf, string message)
    {
        EnterAppAs("bizuser", "biz123456");
        OpenLeaf(leaf);
        // Single also requires that exactly one message box is open.
        Assert.Contains(message, OpenBoxes.Single());
    }

    [Fact]
    public void LongPressDeletesTheUsersOwnProduct()
    {
        EnterAppAs("bizuser", "biz123456");
        OpenLeaf("upeizhuanbao");
        // Holds the pointer down for 1.2 seconds so that the press counts as long, then confirms
        // the deletion prompt.
        StandIn.Pointer(Find(List + "/201"), "down"); Run(1.2f);
        AnswerBox("OK"); Frames(5);
        // The deletion is checked in every place the product was kept: the server's product list,
        // the local list and its version, the local image, the in-memory product table and the
        // zips record of both images.
        Assert.DoesNotContain("\"201\"", File.ReadAllText(Path.Combine(ServerData, "files/user/bizuser/products_content.xml")));
        var local = XDocument.Load(GlobalClass.GetUserProduct_Path() + "/products_content.xml").Root;
        Assert.Equal("202", string.Join(" ", local.Elements().Select(e => e.Attribute("cid").Value)));
        Assert.NotEqual("1", local.Attribute("version").Value);   // the server's new version is stored
        Assert.False(File.Exists(GlobalClass.GetUserProduct_Path() + "/201p.jpg") || GlobalClass.Products.ContainsKey("201"));
        string zips = File.ReadAllText(GlobalClass.GetBrand_FilePath() + "/zips.xml");
        Assert.DoesNotContain("user/bizuser/201s.jpg", zips);
        Assert.DoesNotContain("user/bizuser/201p.jpg", zips);
        // After a refresh the list is rebuilt from the updated local data.
        Call("LoadProduct", "LoadProduct.RefreshUserProduct"); Frames(10);
        Assert.Equal("202", Items(List));
    }

    [Fact]
    public void SearchesByNameVoiceAndPicture()
    {
        EnterAppAs("bizuser", "biz123456");
        Set(Field, "ft-60");
        Call("LoadProduct", "LoadProduct.SelectProduct", "@" + Field); Frames(10);
        // A name search for "ft-60" matches three products in catalogue order.
        Assert.Equal("101 102 109", Items(List));
        // The next recognised sentence is queued before ASR is called, which writes it into the
        // search field, and SelectProduct then searches for it.
        DeviceStandIns.NextSentence = "WT-";
        Call("LoadProduct", "LoadProduct.ASR", "@" + Field);
        Call("LoadProduct", "LoadProduct.SelectProduct", "@" + Field); Frames(10);
        Assert.Equal("104 105", Items(List));
        Call("LoadProduct", "LoadProduct.ImageSearch");
        // The picked file is queued after the image-search canvas opens and before Album is called
        // to take it.
        DeviceStandIns.NextPickedFile = GlobalClass.GetProduct_Path() + "/105p.jpg";
        Call("ImageSearchCanvas(Clone)", "ImageSearchController.Album", "@ImageSearchCanvas(Clone)");
        Call("TransFormController", "TransFormController.Confirm_Click"); Frames(10);
        // Only the first result is fixed; any other matches can follow it in any order.
        Assert.StartsWith("105 ", Items(List));
    }

    [Fact]
    public void SearchStopsWhenAnotherListIsOpened()
    {
        EnterAppAs("bizuser", "biz123456");
        Set(Field, "-");   // every product
        // No frames run between starting the search for every product and opening leaf 13, so the
        // list must hold only that leaf's items and no search results that arrive later.
        Call("LoadProduct", "LoadProduct.SelectProduct", "@" + Field);
        Click(Tree + "/13", 15);
        Assert.Equal("104 105", Items(List));
    }

    [Fact]
    public void PsbProductDownloadsItsSceneAndLoadsIt()
    {
        EnterAppAs("bizuser", "biz123456");
        // A scene that has not been downloaded shows its item at half alpha.
        Assert.Equal(("P1 P2", 0.5f), (Items(Psb), Find<ImageItem>(Psb + "/P1").ImageBase.color.a));   // not downloaded: greyed
        Click(Psb + "/P1", 15);
        // The stored scene file is read back as a struct; its bundle bytes must equal the server's
        // bundle and its version the server's version.
        var file = PressData.ByteToStruct(File.ReadAllBytes(GlobalClass.GetScene_Path() + "/SCN01.unity3d"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(ServerData, "bundles/SCN01.unity3d")), file.AbByte);
        Assert.Equal((SceneVersion("SCN01"), "SCN01", true), (file.Version, GlobalClass.OpenSceneName, SceneManager.GetSceneByName("SCN01").isLoaded));
    }

    [Theory]
    [InlineData(null, false)]   // up to date: loaded from the file
    [InlineData("0", true)]     // outdated: asks, and "OK" downloads it again
    public void LocalSceneIsLoadedOrUpdatedByItsVersion(string version, bool asks)
    {
        EnterAppAs("bizuser", "biz123456");
        string path = GlobalClass.GetScene_Path() + "/SCN02.unity3d";
        // A local file is written with three bytes and either the server's current version (null
        // row) or "0" (outdated row).
        File.WriteAllBytes(path, PressData.StructToByte(new MySceneFile(new byte[] { 1, 2, 3 }, version ?? SceneVersion("SCN02"))));
        Click(Psb + "/P2", 15);
        Assert.Equal(asks, OpenBoxes.Any(b => b.Contains("This file has been updated")));
        if (asks) { AnswerBox("OK"); Frames(10); }
        // In both cases the file ends up holding the current version and the scene is open.
        Assert.Equal((SceneVersion("SCN02"), "SCN02", true), (PressData.ByteToStruct(File.ReadAllBytes(path)).Version, GlobalClass.OpenSceneName, SceneManager.GetSceneByName("SCN02").isLoaded));
    }

    /// <summary>
    /// Each row names the rule method, its input id and the expected result, which is either a menu
    /// id or a bool.
    /// </summary>
    [Theory]
    [InlineData("GetChildMenu", "6", "12")]     // first child down to a leaf
    [InlineData("GetChildMenu", "14", "14")]    // a leaf is its own
    [InlineData("GetXiliePid", "13", "6")]      // the parent of a category
    [InlineData("GetXiliePid", "ZDYHP", "6")]   // unknown: the root
    [InlineData("GetNFace", "103", true)]
    [InlineData("GetNFace", "111", false)]
    public void MenuAndVariantRules(string method, string id, object expected)
    {
        EnterAppAs("bizuser", "biz123456");
        Assert.Equal(expected, Rule(method, id));
    }
}
