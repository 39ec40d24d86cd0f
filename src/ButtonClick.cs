using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using ICSharpCode.SharpZipLib.Zip;
using PinchZoomListVertical;
using zxing;
using zxing.common;
using zxing.qrcode;
using Mono.Data.Sqlite;

public class ButtonClick : MonoBehaviour
{


    public delegate void ButtonClickEventHandler(Button Btn);

    public event ButtonClickEventHandler ButtonOnClick;

    public void Button_Click(Button Btn)
    {
        if (ButtonOnClick != null)
        {
            ButtonOnClick(Btn);
        }
    }
}
