using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The catalogue sync after an online login (FileDownloaded, FileDownloader): First, Update, Defect, OK, no network, free user.</summary>
public class CatalogueSyncTests : AppTest
{
    /// <summary>
    /// Local and OnServer hang the same manifest title under the local root and under the backend's
    /// files folder, so one title names both sides of a comparison.
    /// </summary>
    string Files => Path.Combine(DataRoot, "persistent", "Files");
    string Local(string title) => Path.Combine(Files, title);
    string OnServer(string title) => Path.Combine(ServerData, "files", title);
    /// <summary>
    /// Matches only a request recorded in exactly the form "GET /files/&lt;title&gt; a=", so the
    /// same title with any other query text is not counted as fetched.
    /// </summary>
    bool Fetched(string file) => BackEnd.Requests.Any(r => r == "GET /files/" + file + " a=");

    /// <summary>Back to the login screen, the server's request list cleared, and the next login.</summary>
    void LoginAgain(string user = "bizuser", string password = "biz123456")
    {
        // The request log is cleared after the scene reload and before the login, so assertions
        // count only what the new login triggers.
        Load("Login");
        BackEnd.Requests.Clear();
        LoginAs(user, password);
    }

    void Answer(string message, string button)
    {
        // Checks the dialog's text before pressing, so an unexpected dialog fails here rather than
        // having one of its buttons pressed.
        Assert.Contains(message, Boxes);
        AnswerBox(button);
    }

    bool InPeiZhuan(float seconds = 60) => RunUntil(() => SceneLoaded("MenuController"), seconds);

    [Fact]
    public void First_DownloadsEveryManifestFile_FillsTheBarAndScenes_ThenOpensPeiZhuan()
    {
        LoginAs("bizuser", "biz123456");
        // The bar is taken before the download starts so that its final values can still be read
        // after the menu scene replaces the login scene.
        var bar = FileDownloaded.Init.DownLoadProgress;
        var speeds = new HashSet<string>();
        Assert.EndsWith("KB", FileDownloaded.DownLoadSize);   // login field 11
        // The escaped backslash means the expected text holds a literal backslash-n pair, not a
        // line break.
        Answer("Need to download the resource file, confirm the download?\\n(" + FileDownloaded.DownLoadSize + ")", "Download");
        // Samples the progress message every frame into a set. Init can be null once the scene has
        // changed, hence the null-conditional. Distinct texts pile up, so two or more speed
        // messages show that the text kept changing.
        Assert.True(RunUntil(() => { speeds.Add(FileDownloaded.Init?.Message); return SceneLoaded("MenuController"); }));
        var zips = System.Xml.Linq.XElement.Load(Local("brand01/zips.xml"));
        var titles = zips.Elements("xml").Select(x => (string)x.Attribute("title")).ToList();
        var scenes = zips.Elements("scene").Select(x => (string)x.Attribute("id")).ToList();
        // Counts the titles whose local bytes equal the server's; matching the total means every
        // listed file arrived intact.
        Assert.Equal(titles.Count, titles.Count(t => File.ReadAllBytes(Local(t)).SequenceEqual(File.ReadAllBytes(OnServer(t)))));
        // No partial .temp file may be left anywhere below Files once the download finishes.
        Assert.Empty(Directory.GetFiles(Files, "*.temp", SearchOption.AllDirectories));
        // The bar's maximum is the file count plus the scene count plus one, and it ends full. For
        // example, 20 files and 3 scenes give a maximum of 24.
        Assert.True(bar.MaxValue == titles.Count + scenes.Count + 1 && bar.SliderValue == bar.MaxValue);
        Assert.True(speeds.Count(s => s != null && s.Contains("network speed")) >= 2);
        Assert.NotEmpty(scenes);
        // Every scene id in the manifest must produce exactly one row in the local scene table.
        Assert.All(scenes, id => Assert.Equal(1, DataHelper.SelectSceneBySceneNumber(id).Rows.Count));
    }

    [Fact]
    public void First_Back_ReturnsToTheLoginWindowWithoutFetching()
    {
        LoginAs("bizuser", "biz123456");
        // Back must abandon the sync before the manifest (rlistxml2) is requested, so no manifest
        // is written.
        Answer("Need to download", "Back");
        Assert.True(Find("LoginController/LoginWindows").activeSelf);
        Assert.DoesNotContain(BackEnd.Requests, r => r.Contains("rlistxml2"));
        Assert.False(File.Exists(Local("brand01/zips.xml")));
    }

    [Fact]
    public void Update_FetchesOnlyTheChangedFile_ReplacesTheManifest_AndPurgesTheUnlisted()
    {
        EnterAppAs("bizuser", "biz123456");
        // The write time of an unchanged picture is recorded to prove later that the update does
        // not rewrite it.
        var stamp = File.GetLastWriteTimeUtc(Local("brand01/uploadfile/101b.jpg"));
        // Copying 102s over 101s on the server changes exactly one listed file. Deleting 112s
        // leaves a local file that the new manifest no longer lists.
        File.Copy(OnServer("brand01/uploadfile/102s.jpg"), OnServer("brand01/uploadfile/101s.jpg"), true);
        File.Delete(OnServer("brand01/uploadfile/112s.jpg"));
        LoginAgain();
        Answer("Detection of the update files available", "To update");
        Assert.True(InPeiZhuan());
        Assert.Equal(File.ReadAllBytes(OnServer("brand01/uploadfile/101s.jpg")), File.ReadAllBytes(Local("brand01/uploadfile/101s.jpg")));
        // The same timestamp shows that 101b was skipped, not downloaded again with the same
        // bytes.
        Assert.Equal(stamp, File.GetLastWriteTimeUtc(Local("brand01/uploadfile/101b.jpg")));
        Assert.False(File.Exists(Local("brand01/uploadfile/112s.jpg")));
        Assert.DoesNotContain("112s.jpg", File.ReadAllText(Local("brand01/zips.xml")));
        // the changed picture and the user's products file (fetched on every pass), nothing else
        Assert.Equal(2, BackEnd.Requests.Count(r => r.StartsWith("GET /files/")));
    }

    [Fact]
    public void Defect_FetchesTheMissingFileAgainFromTheCachedManifest()
    {
        EnterAppAs("bizuser", "biz123456");
        // Removing one listed file locally is what turns this login into the Defect case.
        File.Delete(Local("brand01/uploadfile/103b.jpg"));
        LoginAgain();
        Answer("To detect the local file is not complete", "Download");
        Assert.True(InPeiZhuan());
        Assert.True(File.Exists(Local("brand01/uploadfile/103b.jpg")));
        Assert.True(Fetched("brand01/uploadfile/103b.jpg"));
        // The repair works from the cached manifest, so the manifest is not requested again.
        Assert.DoesNotContain(BackEnd.Requests, r => r.Contains("rlistxml2"));
    }

    [Fact]
    public void Ok_NothingChanged_OpensPeiZhuanDirectly()
    {
        EnterAppAs("bizuser", "biz123456");
        LoginAgain();
        // Checked without waiting, so the menu must already be open when LoginAs returns, with no
        // dialog on the way.
        Assert.True(SceneLoaded("MenuController"));
        Assert.Empty(OpenBoxes);
        Assert.DoesNotContain(BackEnd.Requests, r => r.Contains("rlistxml2") || r.StartsWith("GET /files/"));
    }

    [Theory]
    [InlineData("First", "The server data needs to be synchronized. The current network is unavailable.", "OK", false)]
    [InlineData("Update", "The available update files are detected, but the current network is unavailable.", "Skip", true)]
    [InlineData("Defect", "The local file is detected incomplete, but the current network is unavailable.", "Back", false)]
    public void NoNetwork_EachStateShowsItsMessage_AndItsButtonsDoWhatTheySay(string state, string message, string button, bool peiZhuan)
    {
        // Each state is prepared as in its online test. Reachability is then set to NotReachable
        // before the second login, so only the offline dialog can appear.
        if (state != "First") EnterAppAs("bizuser", "biz123456");
        if (state == "Update") File.Copy(OnServer("brand01/uploadfile/102s.jpg"), OnServer("brand01/uploadfile/101s.jpg"), true);
        if (state == "Defect") File.Delete(Local("brand01/uploadfile/103b.jpg"));
        StandIn.InternetReachability = NetworkReachability.NotReachable;
        LoginAgain();
        Answer(message, button);
        // Two frames let the pressed button's handler switch the scene or the window.
        Frames(2);
        Assert.Equal(peiZhuan, SceneLoaded("MenuController"));
        if (!peiZhuan) Assert.True(Find("LoginController/LoginWindows").activeSelf);
        Assert.DoesNotContain(BackEnd.Requests, r => r.Contains("rlistxml2") || r.StartsWith("GET /files/"));
    }

    [Fact]
    public void FailedManifestRequest_OffersToRetry_AndTheRetryDownloads()
    {
        LoginAs("bizuser", "biz123456");
        // The override points the backend at a closed port after the first dialog is shown and
        // before Download is pressed, so only the manifest request fails. It is restored before
        // the retry.
        string origin = StandIn.ServerOverride;
        StandIn.ServerOverride = "http://127.0.0.1:9";   // nothing listens there
        AnswerBox("Download");
        // Waits up to 40 seconds for the retry question; the next line fails if it never came.
        RunUntil(() => OpenBoxes.Any(b => b.Contains("Gets the configuration file failed, whether you need to try again?")), 40);
        StandIn.ServerOverride = origin;
        Answer("Gets the configuration file failed", "OK");
        Assert.True(InPeiZhuan());
        Assert.True(File.Exists(Local("brand01/zips.xml")));
    }

    [Fact]
    public void FreeUser_BrandProductFilesAndOwnFiles_FetchedOnlyOnTheFirstDownload()
    {
        // For a free user, a local edit to a brand product file, a deleted own file and a changed
        // help page on the server are set up. The update must keep the first two as they are and
        // bring in only the help page.
        EnterAppAs("freeuser", "free123456");
        Assert.True(File.Exists(Local("brand01/xml/products_menu.xml")) && File.Exists(Local("user/freeuser/101s.jpg")));
        File.AppendAllText(Local("brand01/xml/products_menu.xml"), "<!-- edited -->");
        File.Delete(Local("user/freeuser/110p.jpg"));
        File.AppendAllText(OnServer("brand01/help.html"), "<p>new</p>");
        LoginAgain("freeuser", "free123456");
        Answer("Detection of the update files available", "To update");
        Assert.True(InPeiZhuan());
        Assert.EndsWith("<!-- edited -->", File.ReadAllText(Local("brand01/xml/products_menu.xml")));
        Assert.False(File.Exists(Local("user/freeuser/110p.jpg")));
        Assert.EndsWith("<p>new</p>", File.ReadAllText(Local("brand01/help.html")));
        // The brand product files are not requested at all on a later pass.
        Assert.False(Fetched("brand01/xml/products_menu.xml") || Fetched("brand01/xml/products_content.xml"));
    }

    [Fact]
    public void ManifestTitleOutsideTheFilesFolder_IsSkippedAndCounted()
    {
        EnterAppAs("bizuser", "biz123456");
        string zips = Local("brand01/zips.xml");
        // Replacing the closing root tag appends an entry whose title climbs out of Files with
        // "../", as the manifest's last child.
        File.WriteAllText(zips, File.ReadAllText(zips).Replace("</note>", "<xml title=\"../x.jpg\" url=\"https://app.vendor.example/files/brand01/Logo.png\" version=\"1\" /></note>"));
        LoginAgain();
        Answer("To detect the local file is not complete", "Download");
        Assert.True(InPeiZhuan());
        // Nothing may be written one level above Files, and that entry's url is never requested.
        Assert.False(File.Exists(Path.Combine(DataRoot, "persistent", "x.jpg")));
        Assert.False(Fetched("brand01/Logo.png"));
    }

    [Fact]
    public void Purge_DeletesLocalFilesTheManifestDoesNotList_ButKeepsSceneBundlesAndOtherFolders()
    {
        EnterAppAs("bizuser", "biz123456");
        // Stray files sit in several folders, including the scene folder. The kept set holds scene
        // bundles with their .version files and a folder outside the purge. Deleting 103b forces a
        // Defect pass, which runs the purge.
        string[] stray = { "brand01/uploadfile/old.jpg", "help/old.html", "user/bizuser/old.jpg", "scene/old.jpg" };
        string[] kept = { "scene/SCN01.unity3d", "scene/SCN01.version", "BackGround/f.jpg" };
        foreach (var t in stray.Concat(kept)) { Directory.CreateDirectory(Path.GetDirectoryName(Local(t))); File.WriteAllText(Local(t), "x"); }
        File.Delete(Local("brand01/uploadfile/103b.jpg"));
        LoginAgain();
        Answer("not complete", "Download");
        Assert.True(InPeiZhuan());
        Assert.DoesNotContain(stray, t => File.Exists(Local(t)));
        Assert.All(kept, t => Assert.True(File.Exists(Local(t)), t));
    }

    // ---- the rules, on the Login scene's FileDownloaded ----

    object Private(string name, params object[] args) =>
        typeof(FileDownloaded).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(FileDownloaded.Init, args);

    /// <summary>
    /// Loads the Login scene, sets the brand, user and role statics and the download state, and
    /// writes the private FilePath and ZipsPath fields directly. This lets the rule methods find
    /// brand01's paths without a login.
    /// </summary>
    void SetUp(string role, FileDownloaded.State state = FileDownloaded.State.OK)
    {
        Load("Login");
        UserDataHelper.Brand = "brand01"; UserDataHelper.User_Name = "freeuser"; UserDataHelper.Role = role;
        FileDownloaded.Init.DownloadedState = state;
        foreach (var (field, value) in new[] { ("FilePath", GlobalClass.GetApp_FilePath()), ("ZipsPath", GlobalClass.GetBrand_FilePath() + "/zips.xml") })
            typeof(FileDownloaded).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(FileDownloaded.Init, value);
    }

    /// <summary>
    /// For role 4 the version is the manifest version followed by the personal products version,
    /// e.g. "3" and "7" give "37". The result is true only when both exist. For role 5 only the
    /// manifest counts, and with neither present it returns "" and false.
    /// </summary>
    [Theory]
    [InlineData("4", "3", "7", "37", true)]
    [InlineData("4", "3", null, "3", false)]
    [InlineData("4", null, "7", "7", false)]
    [InlineData("5", "3", "7", "3", true)]
    [InlineData("5", null, null, "", false)]
    public void GetLocalVersion_JoinsManifestAndPersonalVersions(string role, string manifest, string personal, string version, bool exists)
    {
        SetUp(role);
        // A minimal manifest is written that holds only the root version attribute.
        if (manifest != null) File.WriteAllText(Local("brand01/zips.xml"), "<note version=\"" + manifest + "\"/>");
        if (personal != null) File.WriteAllText(GlobalClass.GetUserProduct_Path() + "/products_content.xml", "<note version=\"" + personal + "\"/>");
        // The array carries the out parameter: Invoke writes the method's out value back into
        // args[0].
        var args = new object[] { null };
        Assert.Equal(exists, (bool)Private("GetLocalVersion", args));
        Assert.Equal(version, args[0]);
    }

    /// <summary>
    /// For a role 5 user, products_menu is needed on the First pass only when it is missing.
    /// products_content on Update and the user's own file on Defect are not needed. Another brand
    /// file such as layout.xml is needed even when it already exists.
    /// </summary>
    [Theory]
    [InlineData("brand01/xml/products_menu.xml", FileDownloaded.State.First, false, true)]
    [InlineData("brand01/xml/products_menu.xml", FileDownloaded.State.First, true, false)]
    [InlineData("brand01/xml/products_content.xml", FileDownloaded.State.Update, false, false)]
    [InlineData("user/freeuser/101s.jpg", FileDownloaded.State.Defect, false, false)]
    [InlineData("brand01/xml/layout.xml", FileDownloaded.State.Update, true, true)]
    public void NeedDownFile_FreeUsersProductFilesOnlyOnTheFirstDownload(string title, FileDownloaded.State state, bool exists, bool need)
    {
        SetUp("5", state);
        if (exists) { Directory.CreateDirectory(Path.GetDirectoryName(Local(title))); File.WriteAllText(Local(title), "x"); }
        Assert.Equal(need, (bool)Private("NeedDownFile", title));
    }

    [Theory]
    [InlineData("", null)]       // nothing to send from byte 0: 416, an empty file is written (and closed)
    [InlineData("abc", null)]    // 206 with the whole file
    [InlineData("abc", "ab")]    // the temp file of an earlier attempt is not kept before the whole file
    public void FileDownloader_RangeRequest_WritesTheFileAndRemovesTheTemp(string content, string leftover)
    {
        File.WriteAllText(OnServer("brand01/f.txt"), content);
        // The save path uses forward slashes, and the temp file is this path with ".temp"
        // appended.
        string save = Path.Combine(DataRoot, "dl", "f.txt").Replace('\\', '/');
        if (leftover != null) { Directory.CreateDirectory(Path.GetDirectoryName(save)); File.WriteAllText(save + ".temp", leftover); }
        var downloader = FileDownloader.Init();
        var done = false;
        // DownFileStart gives no completion signal of its own, so Then wraps it to set done once
        // the coroutine ends.
        downloader.StartCoroutine(Then(downloader, downloader.DownFileStart(BackEnd.Origin + "/files/brand01/f.txt", save), () => done = true));
        Assert.True(RunUntil(() => done, 20));
        Assert.Equal(content, File.ReadAllText(save));
        Assert.False(File.Exists(save + ".temp"));
    }

    /// <summary>
    /// Yields the inner coroutine as a nested coroutine, so after runs only once that coroutine has
    /// finished.
    /// </summary>
    static System.Collections.IEnumerator Then(MonoBehaviour runner, System.Collections.IEnumerator inner, Action after)
    {
        yield return runner.StartCoroutine(inner);
        after();
    }
}
