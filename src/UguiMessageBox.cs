/*
 * Shows a message box from the UguiMessageBox resource and keeps each open box in a static list,
 * which IsShow reads. The short overloads supply OK and Cancel labels and no callback. A click
 * removes the box from the list, hides and destroys it, then calls back with the button pressed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 消息框: a title, a message and the buttons Ok and Canel. Boxes opened while one is open stack,
/// the newest on top; a click closes the box and then calls back with the button.
/// </summary>
public class UguiMessageBox : MonoBehaviour
{
    public delegate void MessageBoxButtonEventArgs(UguiMessageButton button);

    public Text TitleText;
    public Text MessageText;
    public Button OkButton;
    public Button CanelButton;
    private MessageBoxButtonEventArgs CallBack;
    //打开的消息框, the newest last
    private static List<UguiMessageBox> Boxes = new List<UguiMessageBox>();

    public static bool IsShow
    {
        get { return Boxes.Count > 0; }
    }

    public static void Show(string title, string message)
    {
        Show(title, message, UguiMessageButtonStyle.Ok, null);
    }
    public static void Show(string title, string message, UguiMessageButtonStyle style, MessageBoxButtonEventArgs callback = null)
    {
        Show(title, message, new string[] { "OK", "Cancel" }, style, callback);
    }
    public static void Show(string title, string message, string[] buttonTexts, UguiMessageButtonStyle style, MessageBoxButtonEventArgs callback)
    {
        GameObject go = Instantiate(Resources.Load("UguiMessageBox")) as GameObject;
        go.name = "UguiMessageBox";
        UguiMessageBox box = go.GetComponent<UguiMessageBox>();
        box.TitleText.text = title;
        box.MessageText.text = message;
        // buttonTexts needs at least two entries, with the Ok label first. The Canel label is set
        // even when that button is hidden.
        box.OkButton.transform.Find("Text").GetComponent<Text>().text = buttonTexts[0];
        box.CanelButton.transform.Find("Text").GetComponent<Text>().text = buttonTexts[1];
        box.CanelButton.gameObject.SetActive(style == UguiMessageButtonStyle.OkAndCanel);
        box.CallBack = callback;
        Boxes.Add(box);
    }

    void Awake()
    {
        OkButton.onClick.AddListener(Ok_Click);
        CanelButton.onClick.AddListener(Canel_Click);
    }
    void OnDestroy()
    {
        // This covers boxes destroyed without a click. For a clicked box, Click has already
        // removed it and nothing is left to remove.
        Boxes.Remove(this);
    }

    public void Ok_Click()
    {
        Click(UguiMessageButton.Ok);
    }
    public void Canel_Click()
    {
        Click(UguiMessageButton.Canel);
    }
    private void Click(UguiMessageButton button)
    {
        Boxes.Remove(this);
        // The box is hidden at once because Destroy only takes effect at the end of the frame. It
        // no longer counts toward IsShow when the callback runs.
        gameObject.SetActive(false);
        Destroy(gameObject);
        if (CallBack != null)
        {
            CallBack(button);
        }
    }
}
