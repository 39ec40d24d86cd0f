/*
 * Opens a help panel from the "HelpCanvas" prefab and slides it into view. The two HelpShow
 * overloads show an HTML file in a web view, but only if that file exists on disk. The web view is
 * created in the slide-in completion callback, so its handle is stored on the panel instance for
 * Close to release. HelpShowLocal instead instantiates a named prefab into the Content area. Close
 * releases the web view, stops any running tween, slides the window away and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HelpController : MonoBehaviour
{
    public RectTransform Window;
    public RectTransform Content;
    private GameObject WebViewObject;
    public static void HelpShow()
    {
        // If the file does not exist, the method returns without creating anything.
        string URL = GlobalClass.GetBrand_FilePath() + "/help.html";
        if (System.IO.File.Exists(URL))
        {
            var HelpWindows = GameObject.Instantiate(Resources.Load("HelpCanvas")) as GameObject;
            HelpWindows.name = "HelpCanvas";
            HelpWindows.GetComponent<HelpController>().Window.DOLocalMoveY(0f, 0.2f).OnComplete(() =>
            {
                // Worked example: scene height 768, screen 2560x1536 gives ScaleHeight ≈ 1.333,
                // ScreenHeight = floor(1536 × 1.333) = 2048, left = floor((2560 − 2048) / 2) = 256
                // and top = floor(45 × 2048 / 1024) = 90.
                float ScaleHeight = 1024f / GlobalClass.GetScaleSceneHeight();
                int ScreenHeight = Mathf.FloorToInt(UniWebViewHelper.screenHeight * ScaleHeight);
                int left = Mathf.FloorToInt((UniWebViewHelper.screenWidth - ScreenHeight) / 2f);
                // When the screen is narrower than the scaled height, the difference is negative,
                // so the side insets are clamped to zero.
                if (left < 0)
                {
                    left = 0;
                }
                int right = left;
                int top = Mathf.FloorToInt(45f * ScreenHeight / 1024f);
                var insets = new UniWebViewEdgeInsets(top, left, 0, right);
                HelpWindows.GetComponent<HelpController>().WebViewObject = WebViewController.LoadNetUrl(URL, insets);
            });

        }
    }
    public static void HelpShow(string HelpTheme)
    {
        // Differs from the parameterless overload only in the path, which is built from the theme
        // name under the help folder.
        string URL =GlobalClass.GetHelp_Path() + "/" + HelpTheme + ".html";

        if (System.IO.File.Exists(URL))
        {
            var HelpWindows = GameObject.Instantiate(Resources.Load("HelpCanvas")) as GameObject;
            HelpWindows.name = "HelpCanvas";
            HelpWindows.GetComponent<HelpController>().Window.DOLocalMoveY(0f, 0.2f).OnComplete(() =>
            {
                float ScaleHeight = 1024f / GlobalClass.GetScaleSceneHeight();
                int ScreenHeight = Mathf.FloorToInt(UniWebViewHelper.screenHeight * ScaleHeight);
                int left = Mathf.FloorToInt((UniWebViewHelper.screenWidth - ScreenHeight) / 2f);
                if (left < 0)
                {
                    left = 0;
                }
                int right = left;
                int top = Mathf.FloorToInt(45f * ScreenHeight / 1024f);
                var insets = new UniWebViewEdgeInsets(top, left, 0, right);

                HelpWindows.GetComponent<HelpController>().WebViewObject = WebViewController.LoadNetUrl(URL,insets);
            });

        }
    }
    public static void HelpShowLocal(string helpTheme)
    {
        var HelpWindows = GameObject.Instantiate(Resources.Load("HelpCanvas")) as GameObject;
        HelpWindows.name = "HelpCanvas";
        var GoTheme = GameObject.Instantiate(Resources.Load(helpTheme)) as GameObject;
       
        // Scrolling stays off during the 0.2 s slide and is turned back on in the completion
        // callback.
        if (GoTheme.GetComponent<ScrollRect>()!=null)
        {
            GoTheme.GetComponent<ScrollRect>().enabled = false;
        }
       
        GoTheme.transform.SetParent(HelpWindows.GetComponent<HelpController>().Content, false);
        // Zeroing both offsets puts the theme's edges exactly on its anchors inside Content.
        GoTheme.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
        GoTheme.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
        HelpWindows.GetComponent<HelpController>().Window.DOLocalMoveY(0f, 0.2f).OnComplete(() =>
        {

            if (GoTheme.GetComponent<ScrollRect>() != null)
            {
                GoTheme.GetComponent<ScrollRect>().enabled = true;
            }
        });
    }
    public void Close()
    {
        WebViewController.Close( WebViewObject );
        // A slide-in still running is stopped, so it cannot open the web view after the close.
        Window.DOKill();
        // Slides the window down by one scene height and destroys the panel only after that move
        // finishes.
        Window.DOLocalMoveY(GlobalClass.GetScaleSceneHeight(), 0.2f).OnComplete(() =>
        {
            Destroy(this.gameObject);
        });
    }
}
