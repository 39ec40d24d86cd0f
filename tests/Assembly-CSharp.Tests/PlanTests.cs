/*
 * Covers the saved-plan screen from end to end. Each test logs in through AppTest helpers and
 * seeds plans that share one paving XML. It then drives ManagePaving and PlanPage through Call,
 * Click and frame pumping, and asserts on named UI objects, plan folders, scene files and database
 * rows. OpenPlans does the shared setup and Slots reads back the visible list. Order matters:
 * GetLocalPlan has to run after AddPlan, and frames must pass before asserting on anything that
 * loads over several frames.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Plugins.Devices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The user's saved plans (ManagePaving, PlanPage): list, pavings, delete, restore, share.</summary>
public class PlanTests : AppTest
{
    /// <summary>
    /// Slots are addressed as "#n", the n-th child under List. Their object names are
    /// "index*planname", such as "1*Plan1", so they can't be found by plan name ahead of time.
    /// </summary>
    const string List = "ManagePaving/PlanPanel/Mask/List/";
    /// <summary>
    /// Two pavings. The floor paving lists products 101 and 102, joined by '$'. The wall paving
    /// lists only 999, which the pavings test expects to show as off the shelf.
    /// </summary>
    const string Paving = "<note><xml objectname='floor' pavingname='常规铺贴' pavingnum='cg001' productnames='101$102'/>"
        + "<xml objectname='wall' pavingname='背景墙' pavingnum='bg9' productnames='999'/></note>";

    /// <summary>Logs in, makes the plans (name = "Plan" + n) and opens the plan list (3 per page on this screen).</summary>
    void OpenPlans(string user, string password, params string[] scenes)
    {
        EnterAppAs(user, password);
        // Each plan's time string is "0" plus its index on the day, so Plan2 gets day 02, which
        // ListsPlansInPages reads back from slot #1.
        for (int i = 0; i < scenes.Length; i++) AddPlan("Plan" + (i + 1), scenes[i], Paving, "2026-12-0" + (i + 1) + " 10:00");
        // The list is loaded only after every plan exists. The five frames let the slots fill
        // before the caller reads them.
        Call("ManagePaving", "ManagePaving.GetLocalPlan");
        Frames(5);
    }

    /// <summary>
    /// Renders each active slot of the three as "name PlanNumber SceneNumber", for example "1*Plan1
    /// 1 DH01". PlanNumber is the position within the current page, so Plan4 on page two reads 1.
    /// </summary>
    string[] Slots() => Enumerable.Range(0, 3).Select(i => Find(List + "#" + i)).Where(s => s.activeSelf)
        .Select(s => s.name + " " + s.transform.Find("PlanNumber").GetComponent<Text>().text + " " + s.transform.Find("SceneNumber").GetComponent<Text>().text).ToArray();

    [Fact]
    public void ListsPlansInPages()
    {
        // Four plans at three per page give two pages, so the page text is "1/2".
        OpenPlans("bizuser", "biz123456", "DH01", "SCN01", "DH02", "SCN02");
        Assert.Equal(new[] { "1*Plan1 1 DH01", "2*Plan2 2 SCN01", "3*Plan3 3 DH02" }, Slots());
        Assert.Equal("2026-12-02 10:00", Text(List + "#1/PlanTime"));
        Assert.NotNull(Find<Image>(List + "#0/PlanImage").sprite);
        // A business user gets both Share and Submit enabled; the free user test checks the
        // opposite.
        Assert.True(Find<Button>(List + "#0/ProductShare").interactable && Find<Button>(List + "#0/Sumbit").interactable);
        Assert.Equal("1/2", Text("ManagePaving/PlanPanel/Mask/PageText"));
        Assert.False(Find("ManagePaving/PlanPanel/NullText").activeSelf);
        // Page two holds only Plan4, so two slots go inactive and Slots returns one entry.
        Call("ManagePaving/PlanPanel/Mask", "PlanPage.NextPage");
        Run(1);
        Assert.Equal(new[] { "4*Plan4 1 SCN02" }, Slots());
    }

    [Fact]
    public void ShowsEmptyTextWithoutPlans()
    {
        // With no scenes no plan is made, so the empty text must be visible.
        OpenPlans("bizuser", "biz123456");
        Assert.Equal("There is no plan", Text("ManagePaving/PlanPanel/NullText"));
        Assert.True(Find("ManagePaving/PlanPanel/NullText").activeSelf);
    }

    [Fact]
    public void ListsPavingsOfPlanAndGoesBack()
    {
        OpenPlans("bizuser", "biz123456", "DH01");
        // Opening a plan's products hides the plan panel and builds one PavingList child per
        // paving, named by its pavingnum.
        Click(List + "#0/ProductList", 5);
        Assert.False(Find("ManagePaving/PlanPanel").activeSelf);
        const string Pavings = "ManagePaving/PackageWindows/PavingList/";
        Assert.Equal("Regular\nCG001", Text(Pavings + "cg001/PavingText"));
        Assert.NotNull(Find<RawImage>(Pavings + "cg001/PavingImage").texture);
        // Collects every ProductName row under cg001 with its type and size. Products 101 and 102
        // give the two expected rows.
        Assert.Equal(new[] { "FT-6001 Floor tiles 600X600mm", "FT-6002 Floor tiles 600X600mm" }, Find(Pavings + "cg001/ProductList").GetComponentsInChildren<Transform>()
            .Where(t => t.name == "ProductName").Select(t => t.GetComponent<Text>().text + " " + t.parent.Find("ProductType").GetComponent<Text>().text + " " + t.parent.Find("ProductSize").GetComponent<Text>().text));
        Assert.NotNull(Find<Image>(Pavings + "cg001/ProductList/101/ProductImage").sprite);
        Assert.False(Find(Pavings + "cg001/Message").activeSelf);
        Assert.Equal("Background wall\nBG9", Text(Pavings + "bg9/PavingText"));
        // Product 999 exists only in bg9, and that row shows the off-shelf message instead of a
        // product.
        Assert.Equal("The product has been off the shelf", Text(Pavings + "bg9/Message"));
        // Clicking a product picture opens uguiShowProduct with the product number and size in the
        // caption.
        Click(Pavings + "cg001/ProductList/101/ProductImage", 5);
        Assert.Equal("No.：FT-6001        Size：600X600mm", Text("uguiShowProduct/CaptionText"));
        Assert.NotNull(Find<Image>("uguiShowProduct/ShowImage").sprite);
        // Going back shows the panel again and destroys every paving row.
        Call("ManagePaving", "ManagePaving.BackPlanList");
        Assert.True(Find("ManagePaving/PlanPanel").activeSelf && !Find("ManagePaving/PackageWindows").activeSelf);
        Assert.Equal(0, Find("ManagePaving/PackageWindows/PavingList").transform.childCount);
        Click(List + "#0/ProductList", 1);   // back while the pavings still load
        Call("ManagePaving", "ManagePaving.BackPlanList");
        // Lets any pending load continue, so the next asserts prove that leaving cancelled it
        // rather than racing it.
        Run(1);
        Assert.True(Find("ManagePaving/PlanPanel").activeSelf && !Find("ManagePaving/PackageWindows").activeSelf);
        Assert.Equal(0, Find("ManagePaving/PackageWindows/PavingList").transform.childCount);
        Assert.False(SceneLoaded("101") || SceneLoaded("102"));   // no product item left outside the list
    }

    [Fact]
    public void DeletesPlanWithItsFolderAndUnusedSceneFile()
    {
        // Plan2 and Plan3 share DH02, so deleting Plan2 has to keep DHPlan/DH02.xml while Plan3
        // still uses it.
        OpenPlans("bizuser", "biz123456", "DH01", "DH02", "DH02", "SCN01");
        string dhPlan = Path.Combine(GlobalClass.GetUser_FilePath(), "DHPlan");
        Directory.CreateDirectory(dhPlan);
        File.WriteAllText(Path.Combine(dhPlan, "DH02.xml"), "<note/>");
        Click(List + "#1/Delete", 5);
        AnswerBox("OK");
        Frames(5);
        // Plan3 and Plan4 move up and their PlanNumbers renumber to 2 and 3. Three plans fit one
        // page, giving "1/1".
        Assert.Equal(new[] { "1*Plan1 1 DH01", "3*Plan3 2 DH02", "4*Plan4 3 SCN01" }, Slots());
        Assert.Equal("1/1", Text("ManagePaving/PlanPanel/Mask/PageText"));
        Assert.False(Directory.Exists(Path.Combine(GlobalClass.GetUserPlan_Path(), "Plan2")));
        // The plan's database row goes along with its folder.
        Assert.Equal(new[] { "Plan1", "Plan3", "Plan4" }, UserDataHelper.GetPlan().Rows.Cast<System.Data.DataRow>().Select(r => r["plan_name"].ToString()));
        Assert.True(File.Exists(Path.Combine(dhPlan, "DH02.xml")));
        // Slot #1 now holds Plan3, the last user of DH02, so this delete removes the scene file.
        Click(List + "#1/Delete", 5);
        AnswerBox("OK");
        Assert.False(File.Exists(Path.Combine(dhPlan, "DH02.xml")));
    }

    /// <summary>DeleteItem and DeleteUpdateItems: the later plans move up, the last slot refills from the next page,
    /// the last plan of a page goes back a page, a short page just clears its end.</summary>
    [Theory]
    [InlineData(5, 0, 0, "2*Plan2 1,3*Plan3 2,4*Plan4 3", "1/2")]
    [InlineData(4, 1, 0, "1*Plan1 1,2*Plan2 2,3*Plan3 3", "1/1")]
    [InlineData(2, 0, 1, "1*Plan1 1", "1/1")]
    [InlineData(1, 0, 0, "", "1/1")]
    public void DeleteShiftsLaterPlansUp(int plans, int page, int slot, string expected, string pageText)
    {
        // Traced cases: with five plans, deleting Plan1 refills slot 3 with Plan4 and leaves Plan5
        // on page two. With four plans, deleting page two's only plan goes back to page one. With
        // two plans, deleting Plan2 just clears its slot. Deleting the only plan leaves nothing.
        OpenPlans("bizuser", "biz123456", Enumerable.Repeat("DH01", plans).ToArray());
        // The DHPlan folder is created up front, as the deletion test above also does before
        // deleting DH plans.
        Directory.CreateDirectory(Path.Combine(GlobalClass.GetUser_FilePath(), "DHPlan"));
        if (page == 1) { Call("ManagePaving/PlanPanel/Mask", "PlanPage.NextPage"); Run(1); }
        Click(List + "#" + slot + "/Delete", 5);
        AnswerBox("OK");
        Frames(10);
        // Drops the trailing scene number, keeping the slot name and its page position.
        Assert.Equal(expected, string.Join(",", Slots().Select(s => s.Substring(0, s.LastIndexOf(' ')))));
        Assert.Equal(pageText, Text("ManagePaving/PlanPanel/Mask/PageText"));
    }

    [Fact]
    public void RestoresDrawHomePlan()
    {
        OpenPlans("bizuser", "biz123456", "SCN01", "DH07");
        // Restoring the DH07 plan loads DrawHome and flags a plan load. The plan name, plan id and
        // open scene all come from Plan2, and the hidden scene is PeiZhuan.
        Click(List + "#1/Restore", 5);
        Assert.True(SceneManager.GetSceneByName("DrawHome").isLoaded);
        Assert.True(PlanController.IsLoadPlan);
        Assert.Equal(("Plan2", "DH07", "DH07", "PeiZhuan"), (PlanController.LoadPlanName, DrawHome.UIController.PlanId, GlobalClass.OpenSceneName, GlobalClass.HideSceneName));
    }

    /// <summary>A downloaded scene (PressData: length, version, bundle) loads additively when its version is the database's.</summary>
    [Theory]
    [InlineData(null, "You haven't downloaded the scenario required for this solution yet. Please download it.")]
    [InlineData("0ld", "The scenario file has been updated and cannot be restored")]
    [InlineData("", null)]
    public void RestoresSceneOnlyWhenDownloadedAndCurrent(string version, string message)
    {
        OpenPlans("bizuser", "biz123456", "SCN01");
        // A null version writes no file. "0ld" writes a version that differs from the database's.
        // An empty string writes the database's own version, which is the only case that loads.
        if (version != null)
            File.WriteAllBytes(GlobalClass.GetScene_Path() + "/SCN01.unity3d", PressData.StructToByte(new MySceneFile(new byte[] { 1, 2, 3 },
                version == "" ? SceneVersion("SCN01") : version)));
        Click(List + "#0/Restore", 5);
        // The scene loads and SceneTemp is set exactly when no message is expected.
        Assert.Equal(message == null, SceneManager.GetSceneByName("SCN01").isLoaded);
        Assert.Equal(message == null, PeiZhuanController.SceneTemp != null);
        // A refused restore leaves exactly one box, holding that message and an OK button.
        if (message != null) Assert.Equal(new[] { "[UguiMessageBox] \"Message\" \"" + message + "\" <OkButton \"OK\">" }, OpenBoxes);
    }

    [Fact]
    public void FreeUserCannotShareOrOrderNorRestoreVipScene()
    {
        // SCN02 restores for the business user elsewhere but counts as VIP for a free user, who
        // also gets Share and Submit disabled.
        OpenPlans("freeuser", "free123456", "SCN02");
        Assert.False(Find<Button>(List + "#0/ProductShare").interactable);
        Assert.False(Find<Button>(List + "#0/Sumbit").interactable);
        Click(List + "#0/Restore", 5);
        Assert.Contains("This scenario is a VIP scenario and is not yet open to free users.", Boxes);
    }

    [Fact]
    public void SharesPlanPicture()
    {
        OpenPlans("bizuser", "biz123456", "DH01", "SCN01");
        Click(List + "#1/ProductShare", 5);
        // Sharing slot #1 sends exactly one image, byte-identical to Plan2's SceneImage.jpg in its
        // plan folder.
        var shared = Assert.Single(DeviceStandIns.Shared);
        Assert.Equal("image", shared.Kind);
        Assert.Equal(File.ReadAllBytes(Path.Combine(GlobalClass.GetUserPlan_Path(), "Plan2", "SceneImage.jpg")), File.ReadAllBytes(shared.ImagePath));
    }

    /// <summary>AdaptiveScreen: (576 - |top| - |bottom| - 80 - padding) / item height items (at least one), the gap between them at most 20.</summary>
    [Theory]
    [InlineData(0, 0, 100, 4, 20f)]
    [InlineData(0, 0, 110, 4, 12f)]
    [InlineData(0, 0, 600, 1, 0f)]
    public void AdaptiveScreenFitsItemsAndSpacing(float top, float bottom, float itemHeight, int items, float spacing)
    {
        EnterAppAs("bizuser", "biz123456");
        var page = Find<PlanPage>("ManagePaving/PlanPanel/Mask");
        var rect = page.GetComponent<RectTransform>();
        // With top and bottom at 0 and list padding of 10 + 10, the room is 576 - 80 - 20 = 476.
        rect.offsetMax = new Vector2(0, top);
        rect.offsetMin = new Vector2(0, bottom);
        page.ItemHeight = itemHeight;
        Find<VerticalLayoutGroup>("ManagePaving/PlanPanel/Mask/List").padding = new RectOffset(0, 0, 10, 10);
        // 476 / 100 gives 4 items with 76 left over, and 76 / 3 is about 25.3, capped to 20. 476 /
        // 110 gives 4 items with 36 left over, so the gap is 36 / 3 = 12. 476 / 600 gives 0,
        // raised to one item with no gap.
        page.AdaptiveScreen();
        Assert.Equal(items, page.pageItems);
        Assert.Equal(spacing, Find<VerticalLayoutGroup>("ManagePaving/PlanPanel/Mask/List").spacing, 3);
    }

    /// <summary>GetTypeFromProduct climbs the menu from a product's parent to the type right under the root "6".</summary>
    [Theory]
    [InlineData("12", "Floor tiles")]
    [InlineData("31", "Floor tiles")]
    [InlineData("99", "")]
    public void GetTypeFromProductFindsTopType(string parentId, string title)
    {
        var menu = new XmlDocument();
        // Menu chain: 32 sits under 31, 31 under 12, and 12 under the root "6".
        menu.LoadXml("<note><xml tid='12' parentid='6' title='Floor tiles'/><xml tid='31' parentid='12' title='Matt'/><xml tid='32' parentid='31' title='Grey'/></note>");
        // The lookup reads the static GlobalClass.ProductMenuNodes, so the menu must be set before
        // the call.
        GlobalClass.ProductMenuNodes = menu.DocumentElement.ChildNodes;
        var paving = new GameObject("ManagePaving").AddComponent<ManagePaving>();
        // GetTypeFromProduct is a private instance method, so it is reached through reflection.
        // Starting at 12 stops at once because its parent is 6, while 31 climbs one step to 12. 99
        // matches no node and returns the empty string.
        Assert.Equal(title, typeof(ManagePaving).GetMethod("GetTypeFromProduct", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(paving, new object[] { parentId }));
    }
}
