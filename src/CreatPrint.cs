/*
 * Renders a label (a QR code, four text lines and an optional brand logo) through a camera into a
 * RenderTexture, then hands a Texture2D copy of it to a callback. Three static builders fill the
 * same text fields with different prefixes, and a call with a null callback does nothing. Init
 * holds the single live instance. The first call instantiates the prefab, whose Awake sets Init
 * and whose Start begins the capture; later calls either queue on Next while a capture is pending
 * or refill the label and capture again. After each capture the queue is drained, or else the
 * label object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
/// <summary>
/// 生成打印预览主体
/// </summary>
public class CreatPrint : MonoBehaviour {
    /// <summary>
    /// 二维码显示
    /// </summary>
    public RawImage ShowImage;
    /// <summary>
    /// 品牌文字
    /// </summary>
    public Text BrandText;
    /// <summary>
    /// 尺码文字
    /// </summary>
    public Text SizeText;
    /// <summary>
    /// 价格文字
    /// </summary>
    public Text PriceText;
    /// <summary>
    /// 编号文字
    /// </summary>
    public Text NumberText;
    /// <summary>
    /// 图标
    /// </summary>
    public Image Ico;

    /// <summary>
    /// The camera's target texture, read once in Awake; every capture reads from it.
    /// </summary>
    private RenderTexture RTexture;
    /// <summary>
    /// Receiver of the current capture; a non-null value means a capture is pending.
    /// </summary>
    UnityAction<Texture2D> CallBack;
    /// <summary>
    /// Calls made while a capture is pending, run in turn once that capture has been delivered.
    /// </summary>
    UnityAction Next;
    /// <summary>
    /// Only one instance at a time; a call made while it captures waits for that capture, then
    /// reuses it instead of creating a second label.
    /// </summary>
    public static CreatPrint Init;
    /// <summary>
    /// 创建普通产品打印
    /// </summary>
    /// <param name="_Text">二维码</param>
    /// <param name="_Number">编号</param>
    /// <param name="_Brand">品牌</param>
    /// <param name="_Size">尺码</param>
    /// <param name="_Price">价格</param>
    public static void CreatProduct(string _Text, string _Number, string _Brand, string _Size, string _Price, UnityAction<Texture2D> _callback)
    {
        if (_callback != null)
        {
            if (Init == null)
            {
                GameObject _Windows = Instantiate(Resources.Load("CreatPrint")) as GameObject;
                _Windows.GetComponent<CreatPrint>().ShowImage.texture = QRTool.CreatQRTextureForString(_Text, true, true);
                _Windows.GetComponent<CreatPrint>().NumberText.text = "NO:" + _Number;
                _Windows.GetComponent<CreatPrint>().BrandText.text = "Brand:" + _Brand;
                _Windows.GetComponent<CreatPrint>().SizeText.text = "Size:" + _Size;
                // Price gets a ($) suffix when given: 12 gives Price:12($), and an empty price
                // gives Price: alone.
                _Windows.GetComponent<CreatPrint>().PriceText.text = "Price:" + (_Price != string.Empty ? _Price + "($)" : string.Empty);
                
                // Set before Start runs, which captures the label and delivers the result here.
                _Windows.GetComponent<CreatPrint>().CallBack = _callback;
            }
            else if (Init.CallBack != null)
            {
                // The arguments are captured in a closure and replayed once the pending capture
                // has been delivered.
                Init.Next += () => CreatProduct(_Text, _Number, _Brand, _Size, _Price, _callback);
            }
            else
            {
                Init.ShowImage.texture = QRTool.CreatQRTextureForString(_Text, true, true);
                Init.NumberText.text = "NO:" + _Number;
                Init.BrandText.text = "Brand:" + _Brand;
                Init.SizeText.text = "Size:" + _Size;
                Init.PriceText.text = "Price:" + (_Price != string.Empty ? _Price + "($)" : string.Empty);
                Init.CallBack = _callback;
                // Restarts the capture so the new texts and QR code are rendered and read back.
                Init.StartCoroutine("IGetRTexture");
            }
        }
    }
    /// <summary>
    /// 创建VR生成分享打印
    /// </summary>
    /// <param name="_Text"></param>
    /// <param name="_Id"></param>
    /// <param name="_Brand"></param>
    /// <param name="_Style"></param>
    /// <param name="_Function"></param>
    public static void CreatVRShare(string _Text,string _Id,string _SceneNumber,string _Brand,string _Style,string _Function, UnityAction<Texture2D> _callback)
    {
        if (_callback != null)
        {
            if (Init == null)
            {
                GameObject _Windows = Instantiate(Resources.Load("CreatPrint")) as GameObject;
                _Windows.GetComponent<CreatPrint>().ShowImage.texture = QRTool.CreatQRTextureForString(_Text, true, true);
                _Windows.GetComponent<CreatPrint>().NumberText.text = "VR:" + _Id;
                _Windows.GetComponent<CreatPrint>().BrandText.text = "No.:" + _SceneNumber;
                _Windows.GetComponent<CreatPrint>().SizeText.text = "Brand:" + _Brand;
                // Style gets a Style suffix and Function is appended directly: A and B give
                // Space:AStyleB.
                _Windows.GetComponent<CreatPrint>().PriceText.text = "Space:" + (_Style != string.Empty ? _Style + "Style" : string.Empty) + _Function;

                _Windows.GetComponent<CreatPrint>().CallBack = _callback;
            }
            else if (Init.CallBack != null)
            {
                Init.Next += () => CreatVRShare(_Text, _Id, _SceneNumber, _Brand, _Style, _Function, _callback);
            }
            else
            {
                Init.ShowImage.texture = QRTool.CreatQRTextureForString(_Text, true, true);
                Init.NumberText.text = "VR:" + _Id;
                Init.BrandText.text = "No.:" + _SceneNumber;
                Init.SizeText.text = "Brand:" + _Brand;
                Init.PriceText.text = "Space:" + (_Style != string.Empty ? _Style + "Style" : string.Empty) + _Function;
                Init.CallBack = _callback;
                Init.StartCoroutine("IGetRTexture");
            }
        }
    }

    /// <summary>
    /// 创建场景生成分享打印
    /// </summary>
    /// <param name="SceneNumber"></param>
    /// <param name="Style"></param>
    /// <param name="Function"></param>
    /// <param name="_callback"></param>
    public static void CreatSceneShare(string _Text, string _SceneNumber,string _Style,string _Function, UnityAction<Texture2D> _callback)
    {
        if (_callback != null)
        {
            if (Init == null)
            {
                GameObject _Windows = Instantiate(Resources.Load("CreatPrint")) as GameObject;
                _Windows.GetComponent<CreatPrint>().ShowImage.texture = QRTool.CreatQRTextureForString(_Text, true, true);
                // Scene shares show the fixed text Share on the number line.
                _Windows.GetComponent<CreatPrint>().NumberText.text = "Share";
                _Windows.GetComponent<CreatPrint>().BrandText.text = "No.:" + _SceneNumber;
                _Windows.GetComponent<CreatPrint>().SizeText.text = "Style:" + _Style;
                _Windows.GetComponent<CreatPrint>().PriceText.text = "Space:" + _Function;
                _Windows.GetComponent<CreatPrint>().CallBack = _callback;
            }
            else if (Init.CallBack != null)
            {
                Init.Next += () => CreatSceneShare(_Text, _SceneNumber, _Style, _Function, _callback);
            }
            else
            {
                Init.ShowImage.texture = QRTool.CreatQRTextureForString(_Text, true, true);
                Init.NumberText.text = "Share";
                Init.BrandText.text = "No.:" + _SceneNumber;
                Init.SizeText.text = "Style:" + _Style;
                Init.PriceText.text = "Space:" + _Function;
                Init.CallBack = _callback;
                Init.StartCoroutine("IGetRTexture");
            }
        }
    }
    private void Awake()
    {
        // Only the first instance registers itself and reads the camera and logo.
        if(Init == null)
        {
            Init = this;
            // The prefab needs a Camera whose target texture is set, because every capture reads
            // from it.
            RTexture = GetComponent<Camera>().targetTexture;
            //图标显示
            string PNGpath = GlobalClass.GetBrand_FilePath() + "/Logo.png";
            // The logo's parent object is shown only when Logo.png exists in the brand folder.
            if (System.IO.File.Exists(PNGpath))
            {
                Ico.sprite = ImageTool.LoadSpritSelfZoomByPath(PNGpath, 100, 100, true, true, false);
                Ico.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                Ico.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    // Use this for initialization
    void Start () {
        StartCoroutine("IGetRTexture");
	}
    IEnumerator IGetRTexture()
    {
        // Two end-of-frame waits let the camera render a frame after the texts or QR code changed,
        // before it is read back.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // ReadPixels copies from the active render texture, so that texture is made active before
        // the read.
        RenderTexture.active = RTexture;
        Texture2D tex = null;
        int h = RTexture.height;
        int w = RTexture.width;
        // The copy matches the render texture's size and has RGB channels only, with no mipmaps.
        tex = new Texture2D(w, h, TextureFormat.RGB24,false);
        tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        RenderTexture.active = null; //可加可不加
        tex.filterMode = FilterMode.Trilinear;
        tex.Apply();
        // CallBack is cleared after the call, marking the instance free for the next builder call.
        CallBack(tex);//回调
        CallBack = null;
        // Calls made during the capture now reuse the label, the first capturing again; otherwise
        // the label object is destroyed, so Init becomes null and the next call builds a fresh one.
        if (Next != null)
        {
            UnityAction next = Next;
            Next = null;
            next();
        }
        else
        {
            Destroy(Init.gameObject);
        }
    }
}
