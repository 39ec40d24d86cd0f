using UnityEngine;

/// <summary>
/// 产品使用统计
/// </summary>
public static class SendMessageToServer
{
    /// <summary>
    /// Posts productuse; the reply is not waited for.
    /// </summary>
    public static void SendProductMessage(string id)
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "productuse");
        form.AddField("id", id);
        form.AddField("username", UserDataHelper.User_Name);
        new WWW(GlobalClass.NetworkApi, form);
    }
}
