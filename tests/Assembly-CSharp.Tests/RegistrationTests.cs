/*
 * Walks the Login scene's registration, captcha, SMS, invite and password-change windows the way a
 * person would, by calling the controller's click handlers and setting fields by path. The helpers
 * build on one another: OpenRegist reaches the register form, FillRegist types its fields,
 * RequestSms picks a country code and passes the captcha to get the SMS code the back end
 * recorded, and Submit waits for a message box and returns the open boxes. Results are then read
 * from those boxes, from the back end's users, captchas and SMS records, and from which windows
 * are active.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Registration, captcha and SMS code, invite QR, password change, and the back/cancel handlers of the Login scene.</summary>
public class RegistrationTests : AppTest
{
    /// <summary>
    /// Path prefixes of the register form and of the by-phone page of the password window.
    /// </summary>
    const string Reg = "LoginController/RegistWindows/", ByPhone = "LoginController/ChangePasswordWindows/Content/ByPhone/";

    /// <summary>Register → role button → agreement → register form, as a person clicks through.</summary>
    void OpenRegist(string role)
    {
        Load("Login");
        Call("LoginController", "LoginController.Regist_Click");
        Call("LoginController", "LoginController.SelectRole_Click", "@LoginController/SelectRoleWindows/" + role);
        // The agreement text arrives later; the form opens only once that text is non-empty, with
        // at most five seconds allowed.
        Assert.True(RunUntil(() => Text("LoginController/UserAgreementWindows/Panel/Content/Viewport/Text") != "", 5));
        Call("LoginController", "LoginController.ShowRegistWindows");
        Run(0.5f);
    }

    /// <summary>The captcha box opens; the digits drawn in it are typed and sent.</summary>
    void PassCaptcha(string getCodeButton, string captchaKey, string digits = null)
    {
        Call("LoginController", "LoginController.GetVerificationCode_Click", "@" + getCodeButton);
        AnswerCaptcha(captchaKey, digits);
    }

    /// <summary>Country code, phone number, captcha; returns the SMS code the server sent.</summary>
    string RequestSms(string tel)
    {
        Call("LoginController", "LoginController.SelectCoutryCode");
        // Country item 86 sets the code that, with the number, makes the captcha key "tel:86-"
        // plus the number.
        Call("CoutryCodeController", "CoutryCodeController.Item_Click", "@CoutryCodeController/List/86");
        Set(Reg + "PhoneNumInputField", tel);
        PassCaptcha(Reg + "VerificationCodeInputField/GetCode", "tel:86-" + tel);
        // The back end records each sent code under the phone number, and that code is what the
        // form needs.
        return BackEnd.SentSms[tel];
    }

    void FillRegist(string user, string password, string second, string code, string invite = "TILE2026")
    {
        Set(Reg + "UserNameInputField", user);
        Set(Reg + "PeopleNameInputField", "Wang");
        Set(Reg + "Sex/Man", "on");
        Set(Reg + "PassWordInputField", password);
        Set(Reg + "SecondPassWordInputField", second);
        Set(Reg + "VerificationCodeInputField", code);
        Set(Reg + "InviteCodeInputField", invite);
    }

    string Submit(string method)
    {
        Call("LoginController", "LoginController." + method);
        // The result box may wait on a server reply, so the wait runs until a box shows or ten
        // seconds pass.
        RunUntil(() => UguiMessageBox.IsShow, 10);
        return Boxes;
    }

    [Fact]
    public void RegistersBusinessUserWhoThenLogsIn()
    {
        OpenRegist("4");
        Assert.Contains("User agreement", Text("LoginController/UserAgreementWindows/Panel/Content/Viewport/Text"));
        Assert.Equal("Business user", Text(Reg + "Title"));
        // The code field starts empty; it is filled only after the phone number has passed the
        // captcha.
        FillRegist("NewShop", "shop123", "shop123", "", "TILE2026");
        Set(Reg + "VerificationCodeInputField", RequestSms("13800001111"));
        Assert.Equal("China +86", Text(Reg + "CoutryCode/Text"));
        Assert.Contains("Registration successful", Submit("RegistSumbit_Click"));
        AnswerBox("OK");
        Assert.True(Find("LoginController/LoginWindows").activeSelf);
        // The user is stored under the lower-case name, with role 4 and the phone number.
        Assert.Equal(("4", "13800001111"), (BackEnd.Users["newshop"].Role, BackEnd.Users["newshop"].Tel));
        LoginAs("newshop", "shop123");
        // A first login by the new business user asks for the download.
        Assert.Contains("Need to download", Boxes);
    }

    [Fact]
    public void ConsumerGetsFreeRegistrationQrSavedToGallery()
    {
        OpenRegist("1");
        // The consumer form has no invite field, and the submit button moves up to -200 into its
        // place.
        Assert.False(Find(Reg + "InviteCodeInputField").activeSelf);
        Assert.Equal(-200, Find<RectTransform>(Reg + "SumbitBtn").anchoredPosition.y);
        Call("LoginController", "LoginController.GetInvitecode");
        string url = DecodeQR((Texture2D)Find<RawImage>("LoginController/FreeRegistWindows/BackGround/QRImage").texture);
        // For a consumer, GetInvitecode shows a QR code in the free-registration window instead of
        // opening a page.
        Assert.StartsWith("http://weixin.qq.com/", url);
        Call("LoginController", "LoginController.FreeRegist_Sumbit");
        Call("CreateImageView", "CreateImageView.Save_Click");
        Frames(3);
        // Save writes the QR picture to the gallery as peizhuanbao.jpg, and it decodes to the same
        // address.
        Assert.Equal(url, DecodeQR(Picture(Path.Combine(DataRoot, "device", "gallery", "peizhuanbao.jpg"))));
        Assert.Contains(OpenBoxes, b => b.Contains("二维码保存成功"));
    }

    [Fact]
    public void InviteCodeForBusinessUserOpensInvitePage()
    {
        OpenRegist("4");
        Call("LoginController", "LoginController.GetInvitecode");
        // For a business user the same button opens the invite-code page instead.
        Assert.EndsWith("/front/?a=applycode", StandIn.OpenedUrls.Last());
    }

    [Fact]
    public void ChangesPasswordWithOldOne()
    {
        Load("Login");
        Call("LoginController", "LoginController.ChangePassword_Click");
        foreach (var (field, value) in new[] { ("UserName", "bizuser"), ("OldPassWord", "biz123456"), ("NewPassWord", "new123"), ("SNewPassWord", "new123") })
            Set("LoginController/ChangePasswordWindows/Content/ByPassWord/" + field, value);
        Assert.Contains("Password changed", Submit("ChangePasswordSumbit_Click"));
        AnswerBox("OK");
        // After the change the old password is refused and the new one is accepted.
        LoginAs("bizuser", "biz123456");
        Assert.Contains("Wrong user name or password", Boxes);
        AnswerBox("OK");
        LoginAs("bizuser", "new123");
        Assert.Contains("Need to download", Boxes);
    }

    [Fact]
    public void ResetsPasswordByPhone()
    {
        Load("Login");
        Call("LoginController", "LoginController.ChangePassword_Click");
        Set("LoginController/ChangePasswordWindows/Type/ByPhone", "on");
        Set(ByPhone + "UserName", "bizuser");
        // By phone, the captcha is keyed by the user name rather than by a phone number.
        PassCaptcha(ByPhone + "VerificationCodeInputField/GetCode", "name:bizuser");
        // The newest SMS the back end sent holds the reset code.
        Set(ByPhone + "VerificationCodeInputField", BackEnd.Sms.Last().Code);
        Set(ByPhone + "NewPassWord", "phone123");
        Set(ByPhone + "SNewPassWord", "phone123");
        Assert.Contains("Password reset", Submit("ChangePasswordSumbit_Click"));
        AnswerBox("OK");
        LoginAs("bizuser", "phone123");
        Assert.Contains("Need to download", Boxes);
    }

    bool Shown(string window) => Find("LoginController/" + window).activeSelf;

    [Fact]
    public void BackAndCancelReturnAndClear()
    {
        Load("Login");
        Call("LoginController", "LoginController.Regist_Click");
        // RoleBack from role selection returns to the login window.
        Call("LoginController", "LoginController.RoleBack");
        Assert.True(Shown("LoginWindows") && !Shown("SelectRoleWindows"));
        OpenRegist("1");
        Set(Reg + "UserNameInputField", "someone");
        Call("LoginController", "LoginController.GetInvitecode");
        Call("LoginController", "LoginController.FreeRegistCanel_Click");
        // Cancelling the free-registration window leaves the register form open.
        Assert.True(Shown("RegistWindows") && !Shown("FreeRegistWindows"));
        Call("LoginController", "LoginController.RegistCanel_Click");
        // Cancel restores the business layout: the invite field is shown again, the cancel button
        // goes back to -250, and the user name is cleared.
        Assert.True(Shown("LoginWindows") && Shown("RegistWindows/InviteCodeInputField") && !Shown("RegistWindows"));
        Assert.Equal(("", -250f), (Find<InputField>(Reg + "UserNameInputField").text, Find<RectTransform>(Reg + "CanelBtn").anchoredPosition.y));
        Call("LoginController", "LoginController.Regist_Click");
        Call("LoginController", "LoginController.SelectRole_Click", "@LoginController/SelectRoleWindows/4");
        Run(2);
        Call("LoginController", "LoginController.UserAgreementBack");
        Run(0.5f);
        // Backing out of the agreement returns to the login window.
        Assert.True(Shown("LoginWindows") && !Shown("UserAgreementWindows"));
        Call("LoginController", "LoginController.ChangePassword_Click");
        Set("LoginController/ChangePasswordWindows/Content/ByPassWord/UserName", "bizuser");
        Call("LoginController", "LoginController.ChangePasswordCanel_Click");
        // Cancelling the password window clears its user name.
        Assert.True(Shown("LoginWindows") && Find<InputField>("LoginController/ChangePasswordWindows/Content/ByPassWord/UserName").text == "");
    }

    /// <summary>Each case leaves one field wrong with all later ones filled: the first check in order answers.</summary>
    [Theory]
    [InlineData("", "a", "a", "138", "1", "Please input your account number")]
    [InlineData("u", "", "a", "138", "1", "Please input a password")]
    [InlineData("u", "a", "", "138", "1", "Please input the confirmation password")]
    [InlineData("u", "a", "b", "138", "1", "The two password input is inconsistent")]
    [InlineData("u", "a", "a", "", "1", "Please input your cell phone number")]
    [InlineData("u", "a", "a", "138", "", "Please input the verification code")]
    [InlineData("u", "a", "a", "138", "1", "Please get the verification code first")]
    public void RegistrationChecksInOrder(string user, string password, string second, string tel, string code, string message)
    {
        OpenRegist("4");
        FillRegist(user, password, second, code);
        // All fields are filled in the last case, but no SMS code was requested in this form, so
        // that case fails on the code check.
        Set(Reg + "PhoneNumInputField", tel);
        // The message must appear in quotes, so only that exact message passes.
        Assert.Contains("\"" + message + "\"", Submit("RegistSumbit_Click"));
        // In every case the check stops the form before any m_reg request reaches the back end.
        Assert.DoesNotContain(BackEnd.Requests, r => r.EndsWith("m_reg"));
    }

    [Fact]
    public void ServerRefusesExistingUserName()
    {
        OpenRegist("4");
        // "BizUser" differs from the existing bizuser only in case, and the server still refuses
        // it.
        FillRegist("BizUser", "x1", "x1", "");
        Set(Reg + "VerificationCodeInputField", RequestSms("13800004444"));
        Assert.Contains("The user name already exists", Submit("RegistSumbit_Click"));
        // The form stays open after the refusal.
        Assert.True(Find(Reg).activeSelf);
    }

    /// <summary>verify answers a PNG (shown) or "-1*message" (shown as a message, the image hidden).</summary>
    [Theory]
    [InlineData("bizuser", null)]
    [InlineData("nobody", "The user name does not exist")]
    public void CaptchaShowsImageOrServerMessage(string user, string message)
    {
        Load("Login");
        Call("LoginController", "LoginController.ChangePassword_Click");
        Set("LoginController/ChangePasswordWindows/Type/ByPhone", "on");
        Set(ByPhone + "UserName", user);
        Call("LoginController", "LoginController.GetVerificationCode_Click", "@" + ByPhone + "VerificationCodeInputField/GetCode");
        // Waits for whichever comes first, a message box or the captcha texture.
        RunUntil(() => UguiMessageBox.IsShow || Find<RawImage>("ImageCodeCanvas/CodeImage").texture != null, 10);
        // The image is visible only when no message came, and the loading mark is off in both
        // cases.
        Assert.Equal(message == null, Find("ImageCodeCanvas/CodeImage").activeSelf);
        Assert.False(Find("ImageCodeCanvas/Loading").activeSelf);
        // With no box open, FirstOrDefault gives null, as the first case expects.
        Assert.Equal(message, OpenBoxes.Select(b => b.Split('"')[3]).FirstOrDefault());
    }

    [Fact]
    public void WrongCaptchaGetsFreshImageAfterMessage()
    {
        OpenRegist("4");
        Set(Reg + "PhoneNumInputField", "13800005555");
        Call("LoginController", "LoginController.SelectCoutryCode");
        // Country 852 makes the captcha key "tel:852-" plus the number.
        Call("CoutryCodeController", "CoutryCodeController.Item_Click", "@CoutryCodeController/List/852");
        PassCaptcha(Reg + "VerificationCodeInputField/GetCode", null, "wrong");
        Assert.Contains("The graphic code is wrong", Boxes);
        // A wrong code removes the captcha from the back end.
        Assert.False(BackEnd.Captchas.ContainsKey("tel:852-13800005555"));
        AnswerBox("OK");
        // Answering the box requests a fresh captcha under the same key, and the image is shown
        // again.
        Assert.True(RunUntil(() => BackEnd.Captchas.ContainsKey("tel:852-13800005555") && Find("ImageCodeCanvas/CodeImage").activeSelf, 10));
        // No SMS is sent after a wrong code.
        Assert.Empty(BackEnd.Sms);
    }

    [Fact]
    public void CountdownRestoresCodeButton()
    {
        OpenRegist("4");
        RequestSms("13800006666");
        var button = Find<Button>(Reg + "VerificationCodeInputField/GetCode");
        // Once the SMS is sent the button is disabled while a countdown runs.
        Assert.False(button.interactable);
        Run(30);
        // Thirty seconds in, the label reads 30S or 31S to allow for frame timing; after 31 more
        // seconds the countdown has ended, and the label and button are restored.
        Assert.Matches("^(30|31)S$", Text(Reg + "VerificationCodeInputField/GetCode/Text"));
        Run(31);
        Assert.Equal("Get\nverification\ncode", Text(Reg + "VerificationCodeInputField/GetCode/Text"));
        Assert.True(button.interactable);
    }

    /// <summary>
    /// Each case leaves one field empty or wrong; only the last passes the local checks, and the
    /// server refuses its old password.
    /// </summary>
    [Theory]
    [InlineData("", "biz123456", "n1", "n1", "Please input the account number")]
    [InlineData("bizuser", "", "n1", "n1", "Please input the original password")]
    [InlineData("bizuser", "biz123456", "", "n1", "Please input the new password")]
    [InlineData("bizuser", "biz123456", "n1", "", "Please input the confirmation new password")]
    [InlineData("bizuser", "biz123456", "n1", "n2", "The two input of the new password is inconsistent")]
    [InlineData("bizuser", "wrong", "n1", "n1", "The old password is incorrect")]
    public void ChangePasswordChecks(string user, string old, string password, string second, string message)
    {
        Load("Login");
        Call("LoginController", "LoginController.ChangePassword_Click");
        foreach (var (field, value) in new[] { ("UserName", user), ("OldPassWord", old), ("NewPassWord", password), ("SNewPassWord", second) })
            Set("LoginController/ChangePasswordWindows/Content/ByPassWord/" + field, value);
        Assert.Contains("\"" + message + "\"", Submit("ChangePasswordSumbit_Click"));
        // In every case the stored password is still the MD5 hash of the original.
        Assert.Equal(Server.BackEnd.Md5("biz123456"), BackEnd.Users["bizuser"].Password);
    }
}
