/*
 * Places orders through three screens and checks what BackEnd receives: a single product through
 * ItemOrderController, and a saved plan through ManageOrderController from the plan list or
 * through OrderController as the designer opens it. Customers come from the address editor, from
 * the QR address form or from the customer list. Amounts follow the item format
 * id*price*quantity*note joined by "$", and the totals are traced case by case. Submitted waits
 * for the success box and returns the server's newest order, so it must follow a submit call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Placing an order, for one product (ItemOrderController) and for a saved plan (ManageOrderController, OrderController).</summary>
public class OrderTests : AppTest
{
    const string Item = "ItemOrderCanvas/OrderWindows/", Plan = "ManageOrderController/OrderWindows/", Order = "OrderController/OrderWindows/";
    const string List = "Product/ProductPanel/Viewport/List/", Editor = "Other/Address/AddressEditor/";
    /// <summary>101, 102 (twice), the user's own upload 201, an unknown 999.</summary>
    const string Paving = "<note><xml objectname=\"Floor_01\" pavingname=\"常规铺贴\" pavingnum=\"cg001\" productnames=\"101$102\"/>"
        + "<xml objectname=\"Wall_01\" pavingname=\"组合铺贴\" pavingnum=\"zh001\" productnames=\"102$201$\"/>"
        + "<xml objectname=\"Wall_02\" pavingname=\"背景墙\" pavingnum=\"bj01\" productnames=\"999\"/></note>";

    Server.Order Submitted()
    {
        Frames(2);
        // The success box carries the No. of the order the server stored last.
        Assert.Contains("Order submission success\\nNo.：" + BackEnd.Orders.Last().OrderId, Boxes);
        return BackEnd.Orders.Last();
    }

    /// <summary>The business user opens product 101 and orders it.</summary>
    void OpenItemOrder()
    {
        EnterAppAs("bizuser", "biz123456");
        OpenProduct("101");
        Call("Product", "Product.AddOrder");
        Frames(3);
    }

    /// <summary>The order form of OrderController for a new plan, as the designer opens it.</summary>
    string OpenPlanOrder()
    {
        EnterAppAs("bizuser", "biz123456");
        string dir = AddPlan("PlanB", "SCN02", Paving);
        // The address URL comes first; SetOrderInformation then loads plan PlanB with scene SCN02
        // from dir.
        Call("OrderController", "OrderController.SetNetInformation", GlobalClass.NetworkUrl + "/front/?a=address&code=none");
        Call("OrderController", "OrderController.SetOrderInformation", "PlanB", "SCN02", dir);
        Frames(5);
        return dir;
    }

    [Fact]
    public void ProductOrder_TypedCustomerIsStoredAndOrderSubmitted()
    {
        OpenItemOrder();
        Assert.StartsWith(GlobalClass.NetworkUrl + "/front/?a=address&code=", Find<ItemOrderController>("ItemOrderCanvas").NetAddressUrl);
        Assert.Equal("No.：FT-6001\nSize：600X600mm", Text(Item + List + "101/ProductText"));
        Assert.NotNull(Find<Image>(Item + List + "101/ProductImage").sprite);
        Set(Item + List + "101/PriceInputField", "12.5");
        // Minus at quantity 1 stays at 1, and Add then makes 2.
        foreach (var button in new[] { "Minus", "Add" }) Click(Item + List + "101/" + button, 0);   // at least 1
        Set(Item + "Other/Expenses/ExpensesInputField", "3");
        // 12.5 times 2 plus 3 in other expenses gives 28.00.
        Assert.Equal("28.00", Text(Item + "Other/Total/TotalText"));
        Set(Item + Editor + "NameInputField", "Ann");
        Set(Item + Editor + "PhoneInputField", "13700000001");
        Set(Item + Editor + "AddressInputField", "1 Bay Road");
        Call("ItemOrderCanvas", "ItemOrderController.AddCustomer");
        // Adding a customer asks for confirmation before it is sent.
        AnswerBox("OK");
        Frames(2);
        Assert.Contains("Customer add success", Boxes);
        AnswerBox("OK");
        Assert.Contains(BackEnd.Customers, c => c.User == "bizuser" && c.Name == "Ann" && c.Address == "1 Bay Road");
        Call("ItemOrderCanvas", "ItemOrderController.Sumbit");
        var order = Submitted();
        // The note is empty, so the item ends with "*".
        Assert.Equal(("101*12.5*2*", "28.00", "3", "Ann"), (order.Pro, order.Total, order.Other, order.SName));
        // The picture sent with the order is the product's big picture, byte for byte.
        Assert.Equal(File.ReadAllBytes(GlobalClass.Products["101"].BigPath), File.ReadAllBytes(order.PostFile));
        Assert.False(SceneLoaded("ItemOrderCanvas"));
    }

    [Fact]
    public void PlanOrder_FromPlanList_AddressFromCustomersPhone()
    {
        EnterAppAs("bizuser", "biz123456");
        string dir = AddPlan("PlanA", "SCN01", Paving);
        Call("ManagePaving", "ManagePaving.GetLocalPlan");
        Click("ManagePaving/PlanPanel/Mask/List/1*PlanA/Sumbit", 5);
        // Only 101 and 102 are listed, once each, although 102 appears twice in the pavings and
        // 201 and 999 are also named.
        Assert.Equal(new[] { "101", "102" }, Children(Plan + "Product/ProductPanel/Viewport/List"));
        Assert.NotNull(Find<Image>(Plan + "Product/SceneImage").sprite);
        Call("ManageOrderController", "ManageOrderController.Add_Address");
        string url = Find<ManageOrderController>("ManageOrderController").NetAddressUrl;
        // The QR code shown encodes the controller's address URL.
        Assert.Equal(url, DecodeQR((Texture2D)Find<RawImage>("QRCodeValidationView/QRImage").texture));
        var form = new Dictionary<string, string> { ["name"] = "Ann", ["tel"] = "137", ["address"] = "1 Bay Road", ["rem"] = "Ring twice" };
        // Posting the customer's form to that URL's path and query fills the order and closes the
        // QR view.
        new HttpClient().PostAsync(BackEnd.Origin + new Uri(url).PathAndQuery, new FormUrlEncodedContent(form)).Wait();
        Assert.True(RunUntil(() => !SceneLoaded("QRCodeValidationView"), 5));
        Assert.Equal("Name：Ann    Tel：137\nAddress：1 Bay Road", Text(Plan + "Other/Address/AddressInformation/AddressText"));
        Assert.Equal("Ring twice", Find<InputField>(Plan + "Other/NoteInputField").text);
        Call("ManageOrderController", "ManageOrderController.Sumbit");
        // The total is 0, so the submit asks for confirmation first.
        AnswerBox("OK");
        var order = Submitted();
        Assert.Equal(("101*0*1*$102*0*1*", "0.00", "Ring twice"), (order.Pro, order.Total, order.Remaks));
        // The plan's paving file is sent unchanged.
        Assert.Equal(Paving, File.ReadAllText(order.PavingFile));
        Assert.False(Find(Plan).activeSelf);
        Assert.True(Find("ManagePaving/PlanPanel").activeInHierarchy);
    }

    /// <summary>On a device whose locale writes a decimal comma, amounts typed with a dot count and are sent as typed.</summary>
    [Fact]
    public void PlanOrder_CommaLocale_AmountsTypedWithADot()
    {
        EnterAppAs("bizuser", "biz123456");
        AddPlan("PlanA", "SCN01", Paving);
        Call("ManagePaving", "ManagePaving.GetLocalPlan");
        Click("ManagePaving/PlanPanel/Mask/List/1*PlanA/Sumbit", 10);
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes a decimal comma; the culture is put back in finally so later tests are not
        // affected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Set(Plan + List + "101/PriceInputField", "12.5");
            Set(Plan + "Other/Expenses/ExpensesInputField", "4.5");
            Call("ManageOrderController", "ManageOrderController.SetAddress", "Ann", "137", "1 Bay Road");
            Call("ManageOrderController", "ManageOrderController.Sumbit");
            var order = Submitted();
            // 12.5 times 1 for 101, plus 0 for 102, plus 4.5 gives 17.00, and the amounts are sent
            // as typed.
            Assert.Equal(("101*12.5*1*$102*0*1*", "17.00", "4.5"), (order.Pro, order.Total, order.Other));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void PlanOrder_ProductsAddedAndDeleted_CustomerPicked()
    {
        OpenPlanOrder();
        Call("OrderController", "OrderController.ShowAddProduct");
        // The product viewer leaves out products already in the plan, including the user's own
        // 201.
        Assert.DoesNotContain(Children("ProductViewer/List"), id => id == "101" || id == "102" || id == "201");
        Set("ProductViewer/List/103", "on");
        Call("ProductViewer", "ProductViewer.Confirm_Click");
        Frames(2);
        Set(Order + "Product/ProductEditor/DeleteProductBtn", "on");
        // Deleting 102 asks for confirmation, which is answered OK next.
        Click(Order + List + "102/DeletePanel/DeleteBtn", 1);
        AnswerBox("OK");
        Set(Order + List + "101/PriceInputField", "9.5");
        Set(Order + List + "101/SumInputField", "2");
        Set(Order + List + "101/NoteInputField", "gift*wrap");
        Call("OrderController", "OrderController.SelectCustomer");
        Click("CustomerViewer/List/1", 1);
        Assert.Equal("Name：Dora Wang    Tel：13900000012\nAddress：88 Garden Street", Text(Order + "Other/Address/AddressInformation/AddressText"));
        Call("OrderController", "OrderController.Sumbit");
        var order = Submitted();
        // The "*" typed in the note is dropped because it separates item fields; 9.5 times 2 plus
        // 0 for 103 gives 19.00.
        Assert.Equal(("101*9.5*2*giftwrap$103*0*1*", "19.00", "Dora Wang"), (order.Pro, order.Total, order.SName));
        Assert.False(Find("OrderController/OrderUI").activeSelf);
    }

    [Fact]
    public void PlanOrder_ScenePicturePavingsAndGallery()
    {
        string dir = OpenPlanOrder();
        Call("OrderController", "OrderController.ShowSceneImage");
        Assert.Equal("No.：SCN02", Text("uguiShowProduct/CaptionText"));
        // The plan's scene picture is 80 wide.
        Assert.Equal(80, Find<Image>("uguiShowProduct/ShowImage").sprite.texture.width);
        Call("uguiShowProduct", "uguiShowProduct.Close_Click");
        Call("OrderController", "OrderController.ShowPaving");
        Run(1);
        string pavings = Show("OrderController/PavingInit");
        Assert.Contains("PavingText \"Regular\\nCG001\"", pavings);
        Assert.Contains("PavingText \"Combination\\nZH001\"", pavings);
        // Paving bj01 names only the unknown 999, so it shows the off-the-shelf message instead of
        // products.
        Assert.Equal("The product has been off the shelf", Text("OrderController/PavingInit/PackageWindows/PavingList/bj01/Message"));
        Assert.Equal("FT-6002", Text("OrderController/PavingInit/PackageWindows/PavingList/zh001/ProductList/102/ProductName"));
        // Opening the pavings hides the order window, and BackOrderWindows brings it back.
        Assert.False(Find(Order).activeSelf);
        Call("OrderController/PavingInit", "OrderPaving.BackOrderWindows");
        Assert.True(Find(Order).activeSelf);
        Call("OrderController", "OrderController.SaveToPicture");
        Assert.Contains("The picture has been saved in the album.", Boxes);
        // The gallery copy is named after the plan followed by SceneImage.jpg.
        Assert.Equal(File.ReadAllBytes(dir + "/SceneImage.jpg"), File.ReadAllBytes(Path.Combine(DataRoot, "device", "gallery", "PlanBSceneImage.jpg")));
    }

    [Theory]
    [InlineData("12.5", "2", "3", "28.00")]
    [InlineData("", "0", "", "0.00")]
    [InlineData("0.75", "", "1.5", "2.25")]
    public void CalculateTotal_PriceTimesQuantityPlusOther(string price, string quantity, string other, string total)
    {
        OpenItemOrder();
        Set(Item + List + "101/PriceInputField", price);
        Set(Item + List + "101/SumInputField", quantity);
        Set(Item + "Other/Expenses/ExpensesInputField", other);
        Assert.Equal(total, Text(Item + "Other/Total/TotalText"));
        // An empty or zero quantity is shown back as 1.
        Assert.Equal(quantity == "" || quantity == "0" ? "1" : quantity, Find<InputField>(Item + List + "101/SumInputField").text);
    }

    [Theory]
    [InlineData("101/PriceInputField", "12.345", "12.34")]
    [InlineData("101/PriceInputField", "05", "5")]
    [InlineData("101/PriceInputField", "0.5", "0.5")]
    [InlineData("101/SumInputField", "07", "7")]
    [InlineData("Other/Expenses/ExpensesInputField", "3.999", "3.99")]
    public void TypedAmounts_KeepTwoDecimalsAndDropALeadingZero(string field, string typed, string kept)
    {
        OpenItemOrder();
        var input = Find<InputField>(Item + (field.StartsWith("Other/") ? "" : List) + field);
        input.text = typed;
        Assert.Equal(kept, input.text);
    }

    [Fact]
    public void Submit_ChecksRecipientThenProductsThenZeroTotal()
    {
        OpenItemOrder();
        Call("ItemOrderCanvas", "ItemOrderController.Sumbit");
        Assert.Contains("Please confirm receipt information", Boxes);
        AnswerBox("OK");
        Call("ItemOrderCanvas", "ItemOrderController.SetAddress", "Ann", "137", "1 Bay Road");
        Call("ItemOrderCanvas", "ItemOrderController.Sumbit");
        // With a recipient set, the zero total asks for confirmation; Cancel leaves the order
        // unsent.
        Assert.Contains("The total is 0. Are you sure you want to submit it?", Boxes);
        AnswerBox("Cancel");
        Call("ItemOrderCanvas", "ItemOrderController.EditAddress");
        Assert.True(Find(Item + "Other/Address/AddressEditor").activeSelf);
        Call("ItemOrderCanvas", "ItemOrderController.SetAddress", "Ann", "137", "1 Bay Road");
        Set(Item + "Product/ProductEditor/DeleteProductBtn", "on");
        Click(Item + List + "101/DeletePanel/DeleteBtn", 0);
        AnswerBox("OK");
        Call("ItemOrderCanvas", "ItemOrderController.Sumbit");
        // With the only product deleted, the submit is refused for having no products.
        Assert.Contains("Please select at least one product", Boxes);
        // The server still has only the three orders it started with.
        Assert.Equal(3, BackEnd.Orders.Count);
    }

    [Theory]
    [InlineData("", "137", "1 Bay Road", "Please enter name.")]
    [InlineData("Ann", "", "1 Bay Road", "Please enter the telephone number.")]
    [InlineData("Ann", "137", "", "Please enter your address.")]
    public void AddCustomer_AsksForEachMissingField(string name, string phone, string address, string message)
    {
        OpenItemOrder();
        Set(Item + Editor + "NameInputField", name);
        Set(Item + Editor + "PhoneInputField", phone);
        Set(Item + Editor + "AddressInputField", address);
        Call("ItemOrderCanvas", "ItemOrderController.AddCustomer");
        // Exactly one box is open, holding that field's message.
        Assert.Equal("[UguiMessageBox] \"Message\" \"" + message + "\" <OkButton \"OK\">", Boxes);
    }

    [Fact]
    public void ScannedProduct_AddedOnce_OtherSitesIgnored()
    {
        OpenPlanOrder();
        foreach (var code in new[] { "https://other.example/?id=105", GlobalClass.NetworkUrl + "/front/?a=product&id=104&brandid=brand01", GlobalClass.NetworkUrl + "/front/?a=product&id=104" })
        {
            // Each code is shown to the camera as a QR picture before one scan.
            StandIn.WebCamFrame = QRTool.CreatQRTextureForString(code, true);
            Call("OrderController", "OrderController.QRAddProduct");
            Run(1);
        }
        Assert.Contains("The product is already on the list.", Boxes);
        // The other site's code is ignored; 104 is added once, and its second scan is refused as
        // already listed.
        Assert.Equal(new[] { "101", "102", "104" }, Children(Order + "Product/ProductPanel/Viewport/List"));
    }
}
