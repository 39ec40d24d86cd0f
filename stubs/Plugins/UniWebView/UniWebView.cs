// Stand-in for the UniWebView plugin (2.x API): the web-view component, its edge insets and screen helper; the page's text is kept for the host.
using System.IO;
using System.Threading;
using UnityEngine;

public struct UniWebViewEdgeInsets
{
    public int top, left, bottom, right;
    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) { top = aTop; left = aLeft; bottom = aBottom; right = aRight; }
}

public static class UniWebViewHelper
{
    public static int screenHeight => Screen.height;
    public static int screenWidth => Screen.width;
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public event LoadCompleteDelegate OnLoadComplete;

    public string url;
    public UniWebViewEdgeInsets insets;
    /// <summary>Stand-in only: the text of the loaded page, and whether the view is shown.</summary>
    public string PageText { get; private set; } = "";
    public bool Shown { get; private set; }

    public void Load(string aUrl) { url = aUrl; Load(); }

    /// <summary>Reads the page at once: a local path or file:// URL from disk, http(s) through WWW (same server rewrite).</summary>
    public void Load()
    {
        string error = null;
        string path = url.StartsWith("file://") ? url.Substring(7) : url;
        if (!path.Contains("://"))
        {
            if (File.Exists(path)) PageText = File.ReadAllText(path); else error = "File not found: " + path;
        }
        else
        {
            var www = new WWW(url);
            while (!www.isDone) Thread.Sleep(1);
            error = www.error;
            PageText = error == null ? www.text : "";
        }
        if (error != null) Debug.LogWarning("UniWebView: " + error);
        OnLoadComplete?.Invoke(this, error == null, error);
    }

    public void Show() => Shown = true;
    public void Hide() => Shown = false;
}
