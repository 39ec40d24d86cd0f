/*
 * Runs the Login scene against BackEnd, whose users, versions, requests and running state the
 * tests set and inspect. The tests cover the update check on start, online login filling
 * UserDataHelper and the local record kept by DataHelper, the remembered name and password,
 * offline login from that record with its limited count, and the help window. Offline tests first
 * call RecordThenGoOffline: an online login writes the local record, and stopping BackEnd sends
 * the next LoginAs down the offline path.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs of the Login scene: update check, online, remembered and offline login, help.</summary>
public class LoginTests : AppTest
{
    const string User = "LoginController/LoginWindows/UserNameInputField", Pwd = "LoginController/LoginWindows/PassWordInputField",
        Remember = "LoginController/LoginWindows/RememberPwd";

    /// <summary>Logs in online (the local record is made), answers the download question with Back, then stops the server.</summary>
    void RecordThenGoOffline(string user, string password)
    {
        LoginAs(user, password);
        AnswerBox("Back");
        // From here on the server is unreachable, so later logins can only use the local record.
        BackEnd.Stop();
    }

    [Fact]
    public void UpdateCheck_NewerServerVersion_ShowsBoxAndUpdateOpensTheLink()
    {
        BackEnd.ServerVersion = "6.2";
        BackEnd.UpdateNotes = "Faster sync";
        Load("Login");
        Assert.True(RunUntil(() => UguiMessageBox.IsShow, 5));
        // The box shows the server's version followed by its update notes.
        Assert.Contains("The latest version of：6.2\\nFaster sync", Boxes);
        AnswerBox("To update");
        // Answering "To update" opens just the server's update link and then asks the app to quit.
        Assert.Equal(new[] { BackEnd.UpdateLink }, StandIn.OpenedUrls);
        Assert.True(StandIn.QuitRequested);
    }

    [Fact]
    public void OnlineLogin_FillsUserStateAndRecord_ThenAsksForTheFirstDownload()
    {
        LoginAs("bizuser", "biz123456");
        var u = BackEnd.Users["bizuser"];
        // Loginway is "1" after an online login; the offline test expects "0".
        Assert.Equal(new[] { "bizuser", u.Brand, "Demo Tiles", u.Nickname, u.Tel, u.Sex, "1", u.Permissions, u.Role },
            new[] { UserDataHelper.User_Name, UserDataHelper.Brand, UserDataHelper.Brand_Name, UserDataHelper.PeopleName,
                UserDataHelper.PhoneNumber, UserDataHelper.Sex, UserDataHelper.Loginway, UserDataHelper.Permissions, UserDataHelper.Role });
        // The server's expiry text is parsed into a DateTime.
        Assert.Equal(DateTime.Parse(u.Expiry), UserDataHelper.ExpirationTime);
        Assert.Equal(u.LoginDevice, HeartBeatController.LoginDeviceId);
        Assert.NotEqual("", FileDownloaded.DownLoadSize);
        Assert.Equal(BackEnd.SceneUses.Count, GlobalClass.SceneClicks.Count);
        // Each scene-use count from the server is copied into GlobalClass.SceneClicks as a string.
        Assert.All(BackEnd.SceneUses, s => Assert.Equal(s.Value.ToString(), GlobalClass.SceneClicks[s.Key]));
        // The local record holds password, brand, brand name, permissions, expiry, role and the
        // offline login count, which starts at "0" and is kept at index 6.
        Assert.Equal(new[] { u.Password, u.Brand, "Demo Tiles", u.Permissions, u.Expiry, u.Role, "0" }, DataHelper.GetUserInformation("bizuser"));
        // only the download question is open: the waiting boxes of nlogin and sceneuse are closed
        Assert.Equal(new[] { "[UguiMessageBox] \"Message\" \"Need to download the resource file, confirm the download?\\n("
            + FileDownloaded.DownLoadSize + ")\" <OkButton \"Download\"> <CanelButton \"Back\">" }, OpenBoxes);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RememberedLogin_NextStartFillsNameAndPasswordOnlyWhenOn(bool remember)
    {
        Load("Login");
        Set(Remember, remember ? "on" : "off");
        LoginAs("bizuser", "biz123456");
        // The stored password is not the typed text.
        Assert.NotEqual("biz123456", DataHelper.GetLoginUser()[1]);
        // Resetting StandIn stands for closing the app and starting it again, so only what was
        // saved survives.
        StandIn.Reset();    // the app is closed and started again
        Load("Login");
        Assert.Equal(remember ? "bizuser" : "", Find<InputField>(User).text);
        Assert.Equal(remember ? "biz123456" : "", Find<InputField>(Pwd).text);
        Assert.Equal(remember, Find<Toggle>(Remember).isOn);
    }

    [Fact]
    public void OfflineLogin_FromTheLocalRecord_EntersPeiZhuanAndCountsTheLogin()
    {
        RecordThenGoOffline("bizuser", "biz123456");
        LoginAs("bizuser", "biz123456");
        Assert.True(SceneLoaded("MenuController"));
        Assert.Equal("0", UserDataHelper.Loginway);
        Assert.Equal("brand01", UserDataHelper.Brand);
        // A successful offline login raises the count in the record from 0 to 1.
        Assert.Equal("1", DataHelper.GetUserInformation("bizuser")[6]);
    }

    [Fact]
    public void HelpFromLogin_OpensTheButtonsThemeInTheWindow_AndCloseDestroysIt()
    {
        Load("Login");
        Call("LoginController", "LoginController.Regist_Click");
        // The help button's name picks the prefab that is loaded into the help window.
        Click("LoginController/SelectRoleWindows/RegistHelp", 0);
        var help = Find<HelpController>("HelpCanvas");
        var theme = help.Content.GetChild(0);   // the Resources prefab named by the button
        Assert.Equal("RegistHelp(Clone)", theme.name);
        Run(0.5f);
        Assert.True(theme.GetComponent<ScrollRect>().enabled);
        // After half a second the window has slid in to y 0 and scrolling is enabled.
        Assert.Equal(0f, help.Window.localPosition.y);
        Call("HelpCanvas", "HelpController.Close");
        Run(0.1f);
        Assert.True(help.Window.localPosition.y > 0);               // sliding away
        Run(0.3f);
        // Close slides the window up, and within 0.4 seconds in all the help canvas is gone.
        Assert.False(SceneLoaded("HelpCanvas"));
    }

    // ---- rules ----

    [Theory]
    [InlineData("6.0.1", false)]
    [InlineData("6.0.2", true)]
    [InlineData("6.0.1.1", true)]
    [InlineData("6.0.1.", false)]
    [InlineData("6.0", false)]
    [InlineData("6.0.0", false)]
    public void NeedUpdate_ComparesTheVersionsPartByPart(string serverVersion, bool box)
    {
        BackEnd.ServerVersion = serverVersion;
        Load("Login");
        Run(1);
        Assert.Equal(box, UguiMessageBox.IsShow);
    }

    [Theory]
    [InlineData("0", "<OkButton \"To update\"> <CanelButton \"Not updated\">")]
    [InlineData("1", "<OkButton \"To update\">")]
    [InlineData(null, "<OkButton \"To update\">")]
    public void UpdateBox_OffersNotUpdatedOnlyWhenNotForced(string force, string buttons)
    {
        BackEnd.ServerVersion = "6.0.2";
        // "0" offers "Not updated"; "1" or a missing value leaves only "To update".
        BackEnd.ForceUpdate = force;
        Load("Login");
        Run(1);
        Assert.EndsWith(" " + buttons, Boxes);
    }

    [Fact]
    public void UpdateBox_WaitsWhileAWaitingBoxShows_AndComesAfterTheLoginScene()
    {
        BackEnd.ServerVersion = "6.0.2";
        // The scene is loaded directly, so the waiting box shown next is already up while the
        // update check runs.
        SceneManager.LoadScene("Login");
        UguiWaitingBox.Show("Busy...");
        Run(5);
        // Five seconds pass with the waiting box open and no update box appears.
        Assert.False(UguiMessageBox.IsShow);
        UguiWaitingBox.Close();
        Load("PeiZhuan");
        // Once the waiting box is closed and another scene is loaded, the update box still appears
        // within five seconds.
        Assert.True(RunUntil(() => UguiMessageBox.IsShow, 5));
        Assert.Contains("The latest version of：6.0.2", Boxes);
    }

    [Theory]
    [InlineData("", "biz123456", "Please enter your account number")]
    [InlineData("bizuser", "", "Please input a password")]
    [InlineData("bizuser", "wrong", "Wrong user name or password")]
    public void OnlineLogin_Mistakes_ShowTheirMessageAlone(string user, string password, string message)
    {
        LoginAs(user, password);
        // Exactly one box is open, holding only that message, and no user name is set.
        Assert.Equal(new[] { "[UguiMessageBox] \"Message\" \"" + message + "\" <OkButton \"OK\">" }, OpenBoxes);
        Assert.Equal("", UserDataHelper.User_Name);
    }

    [Theory]
    [InlineData("bizuser", "biz123456", false)]
    [InlineData("freeuser", "free123456", true)]
    public void OnlineLogin_StartsTheHeartBeatForRole5(string user, string password, bool beats)
    {
        LoginAs(user, password);
        Run(61);
        // After 61 seconds, heartbeat requests have reached the server only for the free user's
        // login.
        Assert.Equal(beats, BackEnd.Requests.Any(r => r.EndsWith("a=heartbeat")));
    }

    [Fact]
    public void OnlineLogin_UnreadableExpiry_ShowsAbnormalData()
    {
        BackEnd.Users["bizuser"].Expiry = "someday";
        LoginAs("bizuser", "biz123456");
        Assert.Contains("Data structure is abnormal", Boxes);
        // An expiry that cannot be parsed leaves no local record.
        Assert.Null(DataHelper.GetUserInformation("bizuser"));
    }

    [Theory]
    [InlineData("bizuser", null, "bizuser", "wrong", "The password is incorrectn.")]
    [InlineData("bizuser", null, "nobody", "biz123456", "First login, please connect to the network")]
    [InlineData("freeuser", null, "freeuser", "free123456", "Error, please try again")]
    public void OfflineLogin_Checks_RefuseWithTheirMessage(string user, string role, string typed, string typedPwd, string message)
    {
        var u = BackEnd.Users[user];
        // Every case passes null, which keeps the server's role.
        u.Role = role ?? u.Role;
        RecordThenGoOffline(user, user == "bizuser" ? "biz123456" : "free123456");
        LoginAs(typed, typedPwd);
        Assert.Contains(message, Boxes);
        Assert.False(SceneLoaded("MenuController"));
    }

    [Theory]
    [InlineData("2020-01-01", "This account has expired")]
    [InlineData("", "Local records expire, please log on Online")]
    public void OfflineLogin_ExpiredOrUndatedRecord_IsRefused(string expiry, string message)
    {
        RecordThenGoOffline("bizuser", "biz123456");
        var r = DataHelper.GetUserInformation("bizuser");   // the record as an online login long ago left it
        // The record is rewritten with only the expiry changed, the other six fields kept.
        DataHelper.SetUserInformation("bizuser", r[0], r[1], r[2], r[3], expiry, r[5], r[6]);
        LoginAs("bizuser", "biz123456");
        Assert.Contains(message, Boxes);
        Assert.False(SceneLoaded("MenuController"));
    }

    [Theory]
    [InlineData("010002", 2)]
    [InlineData("", 3)]
    public void OfflineLogin_CountIsLimitedByPermissionsCharacters5And6(string permissions, int allowed)
    {
        BackEnd.Users["bizuser"].Permissions = permissions;
        // Setting the expiry to tomorrow keeps the record valid, so only the count can refuse the
        // login.
        BackEnd.Users["bizuser"].Expiry = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");   // valid until tomorrow
        RecordThenGoOffline("bizuser", "biz123456");
        // Characters 5 and 6 of "010002" are "02", allowing 2 offline logins; empty permissions
        // allow 3.
        for (int i = 0; i < allowed; i++)
        {
            LoginAs("bizuser", "biz123456");
            Assert.True(SceneLoaded("MenuController"), "offline login " + (i + 1) + ": " + Boxes);
            Load("Login");
        }
        LoginAs("bizuser", "biz123456");
        Assert.Contains("You have logged in many times offline", Boxes);
        // The refused login leaves the count at the number allowed.
        Assert.Equal(allowed.ToString(), DataHelper.GetUserInformation("bizuser")[6]);
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData("ProductHelp", true)]
    [InlineData("Missing", false)]
    public void HelpShow_OpensTheHtmlFileInTheWebView_OrNothing(string theme, bool opens)
    {
        UserDataHelper.Brand = "brand01";
        string file = theme == null ? GlobalClass.GetBrand_FilePath() + "/help.html" : GlobalClass.GetHelp_Path() + "/" + theme + ".html";
        // The file is written only for cases expected to open, so "Missing" has no file.
        if (opens) File.WriteAllText(file, "<p>How to " + theme + "</p>");
        if (theme == null) HelpController.HelpShow(); else HelpController.HelpShow(theme);
        Run(0.5f);
        var view = StandIn.FindAll<UniWebView>().SingleOrDefault();
        Assert.Equal(opens, SceneLoaded("HelpCanvas"));
        Assert.Equal(opens ? "<p>How to " + theme + "</p>" : null, view?.PageText);
        // A web view, when one exists, has been shown.
        Assert.True(view == null || view.Shown);
    }
}
