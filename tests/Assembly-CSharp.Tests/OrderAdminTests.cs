/*
 * Checks the order administration screen against BackEnd: the list filtered by state, search by
 * typed or spoken text, the order detail with products, picture and pavings, and how the screen
 * reacts to failed requests. EnterWithOrder posts a fourth order straight to the server after
 * login, so the list holds ids 4 down to 1. OrderLists counts orderlist requests, which lets the
 * search test tell a new fetch from a skipped one.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Administering orders (ManageOrderAdmin): the list by state, search, the detail with its pavings.</summary>
public class OrderAdminTests : AppTest
{
    const string Page = "ManageOrderAdmin/OPage/List/", Detail = "ManageOrderAdmin/OrderInformation/OrderPanel/";
    /// <summary>
    /// One floor paving that uses products 101 and 102.
    /// </summary>
    const string Paving = "<note><xml objectname=\"Floor_01\" pavingname=\"常规铺贴\" pavingnum=\"cg001\" productnames=\"101$102\"/></note>";

    int OrderLists => BackEnd.Requests.Count(r => r.EndsWith("a=orderlist"));

    /// <summary>The business user in the app, with a fourth order (picture, paving file, an unknown product 999) placed as the order jobs do.</summary>
    void EnterWithOrder()
    {
        EnterAppAs("bizuser", "biz123456");
        var form = new MultipartFormDataContent();
        // Items in pro are separated by "$" and their fields by "*", as id, price, quantity and
        // note. Product 999 is not in the catalogue.
        foreach (var (k, v) in new[] { ("a", "orderadd"), ("pro", "105*200*3*corner$999*1*1*"), ("shipping", "1"), ("other", "15"),
            ("remaks", "Call first"), ("sname", "Gina"), ("saddress", "9 Bay Street"), ("stel", "137"), ("total", "615.00"), ("username", "bizuser") })
            form.Add(new StringContent(v), k);
        // A 64 by 48 picture, whose width the detail test checks later.
        form.Add(new ByteArrayContent(new Texture2D(64, 48).EncodeToJPG()), "post", "post.dat");
        form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(Paving)), "paving", "paving.xml");
        new HttpClient().PostAsync(BackEnd.Origin + "/front/?m=interface", form).Wait();
    }

    void GetOrder(string state)
    {
        Call("ManageOrderAdmin", "ManageOrderAdmin.GetOrder", state);
        Frames(3);
    }

    string[] Rows() => Children("ManageOrderAdmin/OPage/List");

    [Fact]
    public void ListByState_RowsInPages_EmptyText()
    {
        EnterWithOrder();
        GetOrder("all");
        Assert.Equal("State：All", Text("ManageOrderAdmin/TypeText"));
        // Rows come newest first and are cut to the page's item count.
        Assert.Equal(new[] { "4", "3", "2", "1" }.Take(Find<OrderPage>("ManageOrderAdmin/OPage").pageItems), Rows());
        // Shipping "1" shows as picked up, while order 2 shows logistics.
        Assert.Equal((BackEnd.Orders.Last().OrderId, "Time：" + BackEnd.Orders.Last().Time, "Delivery method：picked up", "Total：615.00", "Actual payment：0"),
            (Text(Page + "4/OrderNumber"), Text(Page + "4/Information/TimeText"), Text(Page + "4/Information/WayText"), Text(Page + "4/Information/TotalText"), Text(Page + "4/Information/PayText")));
        Assert.Equal(("State：In confirmation", "Name：Gina", "Tel：137", "Address：9 Bay Street"), (Text(Page + "4/Information/StateText"),
            Text(Page + "4/Information/CustomerNameText"), Text(Page + "4/Information/CustomerPhoneText"), Text(Page + "4/Information/CustomerAddressText")));
        Assert.NotNull(Find<Image>(Page + "4/OrderImage").sprite);
        Assert.Equal("Delivery method：logistics", Text(Page + "2/Information/WayText"));
        GetOrder("2");
        Assert.Equal("State：Paid", Text("ManageOrderAdmin/TypeText"));
        Assert.Equal(new[] { "2" }, Rows());
        Assert.False(Find("ManageOrderAdmin/NullText").activeSelf);
        // No order has state 5, so the list is empty and NullText says so.
        GetOrder("5");
        Assert.Empty(Rows());
        Assert.Equal("There is no order", Text("ManageOrderAdmin/NullText"));
        Assert.True(Find("ManageOrderAdmin/NullText").activeSelf);
    }

    [Fact]
    public void Search_RefetchesForNewText_AndByVoice()
    {
        EnterWithOrder();
        GetOrder("all");
        // Typing a new search text fetches the list again and leaves only order 2.
        Set("ManageOrderAdmin/SelectInput", "dora");
        Frames(2);
        Assert.Equal(new[] { "2" }, Rows());
        int fetched = OrderLists;
        Call("ManageOrderAdmin", "ManageOrderAdmin.Select", "@ManageOrderAdmin/SelectInput");
        // Calling Select again with the same text sends no new request.
        Assert.Equal(fetched, OrderLists);
        Plugins.Devices.DeviceStandIns.NextSentence = "Evan";
        // The spoken sentence is written into the search field.
        Call("ManageOrderAdmin", "ManageOrderAdmin.ASR", "@ManageOrderAdmin/SelectInput");
        Frames(3);
        Assert.Equal("Evan", Find<InputField>("ManageOrderAdmin/SelectInput").text);
        Call("ManageOrderAdmin", "ManageOrderAdmin.Select", "@ManageOrderAdmin/SelectInput");
        Frames(2);
        // The new text leads to exactly one more fetch, which leaves order 3.
        Assert.Equal(fetched + 1, OrderLists);
        Assert.Equal(new[] { "3" }, Rows());
    }

    [Fact]
    public void Detail_HeaderProductsPictureAndPaving()
    {
        EnterWithOrder();
        GetOrder("all");
        Click(Page + "4");
        // Clicking a row swaps the list window for the detail.
        Assert.Equal((false, true), (Find("ManageOrderAdmin/OrderWindows").activeSelf, Find("ManageOrderAdmin/OrderInformation").activeSelf));
        Assert.Equal(("No.：" + BackEnd.Orders.Last().OrderId, "Name：Gina       Tel：137", "Other：15", "Remarks：Call first"),
            (Text(Detail + "Other/NumberText"), Text(Detail + "Other/NameAndPhoneText"), Text(Detail + "Other/OtherExpensesText"), Text(Detail + "Other/NoteText")));
        string products = Detail + "Product/ProductList/";
        // Only 105 is listed; the unknown product 999 gets no row.
        Assert.Equal(1, Find(products).transform.childCount);
        Assert.Equal(("200", "3", "corner"), (Text(products + "105/PeiceText"), Text(products + "105/SumText"), Text(products + "105/NoteText")));
        // The paving button shows because this order carries a paving file.
        Assert.True(Find(Detail + "Product/PavingBtn").activeSelf);
        Click(products + "105/ProductImage", 2);
        Assert.Equal("No.：WT-3002        Size：300X600mm", Text("uguiShowProduct/CaptionText"));
        Call("uguiShowProduct", "uguiShowProduct.Close_Click");
        Call("ManageOrderAdmin", "ManageOrderAdmin.ShowBigImage");
        Frames(2);
        // The order's own picture is shown at its posted width of 64.
        Assert.Equal(64, Find<Image>("uguiShowProduct/ShowImage").sprite.texture.width);
        Call("uguiShowProduct", "uguiShowProduct.Close_Click");
        Call("ManageOrderAdmin", "ManageOrderAdmin.ShowPaving");
        Run(1);
        string pavings = "ManageOrderAdmin/PavingInit/PackageWindows/PavingList/cg001/";
        // The paving caption shows its number in upper case, and product 102 is shown by its No.
        Assert.Equal(("Regular\nCG001", "FT-6002"), (Text(pavings + "PavingText"), Text(pavings + "ProductList/102/ProductName")));
        Assert.False(Find("ManageOrderAdmin/OrderInformation").activeSelf);
        Call("ManageOrderAdmin/PavingInit", "ManageOrderPaving.BackOrderWindows");
        Call("ManageOrderAdmin", "ManageOrderAdmin.CloseInformation");
        // Closing the detail clears the header and removes the product rows.
        Assert.Equal(("", 0), (Text(Detail + "Other/NumberText"), Find(products).transform.childCount));
        Click(Page + "2");
        Assert.Equal("98", Text(products + "102/PeiceText"));
        // Order 2 has no paving file, so its paving button is hidden.
        Assert.False(Find(Detail + "Product/PavingBtn").activeSelf);
    }

    [Theory]
    [InlineData("0", "In confirmation", true)]
    [InlineData("1", "Unpaid", true)]
    [InlineData("2", "Paid", false)]
    [InlineData("3", "In treatment", false)]
    [InlineData("4", "Delivered", false)]
    [InlineData("5", "Received", false)]
    [InlineData("6", "Refund", false)]
    [InlineData("7", "Completed", true)]
    [InlineData("8", "Abnormal order", false)]
    public void OrderState_LabelsAndDeleteButton(string state, string label, bool deletable)
    {
        EnterAppAs("bizuser", "biz123456");
        // Every order is set to the same state, so row 1 exists in the filtered list.
        BackEnd.Orders.ForEach(o => o.State = state);
        GetOrder(state);
        Assert.Equal(("State：" + label, "State：" + label), (Text("ManageOrderAdmin/TypeText"), Text(Page + "1/Information/StateText")));
        // Only states 0, 1 and 7 show the delete button.
        Assert.Equal(deletable, Find(Page + "1/Edit/DeleteBtn").activeSelf);
        Click(Page + "1");
        Assert.Equal("State：" + label, Text(Detail + "Other/StateText"));
    }

    [Theory]
    [InlineData(false, "Server failure")]
    [InlineData(true, "Network connection failure")]
    public void FailedList_KeepsTheRowsAndSaysWhy(bool unreachable, string message)
    {
        EnterAppAs("bizuser", "biz123456");
        GetOrder("all");
        // Port 9 on the local machine gives a connection failure; removing the user makes the
        // server's reply a failure instead.
        if (unreachable) StandIn.ServerOverride = "http://127.0.0.1:9";
        else BackEnd.Users.Remove("bizuser");
        GetOrder("2");
        Assert.Contains(message, Boxes);
        // The rows from the earlier fetch stay on screen.
        Assert.Equal(new[] { "3", "2", "1" }.Take(Find<OrderPage>("ManageOrderAdmin/OPage").pageItems), Rows());
    }

    /// <summary>A detail reply that is not a "note" document closes the waiting box and says so.</summary>
    [Fact]
    public void FailedDetail_ClosesTheWaitingBoxAndSaysWhy()
    {
        EnterAppAs("bizuser", "biz123456");
        GetOrder("all");
        // Binding to port 0 gets a free port from the system, which is freed again for the
        // HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string origin = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add(origin);
        server.Start();
        // The first request gets "-1*No such order", which is not a note document.
        server.GetContextAsync().ContinueWith(t => { t.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes("-1*No such order")); t.Result.Response.Close(); });
        StandIn.ServerOverride = origin;
        Click(Page + "2");
        // Boxes holds only the failure message, showing that the waiting box was closed.
        Assert.Equal("[UguiMessageBox] \"Message\" \"Server failure\" <OkButton \"OK\">", Boxes);
    }
}
