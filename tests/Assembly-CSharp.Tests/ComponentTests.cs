using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JPush;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The small components where the scripts use them, with the engine stand-in's UI state and layout pass.</summary>
public class ComponentTests : AppTest
{
    /// <summary>A plan's paving list (ManagePaving.LoadPaving) with products 101, 102, 103: its paving item.</summary>
    Transform LoadPaving()
    {
        EnterAppAs("bizuser", "biz123456");
        string plan = Path.Combine(Temp, "plan");
        Directory.CreateDirectory(plan);
        // productnames is separated by "$", so this plan yields three product rows named 101, 102
        // and 103 under the cg001 paving item.
        File.WriteAllText(plan + "/paving.xml", "<note><xml objectname=\"Floor_01\" pavingname=\"常规铺贴\" pavingnum=\"cg001\" productnames=\"101$102$103\"/></note>");
        // Fifteen frames let the list build its rows and finish layout before the item is looked
        // up.
        Call("ManagePaving", "ManagePaving.LoadPaving", plan); Frames(15);
        return Find<ManagePaving>("ManagePaving").PavingList.Find("cg001");
    }

    /// <summary>
    /// Renders each row as its number, followed by "-" when its Line object is active. For example,
    /// "1- 2- 3" means every row but the last shows a line.
    /// </summary>
    static string Rows(Transform paving) => string.Join(" ", paving.Find("ProductList").Cast<Transform>()
        .Select(row => row.Find("Num/Text").GetComponent<Text>().text + (row.Find("Line").gameObject.activeSelf ? "-" : "")));

    static RectTransform UI(string name, Transform parent, float width = 100)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, 77);
        return rt;
    }

    /// <summary>A MyGridLayoutGroup list in a panel of the given width (padding 10/5, spacing 10/4, rows 40 high) after the layout pass.</summary>
    static RectTransform Grid(float width, params float[] childWidths)
    {
        // The panel has no parent and the list takes the panel's width, so the grid wraps against
        // that width.
        var list = UI("List", UI("Panel", null, width), width);
        var grid = list.gameObject.AddComponent<MyGridLayoutGroup>();
        (grid.padding, grid.spacing, grid.cellHeight) = (new RectOffset(10, 10, 5, 5), new Vector2(10, 4), 40);
        foreach (var w in childWidths) UI("Item", list).gameObject.AddComponent<LayoutElement>().preferredWidth = w;
        StandIn.Frame(); StandIn.Frame();
        return list;
    }

    [Fact]
    public void PavingItemNumbersItsRowsAndTakesTheListHeight()
    {
        var paving = LoadPaving();
        Assert.Equal("1- 2- 3", Rows(paving));   // the last row's line hidden
        var list = (RectTransform)paving.Find("ProductList");
        Assert.Equal((300f, 300f), (list.rect.height, paving.GetComponent<LayoutElement>().minHeight));   // one row each (MyGridLayoutGroup)
    }

    [Fact]
    public void PavingItemRenumbersOnlyWhenTheHeightChanges()
    {
        var paving = LoadPaving();
        // Changing a number without changing the height must survive three frames; renumbering
        // happens only after the added row raises the height from 300 to 400.
        paving.Find("ProductList/101/Num/Text").GetComponent<Text>().text = "x";
        Frames(3);
        Assert.Equal("x- 2- 3", Rows(paving));
        var row = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Manage/PackageBase"));
        row.transform.SetParent(paving.Find("ProductList"), false);
        Frames(3);
        Assert.Equal(("1- 2- 3- 4", 400f), (Rows(paving), paving.GetComponent<LayoutElement>().minHeight));
    }

    [Fact]
    public void ButtonClickRelaysTheRowsPictureClick()
    {
        var paving = LoadPaving();
        // A click on the picture of row 102 must end in the product caption being shown.
        StandIn.Pointer(paving.Find("ProductList/102/ProductImage").gameObject, "click"); Frames(2);
        Assert.Equal("No.：FT-6002        Size：600X600mm", Text("uguiShowProduct/CaptionText"));   // ManagePaving.ShowProduct
    }

    [Theory]
    [InlineData(320, new float[] { 100, 100, 100 }, "0 0 1", 94)]          // 10+100+10+100+10+100+10 > 320: wraps
    [InlineData(170, new float[] { 150, 10, 10 }, "0 1 1", 94)]            // spacing alone filling the row wraps
    [InlineData(330, new float[] { 150, 150, 50 }, "0 0 1", 94)]           // an exact fit up to the right padding stays on its row
    [InlineData(320, new float[0], "", 50)]                                // no child: one row of height
    public void MyGridLayoutGroupWrapsRows(float width, float[] childWidths, string rows, float height)
    {
        var list = Grid(width, childWidths);
        // Each row index is recovered from the child's y position. The top padding of 5 plus half
        // a 40-high cell gives 25, and a row pitch of 40+4 gives 44. A second-row child at y = -69
        // gives (69-25)/44 = 1. Heights follow the same steps: one row is 5+40+5 = 50, two rows
        // are 5+40+4+40+5 = 94.
        Assert.Equal(rows, string.Join(" ", list.Cast<RectTransform>().Select(c => Mathf.RoundToInt((-c.anchoredPosition.y - 25) / 44))));
        Assert.Equal(height, list.rect.height);
        Assert.All(list.Cast<RectTransform>(), c => Assert.Equal(40, c.rect.height));
    }

    [Fact]
    public void MyGridLayoutGroupPlacesChildrenAtTheirWidthsAndWarnsOnAChildWiderThanTheRow()
    {
        var list = Grid(320, 100, 50);
        // The x values are the child centres: 10+100/2 = 60 for the first child, and
        // 10+100+10+50/2 = 145 for the second.
        Assert.Equal(new[] { (60f, 100f), (145f, 50f) }, list.Cast<RectTransform>().Select(c => (c.anchoredPosition.x, c.rect.width)));
        var warnings = new List<string>();
        // Log messages are captured so the layout warning can be found.
        StandIn.Log = warnings.Add;
        UI("Wide", list).gameObject.AddComponent<LayoutElement>().preferredWidth = 400;
        // The oversized child is moved to the front so the pass meets it first.
        list.GetChild(2).SetAsFirstSibling();
        Frames(2);
        Assert.Contains(warnings, w => w.Contains("单个子物体宽度大于容器宽度"));
        Assert.Equal(50, list.rect.height);   // the pass stopped: the height of the one row is left as it was
    }

    [Fact]
    public void MyGridLayoutGroupLeavesOutAnInactiveChild()
    {
        var list = Grid(320, 150, 100, 50);
        list.GetChild(0).gameObject.SetActive(false);
        Frames(2);
        // The inactive first child is skipped, so the next two children are placed at 60 and 145
        // as if it were absent.
        Assert.Equal(new[] { 60f, 145f }, list.Cast<RectTransform>().Skip(1).Select(c => c.anchoredPosition.x));
        Assert.Equal(50, list.rect.height);   // 10+100+10+50: one row
    }

    [Fact]
    public void ColorAnimFollowsThePointerAndTheSelectable()
    {
        // Hovering tints the target graphic and every graphic in the list with the highlighted
        // colour, and leaving restores the normal colour. Once the button is not interactable,
        // even hovering shows the disabled colour.
        var button = new GameObject("Button").AddComponent<Button>();
        var anim = button.gameObject.AddComponent<ColorAnim>();
        var label = new GameObject("Label").AddComponent<Text>();
        (anim.TargetGraphic, anim.TargetGraphicList) = (button.gameObject.AddComponent<Image>(), new Graphic[] { label });
        (anim.NormalColor, anim.HighlightedColor, anim.DisabledColor) = (Color.white, Color.yellow, Color.gray);
        // One frame lets the component start before pointer events arrive.
        Frames(1);
        StandIn.Pointer(button.gameObject, "enter");
        Assert.Equal((Color.yellow, Color.yellow), (anim.TargetGraphic.color, label.color));
        StandIn.Pointer(button.gameObject, "exit");
        Assert.Equal((Color.white, Color.white), (anim.TargetGraphic.color, label.color));
        button.interactable = false;
        Frames(1);
        StandIn.Pointer(button.gameObject, "enter");
        Assert.Equal((Color.gray, Color.gray), (anim.TargetGraphic.color, label.color));
    }

    [Theory]
    [InlineData("瓷砖AB", "瓷\n砖\nA\nB")]
    [InlineData("", "")]
    public void TextVerticalStacksOneCharacterALine(string text, string shown)
    {
        var label = new GameObject("Title").AddComponent<Text>();
        label.text = text;
        label.gameObject.AddComponent<TextVertical>();
        // The stacking happens on a frame; SetVerticalText below applies at once without one.
        Frames(1);
        Assert.Equal(shown, label.text);
        label.GetComponent<TextVertical>().SetVerticalText("12");
        Assert.Equal("1\n2", label.text);
    }

    [Fact]
    public void DownLoadStateSpinsWhileAScenesDownloads()
    {
        EnterAppAs("bizuser", "biz123456");
        var spinner = Find("DownSceneController/DownLoadState");
        Assert.False(spinner.GetComponent<Image>().enabled);
        DownSceneController.Init.IsStartDown = true;
        Frames(3);
        Assert.True(spinner.GetComponent<Image>().enabled);
        // The angle is normalised into 0–360, so -18 reads as 342. At 180 degrees a second that is
        // 0.1 s of spinning.
        Assert.Equal(342f, (spinner.transform.localEulerAngles.z + 360) % 360, 2);   // 180 degrees a second, clockwise
        DownSceneController.Init.IsStartDown = false;
        Frames(1);
        Assert.False(spinner.GetComponent<Image>().enabled);
    }

    /// <summary>
    /// A serializable element type for the JsonHelper round trip.
    /// </summary>
    [Serializable] public class Item { public string Name; public int Count; }

    [Fact]
    public void JsonHelperWrapsArraysInItems()
    {
        var items = new[] { new Item { Name = "FT-6001", Count = 2 }, new Item { Name = "WT-3001", Count = 5 } };
        // Arrays and lists serialize to the same text wrapped in an Items field. Pretty-printed
        // output of an int array reads back unchanged.
        string json = JsonHelper.ToJson(items);
        Assert.StartsWith("{\"Items\":[", json);
        Assert.Equal(new[] { "FT-6001:2", "WT-3001:5" }, JsonHelper.FromJson<Item>(json).Select(i => i.Name + ":" + i.Count));
        Assert.Equal(json, JsonHelper.ToJson(items.ToList()));
        Assert.Equal(new[] { 1, 2 }, JsonHelper.FromJson<int>(JsonHelper.ToJson(new[] { 1, 2 }, true)));
    }

    [Fact]
    public void HeartBeatReturnsToLoginWhenAnotherDeviceLogsIn()
    {
        EnterAppAs("freeuser", "free123456");
        BackEnd.Users["freeuser"].LoginDevice = "another-phone";   // the same user logs in on a second device
        // Sixty-one seconds are run so that at least one heartbeat check happens after the device
        // change.
        Run(61);
        Assert.Contains("Your account has logged in on another device", OpenBoxes.Last());
        AnswerBox("OK"); Frames(2);
        Assert.Equal((true, false), (SceneLoaded("LoginController"), SceneLoaded("MenuController")));
    }

    [Fact]
    public void XmlLoadersReadTheSyncedFilesAndClearMemoryDropsThem()
    {
        EnterAppAs("bizuser", "biz123456");
        // Each loader fills a static table from the synced files. ClearMemory then empties them
        // and clears the open scene name, and DownSceneController.Init is null after a frame.
        GlobalClass.GetHXLayout(); GlobalClass.GetLayoutMove(); GlobalClass.GetSceneType();
        Assert.Equal(("HX01", 3), (GlobalClass.HXLayout.Keys.Cast<string>().Single(), GlobalClass.SceneTypeNodes.Count));
        Assert.Equal(new[] { ("SCN01", Vector3.zero), ("SCN02", new Vector3(3.5f, 0, -2)) }, GlobalClass.LayoutMoves.Single().Datas.Select(d => (d.MoveScene, d.Position)));
        Assert.Equal((14, "public", GlobalClass.GetUserProduct_Path() + "/201p.jpg"), (GlobalClass.Products.Count, GlobalClass.Products["201"].Type, GlobalClass.Products["201"].PavPath));
        GlobalClass.ClearMemory(); Frames(1);
        Assert.True(DownSceneController.Init == null && GlobalClass.Products == null && GlobalClass.HXLayout == null && GlobalClass.OpenSceneName == "");
    }

    [Fact]
    public void PhpDesPairUsesTheKeyAsIvInUpperCaseHex()
    {
        Assert.Equal("33F90DCB75717825", GlobalClass.DESEnCodePHP("brand01", "abcdefgh"));
        // Encoding and decoding with the same key is a round trip, and text that cannot be
        // decrypted is returned unchanged.
        Assert.Equal("brand01", GlobalClass.DESCodePHP("33F90DCB75717825", "abcdefgh"));
        Assert.Equal("not base64!", GlobalClass.DecryptDES("not base64!"));   // unreadable: given back as it is
    }

    [Theory]
    [InlineData("https://app.vendor.example/front/?a=product&id=105&brandid=brand01", "105")]
    [InlineData("https://app.vendor.example/front/?a=product", "")]
    [InlineData("https://app.vendor.example/front/?a=product&brandid=brand01&id=105", "105")]   // not the tail of brandid
    public void GetUrlParameterReadsTheIdOfAQrLink(string url, string id) => Assert.Equal(id, GlobalClass.GetUrlParameter(url, "id"));

    [Fact]
    public void ParsersReadUnityStyleTextsAndUnixTimes()
    {
        // The vector and colour parsers accept the bracketed text form, with or without spaces.
        // Unix time round-trips through DateTime, and unparsable text yields DateTime.MinValue.
        Assert.Equal(new Vector3(3.5f, 0, -2), GlobalClass.StringToVector3("(3.5,0,-2)"));
        Assert.Equal(new Vector2(1, 2), GlobalClass.StringToVector2("(1, 2)"));
        Assert.Equal(new Vector4(1, 2, 0, 0), GlobalClass.StringToVector4("(1,2)"));   // missing parts are 0
        Assert.Equal(new Color(1, 0.5f, 0, 1), GlobalClass.StringToColor("RGBA(1, 0.5, 0, 1)"));
        Assert.Equal("1700000000", GlobalClass.DateTimeToUnix(GlobalClass.UnixToDateTime("1700000000")));
        Assert.Equal(DateTime.MinValue, GlobalClass.UnixToDateTime("soon"));
    }
}
