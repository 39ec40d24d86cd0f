using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 地址二维码: shows the QR code of the address page for the customer's phone and polls the page every
/// 2 s until the customer has sent the form, then calls back with its XML.
/// </summary>
public class QRCodeValidationView : MonoBehaviour
{
    public RawImage QRImage;
    public Text MessageText;
    public Button CloseButton;
    private UnityAction<string> CallBack;

    public static void Show(string url, UnityAction<string> callback)
    {
        GameObject go = Instantiate(Resources.Load("QRCodeValidationView")) as GameObject;
        go.name = "QRCodeValidationView";
        QRCodeValidationView view = go.GetComponent<QRCodeValidationView>();
        view.QRImage.texture = QRTool.CreatQRTextureForString(url, false);
        view.MessageText.text = "Please scan the QR code and fill in the address";
        view.CallBack = callback;
        view.StartCoroutine(view.IPoll(url + (url.Contains("?") ? "&" : "?") + "poll=1"));
    }

    void Awake()
    {
        CloseButton.onClick.AddListener(Close_Click);
    }

    IEnumerator IPoll(string pollUrl)
    {
        while (true)
        {
            yield return new WaitForSeconds(2f);
            WWW www = new WWW(pollUrl);
            yield return www;
            // "0" until the customer has sent the form, then <note><xml …/></note>.
            if (string.IsNullOrEmpty(www.error) && www.text.Contains("<note"))
            {
                Close_Click();
                CallBack(www.text);
                yield break;
            }
        }
    }

    public void Close_Click()
    {
        StopAllCoroutines();
        Destroy(gameObject);
    }
}
