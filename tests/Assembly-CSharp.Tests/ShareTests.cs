/*
 * Builds a saved-VR history in the user's VR folder, sets up the HXShare panel for floor plan
 * HX01, and checks which views it offers, what it posts and shares, and how it records the share.
 * OpenShare writes VRList.xml with a stored index and one VR entry per scene name, writes seven
 * pictures per view, loads the layout, fills the share's fields and opens the panel. Tests then
 * submit, read the back end's posted share and the device's shared link, and reload VRList.xml to
 * see the new entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugins.Devices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Sharing a floor plan with its saved VR views (HXShare) and viewing a saved VR.</summary>
public class ShareTests : AppTest
{
    /// <summary>
    /// "Image" is the view's preview, and the other six are the sky box faces.
    /// </summary>
    static readonly string[] Faces = { "Image", "Front", "Back", "Up", "Down", "Left", "Right" };

    static void Jpg(string path, int width = 64)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Plain JPEGs whose width tells which view they belong to.
        File.WriteAllBytes(path, new Texture2D(width, 32).EncodeToJPG());
    }

    string VR => GlobalClass.GetUser_VRPath();

    /// <summary>Logs in; the saved views (scene numbers, oldest first) as the designer keeps them in VRList.xml with their
    /// pictures; the share panel set up for floor plan HX01 (scenes SCN01 and SCN02) and opened.</summary>
    HXShare OpenShare(string index, params string[] scenes)
    {
        EnterAppAs("bizuser", "biz123456");
        // A null index writes no VRList.xml, so no views are saved.
        if (index != null)
            new XElement("note", new XElement("index", new XAttribute("vrindex", index)), scenes.Select((s, i) => new XElement("VR", new XAttribute("id", i),
                new XAttribute("title", s), new XAttribute("url", "https://vr.example/view/v" + i), new XAttribute("time", "2026-12-0" + (i + 1) + " 10:00"),
                new XAttribute("type", "0")))).Save(VR + "/VRList.xml");
        for (int i = 0; i < scenes.Length; i++)
            foreach (var face in Faces) Jpg($"{VR}/{i}/{face}.jpg", 64 + i);
        // The layout supplies the floor plan's scenes and their space names.
        GlobalClass.GetHXLayout();
        var share = Find<HXShare>("HXShare");
        share.HXId = "HX01";
        share.HXNumber = "HX01";
        share.HXImagePath = Path.Combine(DataRoot, "HX01.jpg");
        Jpg(share.HXImagePath, 100);
        share.HXPoints = new List<HXFPointInformation> { new HXFPointInformation { Text = "Living room", Position = new Vector2(1, 2) } };
        share.ImageSize = "800*600";
        Call("HXShare", "HXShare.ShowPanel");
        Run(1);
        return share;
    }

    /// <summary>
    /// Each entry as its object name, which is the view id, and the first line of its title.
    /// </summary>
    string[] Listed() => Find("HXShare/Panel/List").GetComponentsInChildren<Text>().Select(t => t.transform.parent.name + " " + t.text.Split('\n')[0]).ToArray();

    [Fact]
    public void SharesFloorPlanWithNewestViewOfEachScene()
    {
        OpenShare("3", "SCN01", "SCN02", "SCN01");
        // SCN01 appears twice and only view 2, the newer, is offered; entries run newest first.
        Assert.Equal(new[] { "2 No.：SCN01", "1 No.：SCN02" }, Listed());
        Assert.Equal("No.：SCN01\nStyle：Modern\nSpace：Living room\nTime：2026-12-03 10:00", Text("HXShare/Panel/List/2/Title"));
        Assert.NotNull(Find<Image>("HXShare/Panel/List/2/VRImage").sprite);
        Call("HXShare", "HXShare.Submit");
        Assert.True(RunUntil(() => DeviceStandIns.Shared.Count > 0, 10));
        var posted = Assert.Single(BackEnd.Shares);
        // Content joins scene, space and the url's last segment with stars, one pair per scene,
        // separated by dollar signs; Address joins the point's text and position.
        Assert.Equal(("HX01", "SCN01*Living room*v2$SCN02*Kitchen*v1", "Living room*(1.0, 2.0)", "800*600"), (posted.SceneId, posted.Content, posted.Address, posted.Size));
        var shared = DeviceStandIns.Shared.Single();
        Assert.Equal(("hx", posted.Url, "HX01"), (shared.Kind, shared.Text, shared.Extra));
        var added = XElement.Load(VR + "/VRList.xml").Elements("VR").Last();
        // The share is added as entry 3, the stored index, with type 1 and the posted url.
        Assert.Equal(("3", "HX01", posted.Url, "1"), ((string)added.Attribute("id"), (string)added.Attribute("title"), (string)added.Attribute("url"), (string)added.Attribute("type")));
        Assert.Equal(File.ReadAllBytes(Find<HXShare>("HXShare").HXImagePath), File.ReadAllBytes(VR + "/3/Image.jpg"));
        Call("HXShare", "HXShare.HidePanel");
        Run(1);
        Assert.False(Find("HXShare/Panel").activeSelf);
        // Hiding the panel removes its list entries.
        Assert.Equal(0, Find("HXShare/Panel/List").transform.childCount);
    }

    [Fact]
    public void ViewsSavedVrAndClosesIt()
    {
        OpenShare("2", "SCN01", "SCN02");
        Click("HXShare/Panel/List/1", 2);
        foreach (var face in Faces.Skip(1))
            Assert.Equal(65, Find<MeshRenderer>("SkyBox/" + face).material.mainTexture.width);
        Assert.Same(Find("SkyBox"), Find<UserVRController>("Panoramic").Sky);
        // While the VR is shown, the menu UI and the floating controller are hidden; Close brings
        // the menu back and unloads both VR scenes.
        Assert.False(Find("MenuController/UICanvas").activeSelf || Find("MenuController/UICamera").activeSelf || Find("FloatingController").activeSelf);
        Call("Panoramic", "UserVRController.Close");
        Frames(2);
        Assert.True(Find("MenuController/UICanvas").activeSelf && Find("MenuController/UICamera").activeSelf);
        Assert.False(SceneLoaded("SkyBox") || SceneLoaded("Panoramic"));
    }

    /// <summary>LoadShareItems pairs each scene of the layout with its newest saved view; views of other scenes (here the
    /// floor-plan share "HX01" itself) are left out; without any pairing, nothing is posted.</summary>
    [Theory]
    [InlineData(null, "", "")]
    [InlineData("2", "SCN09,HX01", "")]
    [InlineData("4", "SCN02,SCN02,SCN09,SCN02", "3 No.：SCN02")]
    public void PairsEachSceneWithItsNewestView(string index, string scenes, string listed)
    {
        OpenShare(index, scenes.Split(',', System.StringSplitOptions.RemoveEmptyEntries));
        Assert.Equal(listed, string.Join(",", Listed()));
        Call("HXShare", "HXShare.Submit");
        // Waits for either outcome, a message box or a share.
        RunUntil(() => UguiMessageBox.IsShow || DeviceStandIns.Shared.Count > 0, 10);
        if (listed == "")
        {
            Assert.Contains("There are no available sharing combinations", Boxes);
            Assert.Empty(BackEnd.Shares);
        }
        else Assert.Equal("SCN02*Kitchen*v3", BackEnd.Shares.Single().Content);
    }

    /// <summary>AddUserVR files each share under the stored index (not the count of views) and advances it.</summary>
    [Fact]
    public void ShareIsFiledUnderStoredIndex()
    {
        const string index = "7";
        OpenShare(index, "SCN01");
        Call("HXShare", "HXShare.Submit");
        Assert.True(RunUntil(() => DeviceStandIns.Shared.Count > 0, 10));
        var list = XElement.Load(VR + "/VRList.xml");
        // The stored index 7 rises to 8 although only one view exists.
        Assert.Equal((int.Parse(index) + 1).ToString(), (string)list.Element("index").Attribute("vrindex"));
        Assert.Equal(index, (string)list.Elements("VR").Last().Attribute("id"));
        Assert.True(File.Exists(VR + "/" + index + "/Image.jpg"));
    }
}
