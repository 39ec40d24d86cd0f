using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 等待框: a modal text. With a WWW it waits for the request and calls back with it; the callback
/// closes the box. One box at a time: a new Show replaces the open one.
/// </summary>
public class UguiWaitingBox : MonoBehaviour
{
    /// <summary>
    /// The open box's object, null when none is open.
    /// </summary>
    public static GameObject WaitingBox;

    public Text MessageText;
    public Button CanelButton;
    private UnityAction CanelCallBack;

    public static void Show(string message)
    {
        Show(message, null, null, null);
    }
    public static void Show(string message, WWW www, UnityAction<WWW> callback)
    {
        Show(message, www, callback, null);
    }
    public static void Show(string message, WWW www, UnityAction<WWW> callback, UnityAction canelCallback)
    {
        Close();
        GameObject go = Instantiate(Resources.Load("UguiWaitingBox")) as GameObject;
        go.name = "UguiWaitingBox";
        WaitingBox = go;
        UguiWaitingBox box = go.GetComponent<UguiWaitingBox>();
        box.MessageText.text = message;
        box.CanelCallBack = canelCallback;
        // Only a request can be cancelled.
        box.CanelButton.gameObject.SetActive(www != null);
        if (www != null)
        {
            box.StartCoroutine(box.IWaitRequest(www, callback));
        }
    }

    void Awake()
    {
        CanelButton.onClick.AddListener(Canel_Click);
    }

    IEnumerator IWaitRequest(WWW www, UnityAction<WWW> callback)
    {
        yield return www;
        if (callback != null)
        {
            callback(www);
        }
    }

    /// <summary>
    /// 取消: stops waiting, closes the box and calls the cancel callback.
    /// </summary>
    public void Canel_Click()
    {
        StopAllCoroutines();
        Close();
        if (CanelCallBack != null)
        {
            CanelCallBack();
        }
    }

    public static void Close()
    {
        if (WaitingBox != null)
        {
            WaitingBox.SetActive(false);
            Destroy(WaitingBox);
        }
        WaitingBox = null;
    }
}
