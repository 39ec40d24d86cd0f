using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 二维码图片: shows a QR code with its title; save renders the view with its camera and calls back
/// with the picture.
/// </summary>
public class CreateImageView : MonoBehaviour
{
    public RawImage QRImage;
    public Text TitleText;
    public Button SaveButton;
    public Button CloseButton;
    private UnityAction<Texture2D> CallBack;

    public static void Creat(Texture2D texture, string title, UnityAction<Texture2D> callback)
    {
        GameObject go = Instantiate(Resources.Load("CreateImageView")) as GameObject;
        go.name = "CreateImageView";
        CreateImageView view = go.GetComponent<CreateImageView>();
        view.QRImage.texture = texture;
        view.TitleText.text = title;
        view.CallBack = callback;
    }

    void Awake()
    {
        SaveButton.onClick.AddListener(Save_Click);
        CloseButton.onClick.AddListener(Close_Click);
    }

    public void Save_Click()
    {
        SaveButton.interactable = false;
        StartCoroutine(IGetRTexture());
    }

    IEnumerator IGetRTexture()
    {
        // As CreatPrint: the camera renders the view into its target texture, which is read back.
        RenderTexture RTexture = GetComponent<Camera>().targetTexture;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        RenderTexture.active = RTexture;
        Texture2D tex = new Texture2D(RTexture.width, RTexture.height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, RTexture.width, RTexture.height), 0, 0);
        RenderTexture.active = null;
        tex.Apply();
        Destroy(gameObject);
        CallBack(tex);
    }

    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
