using UnityEngine;

/// <summary>
/// 分享: hands a picture, a link with its picture, or a floor-plan link to the phone's share sheet.
/// </summary>
public class ShareController : MonoBehaviour
{
    public static void CreatShare(string imagePath)
    {
        Share("image", string.Empty, imagePath, string.Empty);
    }
    public static void CreatShare(string url, string imagePath)
    {
        Share("link", url, imagePath, string.Empty);
    }
    /// <summary>
    /// 户型分享: the share link, its picture and the floor plan's number.
    /// </summary>
    public static void CreatHXShare(string url, string imagePath, string number)
    {
        Share("hx", url, imagePath, number);
    }

    private static void Share(string kind, string text, string imagePath, string extra)
    {
        AndroidJavaClass shareSheet = new AndroidJavaClass("com.standin.share.ShareSheet");
        shareSheet.CallStatic("Share", kind, text, imagePath, extra);
    }
}
