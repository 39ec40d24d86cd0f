/*
 * Exercises the catalogue editor as the free user, driving it through its fields and buttons and
 * then checking the saved products_menu.xml and products_content.xml and the pictures in the
 * product folder. OpenEditor must run first in every UI test. AddType and NewProduct fill the
 * editor's inputs before they call its methods. Node, Product and Size read from disk on each
 * call, so each assertion sees what the editor last saved. PickNext writes the JPEG that the next
 * EditProduct.OpenImage call receives, so it has to come before that call. The last two tests call
 * EditProduct's static mappings and IsDefault directly, without the UI.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugins.Devices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The free user edits the catalogue (EditProduct, its grids, masks and the picker stand-in).</summary>
public class EditProductTests : AppTest
{
    /// <summary>
    /// Every field and button path in these tests is built under this editor object.
    /// </summary>
    const string E = "Product/EditProductPanel/EditProduct";

    /// <summary>Logs in the free user, takes the prompt and opens the editor.</summary>
    void OpenEditor()
    {
        EnterAppAs("freeuser", "free123456");
        Run(1);
        // A message box may be open after login; it is closed with OK only when one is showing.
        if (UguiMessageBox.IsShow) AnswerBox("OK");
        Call("Product", "Product.ShowEditProduct");
        // Two frames pass after the editor opens, before the tests look up children under E.
        Frames(2);
    }

    static string Xml(string name) => Path.Combine(GlobalClass.GetXml_Path(), name);
    /// <summary>
    /// Loads the file afresh and returns the first "xml" element whose tid, or cid when there is no
    /// tid, equals id. It returns null when nothing matches, so a deleted entry compares equal to a
    /// null array element.
    /// </summary>
    static XElement Node(string file, string id) =>
        XDocument.Load(Xml(file)).Root.Elements("xml").FirstOrDefault(x => (string)(x.Attribute("tid") ?? x.Attribute("cid")) == id);
    /// <summary>
    /// Matches products by their title, which holds the entered No.; null when no product has it.
    /// </summary>
    static XElement Product(string title) =>
        XDocument.Load(Xml("products_content.xml")).Root.Elements("xml").FirstOrDefault(x => (string)x.Attribute("title") == title);
    /// <summary>"WxH" of the picture in the product folder, null when it is gone.</summary>
    static string Size(string file)
    {
        string path = Path.Combine(GlobalClass.GetProduct_Path(), file);
        var t = File.Exists(path) ? Picture(path) : null;
        // For example, a 400 by 300 picture gives "400x300"; a missing file or a null Picture
        // result gives null.
        return t == null ? null : t.width + "x" + t.height;
    }

    /// <summary>A picture of w x h pixels for the picker stand-in's next pick.</summary>
    void PickNext(int w, int h)
    {
        var tex = new Texture2D(w, h, TextureFormat.RGB24, false);
        // Red is the pixel's column and green its row, each wrapped to a byte by the cast; blue is
        // fixed at 90.
        tex.SetPixels32(Enumerable.Range(0, w * h).Select(i => new Color32((byte)(i % w), (byte)(i / w), 90, 255)).ToArray());
        // The path is set first and the JPEG is written at quality 95, so the file exists before
        // OpenImage asks for it.
        DeviceStandIns.NextPickedFile = Path.Combine(Temp, "pick.jpg");
        File.WriteAllBytes(DeviceStandIns.NextPickedFile, tex.EncodeToJPG(95));
    }

    void AddType(string name, string caption, bool diy)
    {
        Set(E + "/MenuNameInputField", name);
        Set(E + "/MenuTypeDropdown", caption);
        Set(E + "/ProdiyToggle", diy ? "on" : "off");
        // Reads the three inputs set above, so they must be filled before this call.
        Call(E, "EditProduct.AddProudctMenu");
    }

    /// <summary>Opens the type, picks a picture of w x h and enters a product (not yet saved).</summary>
    void NewProduct(string type, int w, int h, string number, string width, string height)
    {
        // Selecting the type in the side list decides the parentid of the product entered next.
        Click(E + "/MenuList/" + type);
        Call(E, "EditProduct.ShowCreatProduct");
        PickNext(w, h);
        Call(E, "EditProduct.OpenImage", Find(E));
        Set(E + "/ProductName", number);
        Set(E + "/Width", width);
        Set(E + "/Height", height);
    }

    [Fact]
    public void AddsChangesAndDeletesTypes()
    {
        OpenEditor();
        AddType("Stone", "Waist line", true);
        var added = Node("products_menu.xml", "16");
        // The new type takes id 16 under parentid 6. The caption "Waist line" is stored as
        // "yaoxian", and the toggle set on is stored as prodiy "0".
        Assert.Equal(new[] { "Stone", "6", "0", "yaoxian" }, new[] { "title", "parentid", "prodiy", "protype" }.Select(a => (string)added.Attribute(a)));
        // The root's index now holds 17, the id after the one just used.
        Assert.Equal("17", (string)XDocument.Load(Xml("products_menu.xml")).Root.Attribute("index"));
        Assert.Equal(("Stone", "Stone"), (Text(E + "/MenuList/16/Text"), Find<InputField>(E + "/MenuGridView/Content/16/NameInputField").text));

        Set(E + "/MenuGridView/Content/16/NameInputField", "Slate");
        Set(E + "/MenuGridView/Content/16/TypeDropdown", "Background wall");
        // Setting the toggle off is stored as prodiy "1".
        Set(E + "/MenuGridView/Content/16/DiyToggle", "off");
        Click(E + "/MenuGridView/Content/16/ChangeBtn");
        var changed = Node("products_menu.xml", "16");
        Assert.Equal(new[] { "Slate", "1", "beijingqiang" }, new[] { "title", "prodiy", "protype" }.Select(a => (string)changed.Attribute(a)));
        Assert.Equal("Slate", Text(E + "/MenuList/16/Text"));
        // "Slate" is taken after the rename, so adding it again is refused even with another
        // caption.
        AddType("Slate", "Default", false);
        Assert.Contains("Type name already exists", Boxes);
        AnswerBox("OK");

        Click(E + "/MenuGridView/Content/14/DeleteBtn");
        // Deleting type 14 also removes its products 106 and 107; all three lookups return null.
        Assert.Equal(new XElement[3], new[] { Node("products_menu.xml", "14"), Node("products_content.xml", "106"), Node("products_content.xml", "107") });
        // The pictures of the removed products are gone from the product folder.
        Assert.Equal(new string[] { null, null }, new[] { Size("106p.jpg"), Size("107s.jpg") });
        Assert.DoesNotContain("14", Show(E + "/MenuList"));
    }

    [Fact]
    public void AddsEditsAndDeletesProduct()
    {
        OpenEditor();
        NewProduct("14", 400, 300, "BG-2001", "600", "300");
        Call(E, "EditProduct.OpenCut");
        Find<Toggle>(E + "/CutMask/ResizeToggle").isOn = true;
        // With ResizeToggle on, the drag of (-50, 25) reshapes the cut box, and the saved cut
        // measures 200 by 225.
        StandIn.Drag(Find(E + "/CutMask"), -50, 25);
        Call(E, "EditProduct.SaveCut");
        Assert.Equal("Size：200x225", Text(E + "/SizeText"));
        Call(E, "EditProduct.AddProduct");
        var record = Product("BG-2001");
        // ptitle copies the title of type 14, and size is the entered width and height joined as
        // "600X300mm".
        Assert.Equal(new[] { "14", "Background walls", "beijingqiang", "600X300mm" }, new[] { "parentid", "ptitle", "protype", "size" }.Select(a => (string)record.Attribute(a)));
        // puthumb has the entered millimetre size in pixels, src keeps the same 2:1 ratio (336 by
        // 168), and bigthumb is the cut picture.
        Assert.Equal(new[] { "600x300", "336x168", "200x225" }, new[] { "puthumb", "src", "bigthumb" }.Select(a => Size((string)record.Attribute(a))));
        // Grid rows are named by the product's cid.
        string row = E + "/ProductGridView/Content/" + (string)record.Attribute("cid");
        Assert.Equal("BG-2001", Text(row + "/ProductName"));

        Click(row + "/EditBtn");
        Assert.Equal(new[] { "BG-2001", "600", "300" }, new[] { "ProductName", "Width", "Height" }.Select(f => Find<InputField>(E + "/" + f).text));
        Call(E, "EditProduct.AddProduct");
        // Saving without any change leaves the record's XML text exactly as it was.
        Assert.Equal(record.ToString(), Product("BG-2001").ToString());
        Click(row + "/EditBtn");
        Set(E + "/Width", "800");
        Call(E, "EditProduct.AddProduct");
        var edited = Product("BG-2001");
        // record still holds the earlier puthumb name, so a null size shows that the old picture
        // was removed when the width changed to 800.
        Assert.Equal(new[] { "800X300mm", "800x300", null }, new[] { (string)edited.Attribute("size"), Size((string)edited.Attribute("puthumb")), Size((string)record.Attribute("puthumb")) });
        Click(row + "/DeleteBtn");
        // Product returns null after the delete, hence the null-conditional.
        Assert.Equal(new string[] { null, null }, new[] { Product("BG-2001")?.ToString(), Size((string)edited.Attribute("src")) });
    }

    [Fact]
    public void CorrectsPerspectiveAndRefusesSmallPictureForCut()
    {
        OpenEditor();
        NewProduct("12", 400, 300, "FT-9001", "600", "600");
        Call(E, "EditProduct.OpenTrans");
        Find<Toggle>(E + "/TransMask/OriginalImage/TopRight").isOn = true;
        // Only the TopRight corner is selected, so the drag moves that corner 25 to the left
        // before Confirm applies the correction.
        StandIn.Drag(Find(E + "/TransMask"), -25, 0);
        Find<TransformImageMask>(E + "/TransMask").Confirm();
        Call(E, "EditProduct.SaveTrans");
        // The corrected picture measures 400 by 316, and saving closes the perspective panel.
        Assert.Equal("Size：400x316", Text(E + "/SizeText"));
        Assert.False(Find(E + "/TransPanel").activeSelf);

        // A picture 80 wide is too small to cut, so OpenCut refuses it and the cut panel stays
        // closed.
        PickNext(80, 300);
        Call(E, "EditProduct.OpenImage", Find(E));
        Call(E, "EditProduct.OpenCut");
        Assert.Contains("Picture size does not meet cutting requirements", Boxes);
        Assert.False(Find(E + "/CutPanel").activeSelf);
    }

    [Fact]
    public void CloseShowsNewTypeAndProductInCatalogue()
    {
        OpenEditor();
        AddType("Stone", "Default", true);
        NewProduct("16", 200, 200, "ST-01", "600", "600");
        Call(E, "EditProduct.AddProduct");
        Call(E, "EditProduct.Close");
        Frames(2);
        // After Close, the catalogue tree lists the new type 16 under its name.
        Assert.Equal("Stone", Text("Product/TreeViewMenu/Content/16/Label"));
        Click("Product/TreeViewMenu/Content/16");
        Frames(3);
        Assert.Contains("No.：ST-01", Show("Product/PPage"));
    }

    [Theory]
    [InlineData("", "Please enter a type name")]
    [InlineData("Wall tiles", "Type name already exists")]
    public void RefusesTypeName(string name, string message)
    {
        OpenEditor();
        AddType(name, "Default", false);
        Assert.Contains(message, Boxes);
        // The menu file still has its four entries, so nothing was added.
        Assert.Equal(4, XDocument.Load(Xml("products_menu.xml")).Root.Elements().Count());
    }

    [Theory]
    [InlineData("", "600", "300", "Please enter No.")]
    [InlineData("X-1", "", "300", "Please enter    Width")]
    [InlineData("X-1", "600", "", "Please enter Height")]
    [InlineData("WT-3001", "600", "300", "No. already exists")]
    public void RefusesProduct(string number, string width, string height, string message)
    {
        OpenEditor();
        NewProduct("13", 200, 200, number, width, height);
        Call(E, "EditProduct.AddProduct");
        Assert.Contains(message, Boxes);
        // The content index stays at 113, so no product was written; WT-3001 is an existing No.
        Assert.Equal("113", (string)XDocument.Load(Xml("products_content.xml")).Root.Attribute("index"));
    }

    [Fact]
    public void FailedPickLeavesNoPickerAndSaveAsksForAPicture()
    {
        OpenEditor();
        Click(E + "/MenuList/13");
        Call(E, "EditProduct.ShowCreatProduct");
        // No NextPickedFile was set, so the pick fails and an error box opens, which is answered
        // next.
        Call(E, "EditProduct.OpenImage", Find(E));   // nothing picked: the picker reports an error
        AnswerBox("OK");
        Assert.False(SceneLoaded("ImageView"));
        Set(E + "/ProductName", "X-1");
        Set(E + "/Width", "600");
        Set(E + "/Height", "300");
        Call(E, "EditProduct.AddProduct");
        Assert.Contains("Please select a picture", Boxes);
        Assert.Equal("113", (string)XDocument.Load(Xml("products_content.xml")).Root.Attribute("index"));
    }

    [Fact]
    public void NewTypeIdSkipsSix()
    {
        OpenEditor();
        var menu = XDocument.Load(Xml("products_menu.xml"));
        // Resetting index to 5 makes the editor hand out ids 5, 6, 7 in turn, if it does not skip
        // any.
        menu.Root.SetAttributeValue("index", "5");
        menu.Save(Xml("products_menu.xml"));
        AddType("Stone", "Default", false);
        AddType("Slate", "Default", false);
        Assert.Equal("Stone", (string)Node("products_menu.xml", "5").Attribute("title"));
        // The second type gets 7, not 6, and the index ends at 8; 6 is also the parentid that new
        // types carry (first test).
        Assert.Equal("Slate", (string)Node("products_menu.xml", "7").Attribute("title"));
        Assert.Equal("8", (string)XDocument.Load(Xml("products_menu.xml")).Root.Attribute("index"));
    }

    [Fact]
    public void DeletingTypeKeepsListAndFileInStep()
    {
        OpenEditor();
        // After type 13 is deleted, editing grid row 15 must still change entry 15 and leave 14 as
        // it was.
        Click(E + "/MenuGridView/Content/13/DeleteBtn");
        Set(E + "/MenuGridView/Content/15/NameInputField", "Borders");
        Click(E + "/MenuGridView/Content/15/ChangeBtn");
        Assert.Equal("Borders", (string)Node("products_menu.xml", "15").Attribute("title"));
        Assert.Equal("Background walls", (string)Node("products_menu.xml", "14").Attribute("title"));
        // Side-list entries are read by position, which shows that the deleted type left no gap.
        Assert.Equal(new[] { "Floor tiles", "Background walls", "Borders" },
            Enumerable.Range(0, 3).Select(i => Text(E + "/MenuList/#" + i + "/Text")));
    }

    [Theory]
    [InlineData("Default", "public")]
    [InlineData("Background wall", "beijingqiang")]
    [InlineData("Waist line", "yaoxian")]
    public void TypeCaptionAndValueMirror(string caption, string value)
    {
        var options = new List<Dropdown.OptionData> { new("Default"), new("Background wall"), new("Waist line") };
        Assert.Equal(value, EditProduct.GetTypeValue(caption));
        Assert.Equal(caption, EditProduct.GetTextType(value));
        // The dropdown value is the position of the caption in the options; a caption that is not
        // there gives -1.
        Assert.Equal(options.FindIndex(o => o.text == caption), EditProduct.GetTypeDropdownValue(options, EditProduct.GetTextType(value)));
        Assert.Equal(-1, EditProduct.GetTypeDropdownValue(options, "Mosaic"));
    }

    [Theory]
    [InlineData("type=\"1\"", true)]
    [InlineData("type=\"0\"", false)]
    [InlineData("", false)]
    public void IsDefaultOnlyWhileEveryProductIsTheBrands(string type, bool expected)
    {
        UserDataHelper.Brand = "brand01";
        // Two products are written: the first has type 1, and the second has type 1, type 0 or no
        // type attribute.
        File.WriteAllText(Xml("products_content.xml"), "<note index='3'><xml cid='1' type='1'/><xml cid='2' " + type + "/></note>");
        Assert.Equal(expected, EditProduct.IsDefault());
        // IsAllDefault is read after IsDefault has run and must agree with it.
        Assert.Equal(expected, EditProduct.IsAllDefault);
    }
}
