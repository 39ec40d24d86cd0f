using UnityEngine;

/// <summary>
/// 网页显示: hosts a UniWebView on its own object.
/// </summary>
public class WebViewController : MonoBehaviour
{
    /// <summary>
    /// Loads and shows the URL (a local path is opened as a file URL) inside the insets.
    /// </summary>
    public static GameObject LoadNetUrl(string url, UniWebViewEdgeInsets insets)
    {
        GameObject go = new GameObject("WebView");
        UniWebView webView = go.AddComponent<UniWebView>();
        webView.insets = insets;
        webView.url = url.Contains("://") ? url : "file://" + url;
        webView.Load();
        webView.Show();
        return go;
    }

    public static void Close(GameObject webView)
    {
        if (webView != null)
        {
            Destroy(webView);
        }
    }
}
