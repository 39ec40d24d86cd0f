/*
 * Checks browsing, the detail view and the four searches of the product screen: by name, by a
 * scanned QR code, by picture and by voice. Tests seed or read the server's brand files through
 * Seed, enter as the business user, act through scene paths, and read the product list through
 * Listed. Pictures are compared pixel by pixel with their source file. Search outcomes are checked
 * both in the list and in the single message box, whose message is the second quoted text of the
 * box string.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Plugins.Devices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>Browse, detail and the searches of the product screen (PeiZhuan, business user after a sync).</summary>
public class ProductScreenTests : AppTest
{
    ProductPage Page => Find<ProductPage>("Product/PPage");
    /// <summary>
    /// Only active items count, since hidden items stay in GameObjectItems.
    /// </summary>
    string[] Listed => Page.GameObjectItems.Where(i => i.activeSelf).Select(i => i.name).ToArray();
    /// <summary>
    /// XML files are under xml and every other file under uploadfile, both inside the brand01
    /// folder of the server data.
    /// </summary>
    string Seed(string file) => Path.Combine(ServerData, "files/brand01", file.EndsWith(".xml") ? "xml" : "uploadfile", file);

    void SearchByName(string text)
    {
        Set("Product/SelectInputField", text);
        Call("Product", "Product.SelectProduct", "@Product/SelectInputField");
        // The list is given 25 frames to refill before a test reads it.
        Frames(25);
    }

    /// <summary>The picture shown, as the pixels of the file it came from.</summary>
    static bool Shows(Image image, string file) => image.sprite != null && image.sprite.texture.GetPixels32().SequenceEqual(Picture(file).GetPixels32());

    /// <summary>The server's catalogue gets an empty category 16 and 23 more wall tiles (300..322) in category 13.</summary>
    void SeedEmptyCategoryAndMoreWallTiles()
    {
        // The menu gains category 16 under parent 6, with no products, for the empty-series
        // message.
        var menu = XDocument.Load(Seed("products_menu.xml"));
        menu.Root.Add(new XElement("xml", new XAttribute("tid", "16"), new XAttribute("parentid", "6"), new XAttribute("title", "Samples"),
            new XAttribute("prodiy", "0"), new XAttribute("protype", "public")));
        menu.Save(Seed("products_menu.xml"));
        var content = XDocument.Load(Seed("products_content.xml"));
        // The 23 new products get ids 300 to 322, titles WT-90 to WT-922, and reuse 104's
        // pictures.
        for (int i = 0; i < 23; i++)
            content.Root.Add(new XElement("xml", new XAttribute("cid", 300 + i), new XAttribute("parentid", "13"), new XAttribute("title", "WT-9" + i),
                new XAttribute("src", "104s.jpg"), new XAttribute("bigthumb", "104b.jpg"), new XAttribute("size", "300X600mm"), new XAttribute("type", "1")));
        // Both files are saved before EnterAppAs, so the app sees the changed catalogue when it
        // enters.
        content.Save(Seed("products_content.xml"));
    }

    [Fact]
    public void BrowsesCategoriesPagesAndAnEmptyOne()
    {
        SeedEmptyCategoryAndMoreWallTiles();
        EnterAppAs("bizuser", "biz123456");
        // The start category lists these four products.
        Assert.Equal(new[] { "101", "102", "103", "109" }, Listed);
        Assert.Equal("No.：FT-8001", Text("Product/PPage/List/103/ProductName"));
        Assert.True(Shows(Find<Image>("Product/PPage/List/103/ProductImage"), Seed("103s.jpg")));
        Assert.True(Find("Product/PPage/List/103/Collection").activeSelf);
        // Traced: 1080 * 1024 / 1920 is 576, less 160 leaves 416, whole rows of 100 give 4, and 4
        // rows of 5 make 20.
        Assert.Equal(20, Page.pageItems);   // (1080 * 1024 / 1920 - 100 - 60) / 100 rows of 5
        // Category 13 now holds 104, 105 and the 23 added tiles, 25 in all, so the first page is
        // full and reads 1/2.
        Click("Product/TreeViewMenu/Content/13", 25);
        Assert.Equal(20, Listed.Length);
        Assert.Equal("1/2", Text("Product/PPage/PageText"));
        Call("Product/PPage", "ProductPage.NextPage");
        Run(1);
        // The second page gets the last 25 - 20 = 5 products, 318 to 322.
        Assert.Equal(new[] { "318", "319", "320", "321", "322" }, Listed);
        Assert.Equal("2/2", Text("Product/PPage/PageText"));
        Call("Product/PPage", "ProductPage.ProPage");
        Run(1);
        // Going back shows the first page again, starting at 104.
        Assert.Equal("104", Listed[0]);
        Click("Product/TreeViewMenu/Content/16");
        Assert.Empty(Listed);
        // An empty category clears the list and opens one message box.
        Assert.Contains("The series is not available yet.", OpenBoxes.Single());
    }

    [Fact]
    public void DetailShowsTheProductItsQrCodeAndButtons()
    {
        EnterAppAs("bizuser", "biz123456");
        OpenProduct("101");
        // Opening a product hides the list panel.
        Assert.False(Find("Product/ProductPanelObjcet").activeSelf);
        Assert.False(Find("Product/ProductContent/Image/Images").activeSelf);   // no variants
        Assert.Equal(new[] { "Floor tiles", "FT-6001", "600X600mm" },
            new[] { "XilieName", "ProducnName", "ProductSize" }.Select(t => Text("Product/ProductContent/ProductText/" + t)));
        // The QR picture decodes to the product's address.
        Assert.Equal(Url101, DecodeQR((Texture2D)Find<RawImage>("Product/ProductContent/QrCodeImage").texture));
        var buttons = Find("Product/ContentBtnList").GetComponentsInChildren<Toggle>().Select(t => t.name + " " + t.transform.Find("Label").GetComponent<Text>().text);
        // The toggles come in this order, each read as its object name and its label.
        Assert.Equal(new[] { "product Product", "xiaoguo1 Effect1", "xiaoguo2 Effect2", "peijian1 Parts1" }, buttons);
        Call("Product", "Product.XiaoGuoShow_Click", "@Product/ProductContent/Image");
        Assert.Equal("No.：FT-6001        Size：600X600mm", Text("uguiShowProduct/CaptionText"));
        Assert.True(Shows(Find<Image>("uguiShowProduct/ShowImage"), Seed("101b.jpg")));
        // Back returns to the list and clears the name text and the QR texture.
        Call("Product", "Product.Back");
        Assert.True(Find("Product/ProductPanelObjcet").activeSelf);
        Assert.False(Find("Product/ProductContent").activeSelf);
        Assert.Equal("", Text("Product/ProductContent/ProductText/ProducnName"));
        Assert.Null(Find<RawImage>("Product/ProductContent/QrCodeImage").texture);
    }

    /// <summary>
    /// Each case presses the parts button first and then the button under test, so switching back
    /// is covered as well, and the pressed toggle turns non-interactable; the parts button shows
    /// product 108's number and size instead of 101's.
    /// </summary>
    [Theory]
    [InlineData("product", "101b.jpg", "FT-6001", "600X600mm")]
    [InlineData("xiaoguo2", "101x2.jpg", "FT-6001", "600X600mm")]
    [InlineData("peijian1", "108b.jpg", "YX-0801", "800X80mm")]
    public void DetailButtonShowsItsPicture(string button, string picture, string name, string size)
    {
        EnterAppAs("bizuser", "biz123456");
        OpenProduct("101");
        Click("Product/ContentBtnList/peijian1");
        Click("Product/ContentBtnList/" + button);
        Assert.True(Shows(Find<Image>("Product/ProductContent/Image"), Seed(picture)));
        Assert.Equal(name, Text("Product/ProductContent/ProductText/ProducnName"));
        Assert.Equal(size, Text("Product/ProductContent/ProductText/ProductSize"));
        Assert.False(Find<Toggle>("Product/ContentBtnList/" + button).interactable);
    }

    [Fact]
    public void PictureOpensTheProductAndItsVariants()
    {
        EnterAppAs("bizuser", "biz123456");
        OpenProduct("103");
        var files = new[] { "103b.jpg", "111b.jpg", "112b.jpg" };   // the product and its "N103" variants
        // The Images object being active marks that the product has variants.
        Assert.True(Find("Product/ProductContent/Image/Images").activeSelf);
        Call("Product", "Product.XiaoGuoShow_Click", "@Product/ProductContent/Image");
        for (int i = 0; i < files.Length; i++)
        {
            Assert.Equal((i + 1) + "/" + files.Length, Text("uguiShowImageList/IndexText"));
            Assert.True(Shows(Find<Image>("uguiShowImageList/ShowImage"), Seed(files[i])));
            Call("uguiShowImageList", "uguiShowImageList.Next_Click");
        }
        // Next stops at the last picture: after three Next calls the index stays at 3/3, so
        // Previous gives 2/3 rather than a wrapped value.
        Call("uguiShowImageList", "uguiShowImageList.Previous_Click");
        Assert.Equal("2/3", Text("uguiShowImageList/IndexText"));
    }

    /// <summary>
    /// "ft-60" matches FT-6001, FT-6002 and FT-6003 but not 103's FT-8001, so case is ignored; a
    /// name with no match keeps the category list and opens a message; empty text lists the whole
    /// category with no message.
    /// </summary>
    [Theory]
    [InlineData("ft-60", "101 102 109", null)]
    [InlineData("zzz", "101 102 103 109", "No qualified products were found")]
    [InlineData("", "101 102 103 109", null)]
    public void SearchesByName(string text, string listed, string message)
    {
        EnterAppAs("bizuser", "biz123456");
        SearchByName(text);
        Assert.Equal(listed, string.Join(" ", Listed));
        // SingleOrDefault gives null when no box is open, which the cases without a message
        // expect.
        Assert.Equal(message, OpenBoxes.SingleOrDefault()?.Split('"')[3]);
    }

    [Fact]
    public void SearchesByTheQrCodeOfAProduct()
    {
        EnterAppAs("bizuser", "biz123456");
        OpenProduct("109");
        StandIn.WebCamFrame = (Texture2D)Find<RawImage>("Product/ProductContent/QrCodeImage").texture;
        Call("Product", "Product.Back");
        Call("Product", "Product.QRShow");
        Run(1);
        Assert.False(SceneLoaded("QRViewer"));
        Assert.Equal(new[] { "109" }, Listed);
        Assert.Equal("FT-6003", Find<InputField>("Product/SelectInputField").text);
        // A QR code for product 104 on another host also closes the viewer, but the list stays as
        // it was.
        StandIn.WebCamFrame = QRTool.CreatQRTextureForString("https://other.example/front/?a=product&id=104", false);
        Call("Product", "Product.QRShow");
        Run(1);
        Assert.False(SceneLoaded("QRViewer"));
        Assert.Equal(new[] { "109" }, Listed);
    }

    [Fact]
    public void SearchesByPicture()
    {
        EnterAppAs("bizuser", "biz123456");
        // Both sources go through the same flow; Album takes the canvas as its argument and Camera
        // takes none.
        foreach (var source in new[] { "Album", "Camera" })
        {
            DeviceStandIns.NextPickedFile = Seed("106b.jpg");
            Call("Product", "Product.ImageSearch");
            Call("ImageSearchCanvas(Clone)", "ImageSearchController." + source, source == "Album" ? new object[] { "@ImageSearchCanvas(Clone)" } : new object[0]);
            Frames(3);
            Call("TransFormController", "TransFormController.Confirm_Click");
            Frames(25);
            // The top result is 106, the product whose picture was picked.
            Assert.Equal("106", Listed[0]);
            Assert.False(SceneLoaded("ImageSearchCanvas(Clone)"));
            // A name search gives a list of wall tiles before the next round, so 106 at the top in
            // that round must come from its own search.
            SearchByName("WT-");
        }
        Call("Product", "Product.ImageSearch");
        Call("ImageSearchCanvas(Clone)", "ImageSearchController.Album", "@ImageSearchCanvas(Clone)");
        Assert.Contains("\"Error\"", OpenBoxes.Single());   // ImageViewer's answer to the picker's "-1"
        AnswerBox("OK");
        BackEnd.Users.Remove("bizuser");   // the server answers "-1*Unknown user"
        DeviceStandIns.NextPickedFile = Seed("106b.jpg");
        Call("ImageSearchCanvas(Clone)", "ImageSearchController.Album", "@ImageSearchCanvas(Clone)");
        Frames(3);
        Call("TransFormController", "TransFormController.Confirm_Click");
        Assert.Contains("Search error", OpenBoxes.Single());
        // The failed search leaves the list from the last name search, 104 and 105.
        Assert.Equal(new[] { "104", "105" }, Listed);
    }

    /// <summary>
    /// A reply is a status, a star, then id-score entries joined by dollar signs; 999 names no
    /// product and is dropped, and 107 stays ahead of 102 as in the reply. Status -1 gives "Search
    /// error", a reply with no known product gives a message, and status 2 leaves the list with no
    /// box.
    /// </summary>
    [Theory]
    [InlineData("1*107-0.910$999-0.800$102-0.500", "107 102", null)]
    [InlineData("1*999-0.900", "101 102 103 109", "No search for qualified products")]
    [InlineData("-1*The picture could not be read", "101 102 103 109", "Search error")]
    [InlineData("2*107-0.9", "101 102 103 109", null)]
    public void PictureSearchReplyIsParsed(string reply, string listed, string message)
    {
        EnterAppAs("bizuser", "biz123456");
        Call("Product", "Product.ImageSearch");
        var search = Find<ImageSearchController>("ImageSearchCanvas(Clone)");
        // The private CallBack field is read by reflection so each reply string reaches the parser
        // with no server call.
        var callback = (UnityAction<string>)typeof(ImageSearchController).GetField("CallBack", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(search);
        callback(reply);
        Frames(25);
        Assert.Equal(listed, string.Join(" ", Listed));
        Assert.Equal(message, OpenBoxes.SingleOrDefault()?.Split('"')[3]);
    }

    [Fact]
    public void SearchesByVoice()
    {
        EnterAppAs("bizuser", "biz123456");
        Call("Product", "Product.ASR", "@Product/SelectInputField");
        // With no sentence queued, nothing is recognised and the controller shows this message.
        Assert.Equal("Nothing was recognized, please try again", Text("ASRController/MessageText"));
        DeviceStandIns.NextSentence = "WT-3001";
        Call("ASRController", "ASRController.Listen_Click");
        // A recognised sentence goes into the search field, and the voice controller closes.
        Assert.Equal("WT-3001", Find<InputField>("Product/SelectInputField").text);
        Assert.False(SceneLoaded("ASRController"));
    }
}
