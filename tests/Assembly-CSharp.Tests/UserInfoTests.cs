/*
 * Tests the user-information screen: the shown details, changing nickname and sex, and changing
 * the phone number with an SMS code. Helpers drive the same steps as a user: Submit calls a
 * controller method and returns the message-box text once a box appears, PickChina chooses the +86
 * entry in the country list, and RequestCode runs the whole code request up to and including the
 * captcha. Failure tests fill every field before the one under test, so that each row reaches
 * exactly one check, and they confirm that the stored number has not changed.
 */
using UnityEngine.UI;
using Xunit;

/// <summary>The user's own information (UserInformationController): nickname and sex, and the phone number.</summary>
public class UserInfoTests : AppTest
{
    const string User = "UserInformationController", Info = "UserInformationController/InformationObject/";
    const string Phone = Info + "ModifyPhoneNumber/";

    string Shown(string field) => Text(Info + "ShowInformation/" + field);

    /// <summary>
    /// Waits until a message box is showing, with the same limit of 10 as the other waits here, and
    /// returns the text of the open boxes.
    /// </summary>
    string Submit(string method)
    {
        Call(User, "UserInformationController." + method);
        RunUntil(() => UguiMessageBox.IsShow, 10);
        return Boxes;
    }

    void PickChina()
    {
        // Opens the country list, then selects its item named 86.
        Click(Phone + "CoutryCode/Button", 0);
        Call("CoutryCodeController", "CoutryCodeController.Item_Click", "@CoutryCodeController/List/86");
    }

    /// <summary>Country code (China), number, captcha passed; returns the SMS code the server sent.</summary>
    string RequestCode(string tel)
    {
        Call(User, "UserInformationController.ModifyPhoneNumberShow");
        PickChina();
        Set(Phone + "PhoneNumber/InputField", tel);
        Click(Phone + "Verification/GetCode", 0);
        // The captcha is answered for the key built from the country code and number; after that
        // the captcha canvas must be closed and the server must have sent a code to this number.
        AnswerCaptcha("tel:86-" + tel);
        Assert.False(SceneLoaded("ImageCodeCanvas"));
        return BackEnd.SentSms[tel];
    }

    [Fact]
    public void ChangesNicknameAndSex()
    {
        EnterAppAs("bizuser", "biz123456");
        Assert.Equal(("bizuser", "Betty", "13800000001", "Woman"), (Shown("UsreName/UserNmaeText"), Shown("PeopleName/PeopleNameText"), Shown("PhoneNumber/PhoneNumberText"), Shown("Sex/SexText")));
        Assert.True(Find("MenuController/SexIcon/Woman").activeSelf);
        Call(User, "UserInformationController.ModifyInformationShow");
        // Sex toggle 0 is on for the stored "Woman", and turning on toggle 1 selects "Man".
        Assert.True(Find<Toggle>(Info + "ModifyInformation/Sex/0").isOn);
        Set(Info + "ModifyInformation/PeopleName/InputField", "Bea");
        Set(Info + "ModifyInformation/Sex/1", "on");
        Call(User, "UserInformationController.ModifyInformation_Sumbit");
        // Waits for the display panel to return, which happens once the server has accepted the
        // change.
        Assert.True(RunUntil(() => Find(Info + "ShowInformation").activeSelf, 10));
        Assert.Equal(("Bea", "Man"), (BackEnd.Users["bizuser"].Nickname, BackEnd.Users["bizuser"].Sex));
        Assert.Equal(("Bea", "Man"), (Shown("PeopleName/PeopleNameText"), Shown("Sex/SexText")));
        Assert.False(Find(Info + "ModifyInformation").activeSelf);
        Assert.True(Find("MenuController/SexIcon/Man").activeSelf && !Find("MenuController/SexIcon/Woman").activeSelf);
    }

    [Fact]
    public void UnchangedInformationIsNotSent()
    {
        EnterAppAs("bizuser", "biz123456");
        Call(User, "UserInformationController.ModifyInformationShow");
        // The request count is taken after the panel opens, so that only the submit itself is
        // measured.
        int requests = BackEnd.Requests.Count;
        Assert.Contains("The information has not changed", Submit("ModifyInformation_Sumbit"));
        Assert.Equal(requests, BackEnd.Requests.Count);
    }

    [Fact]
    public void ChangesPhoneNumberWithSmsCode()
    {
        EnterAppAs("bizuser", "biz123456");
        string code = RequestCode("13900002222");
        Assert.Equal("China +86", Text(Phone + "CoutryCode/Button/Text"));
        // After a code is sent, the button shows a 60-second countdown and cannot be pressed.
        Assert.Equal("60S", Text(Phone + "Verification/GetCode/Text"));
        Assert.False(Find<Button>(Phone + "Verification/GetCode").interactable);
        Set(Phone + "Verification/InputField", code);
        Assert.Contains("Phone number changed", Submit("ModifyPhoneNumber_Sumbit"));
        AnswerBox("OK");
        Assert.Equal("13900002222", BackEnd.Users["bizuser"].Tel);
        Assert.Equal("13900002222", Shown("PhoneNumber/PhoneNumberText"));
        Assert.False(Find(Info + "ModifyPhoneNumber").activeSelf);
        // Runs 61 seconds, one past the countdown, after which the button shows its label again
        // and can be pressed.
        Run(61);
        Assert.Equal("Get verification code", Text(Phone + "Verification/GetCode/Text"));
        Assert.True(Find<Button>(Phone + "Verification/GetCode").interactable);
    }

    /// <summary>ModifyPhoneNumber_Sumbit's checks in order, then the server's check of the SMS code.</summary>
    [Theory]
    [InlineData(false, "", "", false, "Please select country code")]
    [InlineData(true, "", "123456", false, "Please input your cell phone number")]
    [InlineData(true, "13900002222", "", false, "Please input the verification code")]
    [InlineData(true, "13900002222", "123456", false, "Please get the verification code first")]
    [InlineData(true, "13900002222", "000000x", true, "The SMS verification code is wrong or has expired")]
    public void PhoneSubmitChecksInOrder(bool country, string tel, string code, bool requested, string message)
    {
        EnterAppAs("bizuser", "biz123456");
        // When a code has been requested, RequestCode has already picked the country, so PickChina
        // is skipped; its returned code is not used and the row's own code is submitted instead.
        if (requested) RequestCode(tel);
        Call(User, "UserInformationController.ModifyPhoneNumberShow");
        if (country && !requested) PickChina();
        Set(Phone + "PhoneNumber/InputField", tel);
        Set(Phone + "Verification/InputField", code);
        Assert.Contains(message, Submit("ModifyPhoneNumber_Sumbit"));
        // Every failed submit leaves the server's number as it was.
        Assert.Equal("13800000001", BackEnd.Users["bizuser"].Tel);
    }

    /// <summary>GetVerificationCode_Click asks for a country code, then a number, before the captcha.</summary>
    [Theory]
    [InlineData(false, "13900002222", "Please select code")]
    [InlineData(true, "", "Please input the cell phone number")]
    public void CodeRequestNeedsCountryAndNumber(bool country, string tel, string message)
    {
        EnterAppAs("bizuser", "biz123456");
        Call(User, "UserInformationController.ModifyPhoneNumberShow");
        if (country) PickChina();
        Set(Phone + "PhoneNumber/InputField", tel);
        // The click must produce a message without the captcha canvas opening.
        Click(Phone + "Verification/GetCode", 1);
        Assert.Contains(message, Boxes);
        Assert.False(SceneLoaded("ImageCodeCanvas"));
    }
}
