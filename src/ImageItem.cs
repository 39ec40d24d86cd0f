/*
 * Setting ImagePath loads that path with WWW and, on success, shows the texture as ImageBase's
 * sprite. Errors are only logged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 设置 ImagePath 后加载图片到 ImageBase
/// </summary>
public class ImageItem : MonoBehaviour
{
    public Image ImageBase;
    private string imagePath = string.Empty;

    public string ImagePath
    {
        get { return imagePath; }
        set
        {
            imagePath = value;
            // Each assignment starts its own load; older loads still finish, but the path check in
            // LoadImage drops their results.
            StartCoroutine(LoadImage(value));
        }
    }

    IEnumerator LoadImage(string path)
    {
        WWW Www = new WWW(path);
        yield return Www;
        // 加载期间路径已改变则丢弃
        if (path != imagePath)
        {
            yield break;
        }
        if (string.IsNullOrEmpty(Www.error))
        {
            ImageBase.sprite = ImageTool.CreatSprite(Www.texture);
        }
        else
        {
            Debug.Log(Www.error);
        }
    }
}
