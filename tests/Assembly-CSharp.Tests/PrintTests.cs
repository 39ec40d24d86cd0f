/*
 * Covers product label printing. CreatPrint fills a label layout from text and hands the captured
 * texture to a callback a few frames later. BlueToothPrintController previews labels, searches for
 * and connects printers through DeviceStandIns, and turns a texture into printer bytes with
 * convertToBMW and draw2PxPoint. PrintListController lists the labels saved in the user's print
 * folder. OpenLabelForm, OpenPrinting and Connect chain in that order to reach a connected
 * printer, while ShowPrintingOffline opens the window directly for tests that need no login.
 */
using System.IO;
using System.Linq;
using Plugins.Devices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Product labels printed on the Bluetooth printer stand-in (CreatPrint, BlueToothPrintController, PrintItem).</summary>
public class PrintTests : AppTest
{
    /// <summary>
    /// Root name of the printing canvas, used as the prefix for every path inside it.
    /// </summary>
    const string B = "BlueToothPrintCanvas";

    /// <summary>The business user opens product 101 and asks to print its label with a price (the label is not made yet).</summary>
    void OpenLabelForm()
    {
        EnterAppAs("bizuser", "biz123456");
        OpenProduct("101");
        // PrintQR opens the label form for the open product, and the price typed into it appears
        // on the label.
        Call("Product", "Product.PrintQR");
        Set("PrintProductController/PriceInputField", "99");
    }

    void OpenPrinting()
    {
        OpenLabelForm();
        Call("PrintProductController", "PrintProductController.Print_Click");
        // Three frames let the label be captured and saved and the printing window open, as
        // PrintsProductLabel checks after the same wait.
        Frames(3);
    }

    void Connect(string name, string address)
    {
        DeviceStandIns.AddPrinter(name, address);
        Call(B, "BlueToothPrintController.ShowSeachWidows");
        // Search rows are named by device address, so clicking the row selects that printer before
        // Conn.
        Click(B + "/DeviceList/" + address);
        Call(B, "BlueToothPrintController.Conn");
    }

    /// <summary>The printing window opened on a plain label, with the brand's printer list (no log-in).</summary>
    void ShowPrintingOffline(bool withNameList)
    {
        UserDataHelper.Brand = "brand01";
        // The copied BlueTooth.xml decides which device names count as printers;
        // SearchListsOnlyPrinterNames traces both cases.
        if (withNameList) File.Copy(Path.Combine(ServerData, "files/brand01/xml/BlueTooth.xml"), GlobalClass.GetXml_Path() + "/BlueTooth.xml");
        BlueToothPrintController.Show(new Texture2D(16, 16));
        Frames(1);
    }

    [Fact]
    public void PrintsProductLabel()
    {
        OpenLabelForm();
        Call("PrintProductController", "PrintProductController.Print_Click");
        // Each text field gets its caption prefix, and the price gets the "($)" suffix.
        Assert.Equal(new[] { "NO:FT-6001", "Brand:Demo Tiles", "Size:600X600mm", "Price:99($)" },
            new[] { "NumberText", "BrandText", "SizeText", "PriceText" }.Select(t => Text("CreatPrint(Clone)/" + t)));
        Assert.True(Find("CreatPrint(Clone)/Logo").activeSelf);
        Assert.NotNull(Find<Image>("CreatPrint(Clone)/Logo/Ico").sprite);
        Frames(3);
        // Once captured, both the label object and the form are gone.
        Assert.False(SceneLoaded("CreatPrint(Clone)") || SceneLoaded("PrintProductController"));
        // The saved label is named after the product number, and both the file and the preview
        // decode to the product URL.
        string label = GlobalClass.GetUser_PrintPath() + "/FT-6001.jpg";
        Assert.Equal(Url101, DecodeQR(Picture(label)));
        Assert.Equal(Url101, DecodeQR(Find<Image>(B + "/PreviewImage").sprite.texture));
        // Submit stays disabled until a printer connects.
        Assert.False(Find<Button>(B + "/PrintSubmitBtn").interactable);
    }

    [Fact]
    public void LabelWithoutBrandLogoStillPrints()
    {
        UserDataHelper.Brand = "brand01";
        Texture2D label = null;
        // Built directly with an empty price, the logo stays hidden and the price line keeps only
        // its caption. The texture still arrives through the callback after frames pass.
        CreatPrint.CreatProduct(Url101, "FT-6001", "Demo Tiles", "600X600mm", "", t => label = t);
        Assert.False(Find("CreatPrint(Clone)/Logo").activeSelf);
        Assert.Equal("Price:", Text("CreatPrint(Clone)/PriceText"));
        Frames(3);
        Assert.Equal(Url101, DecodeQR(label));
    }

    [Fact]
    public void FindsConnectsAndReconnectsPrinter()
    {
        OpenPrinting();
        DeviceStandIns.AddPrinter("Phone", "AA:02");
        Connect("XP-58 B", "AA:03");
        // "Phone" was added too but is not listed, so the list holds only AA:03.
        Assert.Equal(new[] { "AA:03" }, Enumerable.Range(0, Find(B + "/DeviceList").transform.childCount).Select(i => Find(B + "/DeviceList/#" + i).name));
        Assert.Equal("XP-58 B\nAA:03", Text(B + "/ConnDeviceText"));
        Assert.True(Find<Button>(B + "/PrintSubmitBtn").interactable);
        // A successful connect swaps the search window for the settings window.
        Assert.True(Find(B + "/SetWindows").activeSelf && !Find(B + "/SeachWindows").activeSelf);
        Assert.Contains("Printer connection success", Boxes);

        Call(B, "BlueToothPrintController.Close");
        // Closing unloads the canvas and drops the printer connection.
        Assert.False(SceneLoaded(B) || new AndroidJavaClass("com.standin.bluetooth.Printer").CallStatic<bool>("IsConnected"));
        Call("Product", "Product.PrintListShow");
        Click("PrintListController/List/FT-6001/PrintBtn");
        Frames(2);
        // Printing from the list reopens the window and reconnects to the last printer within two
        // frames.
        Assert.Contains("Automatic reconnection", Boxes);
        Assert.Equal("XP-58 B\nAA:03", Text(B + "/ConnDeviceText"));
    }

    [Fact]
    public void ConnectWithoutRowOrRefusedShowsMessage()
    {
        ShowPrintingOffline(true);
        // Conn with no row selected only shows the prompt.
        Call(B, "BlueToothPrintController.Conn");
        Assert.Contains("Please select the device to connect", Boxes);
        AnswerBox("OK");
        // This printer refuses the connection, so Submit stays disabled after the failure message.
        DeviceStandIns.AddPrinter("PZB-9", "AA:09", accepts: false);
        Call(B, "BlueToothPrintController.ShowSeachWidows");
        Click(B + "/DeviceList/AA:09");
        Call(B, "BlueToothPrintController.Conn");
        Assert.Contains("Printer connection failed, please try again", Boxes);
        Assert.False(Find<Button>(B + "/PrintSubmitBtn").interactable);
    }

    [Fact]
    public void PrintsCopiesUntilDisconnected()
    {
        OpenPrinting();
        Connect("PZB-01", "AA:01");
        Call(B, "BlueToothPrintController.NumberChange", "@" + B + "/Add");
        Call(B, "BlueToothPrintController.NumberChange", "@" + B + "/Add");
        Call(B, "BlueToothPrintController.NumberChange", "@" + B + "/Minus");
        // The count starts at 1, so Add, Add, Minus gives 2, 3, 2.
        Assert.Equal("2", Find<InputField>(B + "/NumberInputField").text);
        Call(B, "BlueToothPrintController.PrintSumbit");
        // One printed file per copy, each carrying the same label.
        Assert.Equal(2, DeviceStandIns.Printed.Count);
        Assert.All(DeviceStandIns.Printed, file => Assert.Equal(Url101, DecodeQR(Picture(file))));
        Assert.Contains("Printing", Boxes);

        DeviceStandIns.DropPrinterConnection();
        Frames(1);
        // A dropped connection is noticed within one frame and disables Submit.
        Assert.Equal("Unconnected", Text(B + "/ConnDeviceText"));
        Assert.False(Find<Button>(B + "/PrintSubmitBtn").interactable);
    }

    [Theory]
    [InlineData(-1, "Printer out of paper")]
    [InlineData(-2, "Please close the cover of the printer paper")]
    [InlineData(-3, "Printer unknown error")]
    public void PrinterStateShowsMessage(int state, string message)
    {
        ShowPrintingOffline(false);
        // A negative printer state is reported as its message and nothing is printed, even though
        // no printer was connected here.
        DeviceStandIns.PrinterState = state;
        Call(B, "BlueToothPrintController.PrintSumbit");
        Assert.Contains(message, Boxes);
        Assert.Empty(DeviceStandIns.Printed);
    }

    [Fact]
    public void PrintListRowsCountPrintAndDelete()
    {
        OpenPrinting();
        Call(B, "BlueToothPrintController.Close");
        // Copying the saved label gives the list a second row, FT-6002.
        File.Copy(GlobalClass.GetUser_PrintPath() + "/FT-6001.jpg", GlobalClass.GetUser_PrintPath() + "/FT-6002.jpg");
        Call("Product", "Product.PrintListShow");
        const string Row = "PrintListController/List/FT-6001";
        Click(Row + "/Add");
        Click(Row + "/Add");
        Click(Row + "/Minus");
        Assert.Equal("2", Find<InputField>(Row + "/NumberInputField").text);
        // Entering 0 is raised to 1, and Minus is disabled at 1.
        Set(Row + "/NumberInputField", "0");
        Assert.Equal("1", Find<InputField>(Row + "/NumberInputField").text);
        Assert.False(Find<Button>(Row + "/Minus").interactable);
        Click(Row + "/Add");
        Click(Row + "/PrintBtn");
        // The row's count of 2 carries into the printing window along with that row's label.
        Assert.Equal("2", Find<InputField>(B + "/NumberInputField").text);
        Assert.Equal(Url101, DecodeQR(Find<Image>(B + "/PreviewImage").sprite.texture));

        Click("PrintListController/List/FT-6002/DeleteBtn");
        Assert.False(File.Exists(GlobalClass.GetUser_PrintPath() + "/FT-6002.jpg"));
        // Deleting a row removes its file and leaves only FT-6001 in the list.
        Assert.Equal(1, Find("PrintListController/List").transform.childCount);
    }

    [Fact]
    public void OtherLayoutsFillTextsAndReuseTheLabel()
    {
        UserDataHelper.Brand = "brand01";
        Texture2D vr = null, scene = null;
        int scenes = 0;
        CreatPrint.CreatVRShare("https://x.example/vr/7", "7", "SCN01", "Demo Tiles", "Modern", "Living room", t => vr = t);
        // The VR layout reuses the same four fields. PriceText joins style, "Style" and room with
        // no spaces.
        Assert.Equal(new[] { "VR:7", "No.:SCN01", "Brand:Demo Tiles", "Space:ModernStyleLiving room" },
            new[] { "NumberText", "BrandText", "SizeText", "PriceText" }.Select(t => Text("CreatPrint(Clone)/" + t)));
        CreatPrint.CreatSceneShare("https://x.example/scene/2", "SCN02", "Modern", "Kitchen", t => { scene = t; scenes++; });
        Frames(3);   // the pending VR label is captured first, then the label is reused for the scene
        Assert.Equal("https://x.example/vr/7", DecodeQR(vr));
        // Only one CreatPrint root exists, since the scene request reused the label after the VR
        // capture.
        Assert.Single(StandIn.Roots, r => r != null && r.name.StartsWith("CreatPrint"));
        Assert.Equal(new[] { "Share", "No.:SCN02", "Style:Modern", "Space:Kitchen" },
            new[] { "NumberText", "BrandText", "SizeText", "PriceText" }.Select(t => Text("CreatPrint(Clone)/" + t)));
        Frames(3);
        // The scene callback runs exactly once.
        Assert.Equal(("https://x.example/scene/2", 1), (DecodeQR(scene), scenes));
    }

    [Theory]
    [InlineData(127, 128, 0x00)]
    [InlineData(100, 90, 0xFF)]
    [InlineData(100, 0, 0x00)]
    [InlineData(200, 255, 0xFF)]
    public void ConvertToBmwThreshold(byte gray, int concentration, int expected)
    {
        var tex = new Texture2D(8, 1, TextureFormat.RGB24, false);
        // Eight pixels of one gray fill exactly one byte, so every bit is equal and each case
        // yields 0x00 or 0xFF.
        tex.SetPixels32(Enumerable.Repeat(new Color32(gray, gray, gray, 255), 8).ToArray());
        Assert.Equal(new[] { (byte)expected }, BlueToothPrintController.convertToBMW(tex, concentration));
    }

    [Fact]
    public void Draw2PxPointHeaderAndStripes()
    {
        var tex = new Texture2D(300, 48, TextureFormat.RGB24, false);
        var pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), 300 * 48).ToArray();
        pixels[299] = pixels[24 * 300 + 299] = new Color32(0, 0, 0, 255);
        tex.SetPixels32(pixels);
        // 300 columns are 44 + 1 × 256 in the ESC * header after ESC 3 0. Each 24-row stripe is a
        // 5-byte header, 900 data bytes (3 per column) and a line feed (10). That puts stripe
        // one's data at 8..907, its line feed at 908 and stripe two's header at 909. The black
        // pixel at array index 299 and its counterpart 24 rows on both come out as the top bit
        // (128) of each stripe's first column.
        byte[] data = BlueToothPrintController.draw2PxPoint(tex);
        Assert.Equal(new byte[] { 0x1B, 0x33, 0, 0x1B, 0x2A, 33, 44, 1, 128, 0, 0, 0 }, data.Take(12));
        Assert.Equal(10, data[8 + 900]);
        Assert.Equal(new byte[] { 0x1B, 0x2A, 33, 44, 1, 128, 0 }, data.Skip(909).Take(7));
        Assert.Equal(10, data[914 + 900]);
    }

    [Theory]
    [InlineData(true, "XP-58III", true)]
    [InlineData(true, "Phone", false)]
    [InlineData(false, "XP-58III", false)]
    [InlineData(false, "Pzb-2", true)]
    public void SearchListsOnlyPrinterNames(bool withNameList, string name, bool listed)
    {
        ShowPrintingOffline(withNameList);
        var canvas = GameObject.Find(B);
        // The search starts, then the same device is reported twice, so a listed name appears only
        // once. With the name list, XP-58III is kept and Phone is dropped. Without it, XP-58III is
        // dropped while Pzb-2 is kept.
        canvas.SendMessage("SeachBlueResult", "{\"mCode\":\"SeachBlueStart\"}");
        for (int i = 0; i < 2; i++)
            canvas.SendMessage("SeachBlueResult", "{\"mCode\":\"SeachBlueResult\",\"deviceName\":\"" + name + "\",\"deviceAddress\":\"AB:CD\"}");
        Assert.Equal(listed ? 1 : 0, Find(B + "/DeviceList").transform.childCount);
    }
}
