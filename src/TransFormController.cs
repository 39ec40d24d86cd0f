using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 图片变换: the picture is moved (drag) and scaled (zoom buttons) under a frame of the given size;
/// confirm calls back with the framed part resampled to width x height.
/// </summary>
public class TransFormController : MonoBehaviour, IDragHandler
{
    public RectTransform Frame;
    public RawImage Picture;
    public Button ZoomInButton;
    public Button ZoomOutButton;
    public Button ConfirmButton;
    public Button CanelButton;
    private Texture2D Source;
    private UnityAction<Texture2D> CallBack;
    private int Width;
    private int Height;
    //显示比例 (frame units per picture pixel) and the picture centre relative to the frame centre
    private float Scale;
    private Vector2 Offset;

    public static void Show(Texture2D texture, UnityAction<Texture2D> callback, int width, int height)
    {
        GameObject go = Instantiate(Resources.Load("TransFormController")) as GameObject;
        go.name = "TransFormController";
        TransFormController view = go.GetComponent<TransFormController>();
        view.Source = texture;
        view.CallBack = callback;
        view.Width = width;
        view.Height = height;
        view.Frame.sizeDelta = new Vector2(width, height);
        view.Picture.texture = texture;
        // At first the picture just covers the frame.
        view.Scale = Mathf.Max((float)width / texture.width, (float)height / texture.height);
        view.Offset = Vector2.zero;
        view.UpdatePicture();
    }

    void Awake()
    {
        ZoomInButton.onClick.AddListener(ZoomIn_Click);
        ZoomOutButton.onClick.AddListener(ZoomOut_Click);
        ConfirmButton.onClick.AddListener(Confirm_Click);
        CanelButton.onClick.AddListener(Canel_Click);
    }

    private void UpdatePicture()
    {
        RectTransform rt = Picture.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(Source.width * Scale, Source.height * Scale);
        rt.anchoredPosition = Offset;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Offset += eventData.delta;
        UpdatePicture();
    }
    public void ZoomIn_Click()
    {
        Scale *= 1.25f;
        UpdatePicture();
    }
    public void ZoomOut_Click()
    {
        Scale /= 1.25f;
        UpdatePicture();
    }

    public void Confirm_Click()
    {
        // The frame's lower-left corner and size in picture pixels (CutTexture fills what lies outside with white).
        int x0 = Mathf.RoundToInt(Source.width / 2f + (-Width / 2f - Offset.x) / Scale);
        int y0 = Mathf.RoundToInt(Source.height / 2f + (-Height / 2f - Offset.y) / Scale);
        int w = Mathf.Max(1, Mathf.RoundToInt(Width / Scale));
        int h = Mathf.Max(1, Mathf.RoundToInt(Height / Scale));
        Texture2D result = ImageTool.ZoomTextureByTexture(ImageTool.CutTexture(Source, x0, y0, w, h), Width, Height, false, false);
        Destroy(gameObject);
        CallBack(result);
    }
    public void Canel_Click()
    {
        Destroy(gameObject);
    }
}
