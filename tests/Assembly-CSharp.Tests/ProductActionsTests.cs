using System.IO;
using System.Linq;
using Plugins.Devices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>What the product screen does with an open product: favourites, share, QR picture, calculator, help,
/// filter panel, the design page, and the free user's screen.</summary>
public class ProductActionsTests : AppTest
{
    /// <summary>
    /// The newest notice box, read as the text between its first pair of double quotes; taking the
    /// last box lets a test read a later notice while an earlier one is still listed.
    /// </summary>
    string Notice => OpenBoxes.Last(b => b.StartsWith("[UguiNoticeBox]")).Split('"')[1];

    [Fact]
    public void AddsAndListsFavourites()
    {
        EnterAppAs("bizuser", "biz123456");
        // The heart on list item 102 stores a favourite keyed by user, brand and product id.
        Click("Product/PPage/List/102/Collection");
        Assert.Equal("Success", Notice);
        Assert.Contains(BackEnd.Favorites, f => f.User == "bizuser" && f.Brand == "brand01" && f.ProId == "102");
        Run(3);
        Click("Product/PPage/List/102/Collection");
        // A repeat click on the same product is answered with a different notice.
        Assert.Equal("Already in your favourites", Notice);
        Call("Product", "Product.Favorites_Click");
        // The list has two entries, so one besides 102 is already stored for this user; they are
        // listed as FT-6001 then FT-6002.
        Assert.Equal(new[] { "No.：FT-6001", "No.：FT-6002" }, Find("ProductFavorites/List").GetComponentsInChildren<Text>().Select(t => t.text));
        Click("ProductFavorites/List/102");
        // Picking an entry closes the favourites scene and opens that product in the detail view.
        Assert.False(SceneLoaded("ProductFavorites"));
        Assert.Equal("FT-6002", Text("Product/ProductContent/ProductText/ProducnName"));
    }

    [Fact]
    public void OfflineLoginRefusesFavourites()
    {
        EnterAppAs("bizuser", "biz123456");
        StandIn.ServerOverride = "http://127.0.0.1:1";   // the network is gone: the next login is the offline one
        Load("Login");
        LoginAs("bizuser", "biz123456");
        Frames(30);
        // Loginway "0" marks the offline login; in that mode the heart is hidden and the
        // favourites button only opens a message box.
        Assert.Equal("0", UserDataHelper.Loginway);
        Assert.False(Find("Product/PPage/List/101/Collection").activeSelf);
        Call("Product", "Product.Favorites_Click");
        Assert.Contains("Is currently offline login, please open the network and log in again", OpenBoxes.Single());
    }

    [Fact]
    public void SharesTheOpenProduct()
    {
        EnterAppAs("bizuser", "biz123456");
        Call("Product", "Product.ShareProduct");
        // With no product open, sharing records nothing.
        Assert.Empty(DeviceStandIns.Shared);
        OpenProduct("101");
        Call("Product", "Product.ShareProduct");
        var shared = DeviceStandIns.Shared.Single();
        // The share is a link carrying the product's address, and its image bytes match the
        // server's 101s.jpg.
        Assert.Equal(("link", Url101), (shared.Kind, shared.Text));
        Assert.Equal(File.ReadAllBytes(Path.Combine(ServerData, "files/brand01/uploadfile/101s.jpg")), File.ReadAllBytes(shared.ImagePath));
    }

    [Fact]
    public void SavesTheQrPictureToTheGallery()
    {
        EnterAppAs("bizuser", "biz123456");
        Call("Product", "Product.SaveQRImage");
        // No product is open, so the picture view is not loaded.
        Assert.False(SceneLoaded("CreateImageView"));
        OpenProduct("101");
        Call("Product", "Product.SaveQRImage");
        // The title joins the brand title and the product number with two hyphens.
        Assert.Equal("Demo Tiles--FT-6001", Text("CreateImageView/TitleText"));
        Call("CreateImageView", "CreateImageView.Save_Click");
        Frames(3);
        Assert.False(SceneLoaded("CreateImageView"));
        Assert.Equal("The picture has been saved in the album.", Notice);
        var saved = DeviceStandIns.Gallery.Single();
        // The saved file is named after the product number.
        Assert.Equal("FT-6001.jpg", Path.GetFileName(saved));
        var tex = Picture(saved);
        Assert.NotNull(tex);
        Assert.Equal(TextureFormat.RGB24, tex.format);   // a JPEG
        // The QR code in the saved picture decodes back to the product's address.
        Assert.Equal(Url101, DecodeQR(tex));
    }

    /// <summary>
    /// First case: a 4 by 3 room is 12 square metres and a 600 by 600 tile covers 0.36, giving
    /// 33.3, so the expected 34 means a part tile counts as a whole one. Second case: the tile
    /// width is empty, so the result stays empty and a message box asks for all four sizes.
    /// </summary>
    [Theory]
    [InlineData("4", "3", "600", "600", "Tiles needed: 34")]
    [InlineData("4", "3", "600", "", null)]
    public void CalculatesTheTilesNeeded(string roomLength, string roomWidth, string tileLength, string tileWidth, string result)
    {
        EnterAppAs("bizuser", "biz123456");
        Call("Product", "Product.ShowJSQ");
        Set("JSQView/RoomLengthInputField", roomLength);
        Set("JSQView/RoomWidthInputField", roomWidth);
        Set("JSQView/TileLengthInputField", tileLength);
        Set("JSQView/TileWidthInputField", tileWidth);
        Call("JSQView", "JSQView.Calculate_Click");
        Assert.Equal(result ?? "", Text("JSQView/ResultText"));
        Assert.Equal(result == null, OpenBoxes.Any(b => b.Contains("Please enter the length and width of the room and of the tile")));
    }

    [Fact]
    public void HelpOpensTheProductHelpPage()
    {
        EnterAppAs("bizuser", "biz123456");
        Call("Product", "Product.Help_Click");
        Run(0.5f);
        // The help page is shown by a WebView root object, loaded from a local copy under
        // persistent Files whose text matches the server's ProductHelp.html.
        var page = StandIn.Roots.Single(r => r != null && r.name == "WebView").GetComponent<UniWebView>();
        Assert.True(page.Shown);
        Assert.EndsWith("/persistent/Files/help/ProductHelp.html", page.url);
        Assert.Equal(File.ReadAllText(Path.Combine(ServerData, "files/help/ProductHelp.html")), page.PageText);
        Call("HelpCanvas", "HelpController.Close");
        Run(0.5f);
        Assert.False(SceneLoaded("WebView") || SceneLoaded("HelpCanvas"));
        // Stripping the file scheme leaves the local path; with that copy deleted, a later click
        // opens neither the WebView nor the help canvas.
        File.Delete(page.url.Substring("file://".Length));
        Call("Product", "Product.Help_Click");
        Run(0.5f);
        Assert.False(SceneLoaded("WebView") || SceneLoaded("HelpCanvas"));
    }

    [Fact]
    public void FilterPanelSlidesAndIgnoresASecondCallWhileMoving()
    {
        EnterAppAs("bizuser", "biz123456");
        var panel = Find<RectTransform>("Product/FilterPanel");
        // A width of 400 makes the two ends checkable: shown at -350, hidden at 50, exactly one
        // width apart.
        panel.sizeDelta = new Vector2(400, 1000);
        Call("Product", "Product.ShowFilterPanel");
        // Hide comes while Show is still moving and is ignored, so half a second later the panel
        // is at the shown end with the blocker on.
        Call("Product", "Product.HideFilterPanel");
        Assert.True(Find("Product/FilterBlocker").activeSelf);
        Run(0.5f);
        Assert.Equal(-350, panel.anchoredPosition.x, 3);
        Call("Product", "Product.HideFilterPanel");
        // This time Show is the ignored call, so the panel ends hidden and the blocker is off.
        Call("Product", "Product.ShowFilterPanel");
        Run(0.5f);
        Assert.Equal(50, panel.anchoredPosition.x, 3);
        Assert.False(Find("Product/FilterBlocker").activeSelf);
    }

    [Fact]
    public void OpensTheDesignPageWithTheProduct()
    {
        EnterAppAs("bizuser", "biz123456");
        // Category 14 is chosen first so the design page can be checked to open on the same
        // category.
        Click("Product/TreeViewMenu/Content/14");
        OpenProduct("107");
        Call("Product", "Product.SceneBtn_Click");
        Run(1);
        Assert.False(Find("Product").activeSelf);
        Assert.True(Find("LoadProduct").activeSelf);
        Assert.True(Find<Toggle>("LoadProduct/TreeViewMenu/Content/14").isOn);
        // The design page's list holds only the product that was open.
        Assert.Equal(new[] { "107" }, Children("LoadProduct/Product/ScrollView/Viewport/ProductList"));
    }

    [Fact]
    public void FreeUserGetsTheEditorInsteadOfQrFavouritesAndPrintList()
    {
        EnterAppAs("freeuser", "free123456");
        Run(1);
        // A free user is greeted by a single message box, which must be answered before the screen
        // is used.
        Assert.Contains("您是免费用户", OpenBoxes.Single());
        AnswerBox("OK");
        Assert.True(Find("Product/EditProductBtn").activeSelf);
        // For a free user the editor button replaces these five: the QR, favourites and print-list
        // buttons, the QR picture and the heart on list items.
        foreach (var hidden in new[] { "QRButton", "FavoritesBtn", "PrintListBtn", "ProductContent/QrCodeImage", "PPage/List/101/Collection" })
            Assert.False(Find("Product/" + hidden).activeSelf, hidden);
        Call("Product", "Product.ShowEditProduct");
        Assert.True(Find("Product/EditProductWindows").activeSelf);
        Assert.NotNull(Find<EditProduct>("Product/EditProductPanel/EditProduct"));
    }
}
