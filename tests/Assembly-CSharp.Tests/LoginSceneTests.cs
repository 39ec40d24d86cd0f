using UnityEngine.UI;
using Xunit;

public class LoginSceneTests : AppTest
{
    [Fact]
    public void ShowsLoginScreen()
    {
        Load("Login");
        Assert.NotNull(Find<InputField>("LoginController/LoginWindows/UserNameInputField"));
        Assert.NotNull(Find<InputField>("LoginController/LoginWindows/PassWordInputField"));
        Assert.True(Find("LoginController/LoginWindows").activeSelf);
        Assert.Contains("UserNameInputField", Show());
    }
}
