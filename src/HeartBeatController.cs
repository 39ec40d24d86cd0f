/*
 * Keeps one instance alive across scenes. StartHeartBeat (re)starts a loop that posts the user
 * name and LoginDeviceId every Interval seconds. A reply starting with "-1" shows a message; once
 * the user confirms it, the Login scene loads, and the loop ends after that reply.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 登录心跳：每 60 秒向服务器确认本设备仍持有登录，被其他设备登录时退回登录界面
/// </summary>
public class HeartBeatController : MonoBehaviour
{
    public static HeartBeatController Init;
    public static string LoginDeviceId = string.Empty;
    private const float Interval = 60f;

    void Awake()
    {
        if (Init != null && Init != this)
        {
            Destroy(gameObject);
            return;
        }
        Init = this;
        DontDestroyOnLoad(gameObject);
    }

    public void StartHeartBeat()
    {
        // Stopping by name first keeps a single loop when this is called again; the string form
        // lets StopCoroutine find the loop started by name.
        StopCoroutine("HeartBeat");
        StartCoroutine("HeartBeat");
    }

    IEnumerator HeartBeat()
    {
        while (true)
        {
            yield return new WaitForSeconds(Interval);
            WWWForm Form = new WWWForm();
            Form.AddField("a", "heartbeat");
            Form.AddField("username", UserDataHelper.User_Name);
            Form.AddField("advid", LoginDeviceId);
            WWW Www = new WWW(GlobalClass.NetworkApi, Form);
            yield return Www;
            // 网络错误时下次再试
            if (string.IsNullOrEmpty(Www.error) && Www.text.StartsWith("-1"))
            {
                // Example: "-1*Signed in elsewhere" shows "Signed in elsewhere", while a bare "-1"
                // uses the default text.
                string[] Result = Www.text.Split('*');
                UguiMessageBox.Show("Message", Result.Length > 1 ? Result[1] : "Your account has logged in on another device", UguiMessageButtonStyle.Ok, (UguiMessageButton Ubtn) =>
                {
                    SceneManager.LoadScene("Login");
                });
                yield break;
            }
        }
    }
}
