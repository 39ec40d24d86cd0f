/*
 * Shows one picture with a caption in a copy of the uguiShowProduct prefab. Creat makes the copy
 * and sets the caption. The URL form then downloads the image by a coroutine on that copy and
 * turns it into a sprite; the sprite form sets the sprite at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 产品大图: a full-screen picture, loaded from a URL or given as a sprite, with its caption.
/// </summary>
public class uguiShowProduct : MonoBehaviour
{
    public Image ShowImage;
    public Text CaptionText;
    public Button CloseButton;

    public static void Show(string url, string caption)
    {
        uguiShowProduct view = Creat(caption);
        view.StartCoroutine(view.ILoadImage(url));
    }
    public static void Show(Sprite sprite, string caption)
    {
        Creat(caption).ShowImage.sprite = sprite;
    }
    private static uguiShowProduct Creat(string caption)
    {
        GameObject go = Instantiate(Resources.Load("uguiShowProduct")) as GameObject;
        go.name = "uguiShowProduct";
        uguiShowProduct view = go.GetComponent<uguiShowProduct>();
        view.CaptionText.text = caption;
        return view;
    }

    void Awake()
    {
        CloseButton.onClick.AddListener(Close_Click);
    }

    IEnumerator ILoadImage(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        // An empty error means the download succeeded. On failure the picture stays as the prefab
        // left it, and a message box reports the failure.
        if (string.IsNullOrEmpty(www.error))
        {
            ShowImage.sprite = ImageTool.CreatSprite(www.texture);
        }
        else
        {
            UguiMessageBox.Show("Message", "Image loading failed");
        }
    }

    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
