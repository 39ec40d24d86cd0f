/*
 * Checks a server for a newer app version and asks the user to update. Start runs
 * IGetServerVersion, which posts a version query, reads the version, link, text and force flag
 * from the XML reply, and compares versions with NeedUpdate. When an update is due, ShowUpdateText
 * opens the prompt at once if no waiting box, message box or download is active; otherwise
 * IWaitingMessage retries every two seconds. Once the first check has finished, OnApplicationPause
 * repeats it when the app resumes after more than an hour in the background.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Xml;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Security.Cryptography; //引用MD5命名空间 
using System.Text; //引用编码
using UnityEngine.EventSystems;

public class AppUpdate : MonoBehaviour
{
    /// <summary>
    /// Holds the first instance created; Awake sets it and keeps that object alive across scene
    /// loads.
    /// </summary>
    public static AppUpdate Init;

    private string Url = string.Empty;
    private string serverVersion = string.Empty;
    private string updateText = string.Empty;
    private bool IsStart = false;
    /// <summary>
    /// Recorded when the app goes to the background and read on resume to decide whether an hour
    /// has passed.
    /// </summary>
    private DateTime PauseTime;
    /// <summary>
    /// True when the server marks the update as forced or leaves out the force attribute; it picks
    /// the dialog style.
    /// </summary>
    private bool Mandatory = false;

    private void Awake()
    {
        // Only the first instance registers itself and survives scene loads; later instances leave
        // Init unchanged.
        if (Init == null)
        {
            Init = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {
        StartCoroutine(IGetServerVersion());
    }

    IEnumerator IGetServerVersion()
    {
        yield return null;
        WWWForm message = new WWWForm();
        message.AddField("a", "version_ncheck");
        // Sent as the type field of the version query.
        message.AddField("type", GetAppPlatform());

        var NetworkObject = new WWW(GlobalClass.NetworkApi, message);

        yield return NetworkObject;
        bool IsMessage = false;
        if (string.IsNullOrEmpty(NetworkObject.error))
        {
            Debug.Log(NetworkObject.text);
            try
            {
                XmlDocument XDT = new XmlDocument();
                XDT.LoadXml(NetworkObject.text);
                // The reply must have a note root with an xml child; a missing node or a missing
                // version or link attribute throws, and the empty catch below then skips the
                // prompt.
                XmlNode node = XDT.SelectSingleNode("note/xml");

                serverVersion = node.Attributes["version"].Value;
                Url = node.Attributes["link"].Value;
                updateText = node.Attributes["content"] != null ? node.Attributes["content"].Value : string.Empty;
                // A missing force attribute counts as a forced update.
                Mandatory = node.Attributes["force"] != null ? node.Attributes["force"].Value == "1" : true;

                if (NeedUpdate(serverVersion))
                {
                    // The prompt is shown now only when no waiting box or message box is up and no
                    // download is in progress; otherwise IWaitingMessage tries again later.
                    if (UguiWaitingBox.WaitingBox == null && !UguiMessageBox.IsShow)
                    {
                        if (FileDownloaded.Init == null)
                        {
                            IsMessage = true;
                            ShowUpdateText();
                        }
                        else if (!FileDownloaded.Init.GetDownState())
                        {
                            IsMessage = true;
                            ShowUpdateText();
                        }
                    }
                    if (!IsMessage)
                    {
                        StartCoroutine(IWaitingMessage());
                    }
                }
            }
            catch
            {
            }
        }

        // Set whether or not the request or parsing succeeded, so pause handling can start later
        // checks.
        IsStart = true;
    }

    IEnumerator IWaitingMessage()
    {
        bool Message = false;
        yield return new WaitForSeconds(2);
        // Tests the same three conditions as IGetServerVersion every two seconds, starting after a
        // two-second delay, and stops once the prompt has been shown.
        while (!Message)
        {
            if (UguiWaitingBox.WaitingBox == null && !UguiMessageBox.IsShow && (FileDownloaded.Init == null || !FileDownloaded.Init.GetDownState()))
            {
                Message = true;
                ShowUpdateText();
            }
            Debug.Log("WaitingMessage");
            yield return new WaitForSeconds(2);
        }
    }

    void ShowUpdateText()
    {
        // A forced update gets a dialog with only the OK button; otherwise Cancel is offered too.
        // In both cases OK opens the download link and then quits the app.
        if (Mandatory)
        {
            UguiMessageBox.Show("Message", "For new versions available, please update.\n" + "<color=red> The latest version of：" + serverVersion + "\n" + updateText + "</color>", new string[] { "To update", "Not updated" }, UguiMessageButtonStyle.Ok,
                 new UguiMessageBox.MessageBoxButtonEventArgs(Ubtn =>
                 {
                     if (Ubtn == UguiMessageButton.Ok)
                     {
                         Application.OpenURL(Url);
                         Application.Quit();
                     }
                 }
                 ));
        }
        else
        {
            UguiMessageBox.Show("Message", "For new versions available, please update.\n" + "<color=red> The latest version of：" + serverVersion + "\n" + updateText + "</color>", new string[] { "To update", "Not updated" }, UguiMessageButtonStyle.OkAndCanel,
                   new UguiMessageBox.MessageBoxButtonEventArgs(Ubtn =>
                   {
                       if (Ubtn == UguiMessageButton.Ok)
                       {
                           Application.OpenURL(Url);
                           Application.Quit();
                       }
                   }
                   ));
        }
    }

    string GetAppPlatform()
    {
        return "android";
    }

    //仅对点估版本进行比较
    bool NeedUpdate(string ServerVersion)
    {
        string[] ServerVesions = ServerVersion.Split('.');
        string[] LocalVesions = GlobalClass.AppVersion.Split('.');

        int V = 0;
        for (; V < LocalVesions.Length; V++)
        {
            if (V > ServerVesions.Length - 1)
            {
                return false;
            }
            if (int.Parse(LocalVesions[V]) < int.Parse(ServerVesions[V]))
            {
                return true;
            }
            else if (int.Parse(LocalVesions[V]) > int.Parse(ServerVesions[V]))
            {
                return false;
            }
        }
        if (V < ServerVesions.Length && !string.IsNullOrEmpty(ServerVesions[ServerVesions.Length - 1]))
        {
            return true;
        }
        return false;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("OnapplicationPause:" + pauseStatus +":"+IsStart);
        if (IsStart)
        {
            Debug.Log("OnapplicationPause:" + pauseStatus);
            if (!pauseStatus)
            {
                // PauseTime is recorded only after the first check, so resuming more than an hour
                // after the last pause starts a new check.
                if (DateTime.Now.AddHours(-1) > PauseTime)
                {
                    StartCoroutine(IGetServerVersion());
                }
            }
            else
            {
                PauseTime = DateTime.Now;
            }
        }
    }
}
