/*
 * Lets the user place a crop frame over a displayed texture and read out the cropped part. Cut
 * holds the frame in texture pixels, and Scale converts between pixels and the RawImage's display
 * units. ShowFrame redraws CutFrame from Cut after every change. SetOriginalImage must succeed
 * before dragging or GetCutTex give meaningful results.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 图片裁剪：拖动移动裁剪框，ResizeToggle 打开时拖动改变裁剪框大小
/// </summary>
public class CutImageMask : MonoBehaviour, IDragHandler
{
    public RawImage OriginalImage;
    public RectTransform CutFrame;
    public Toggle ResizeToggle;
    private const int MinSize = 100;
    /// <summary>
    /// 裁剪框（图片像素坐标，原点在左下）
    /// </summary>
    private Rect Cut;
    private Vector2 Scale = new Vector2(1, 1);

    public bool SetOriginalImage(Texture2D texture)
    {
        // Textures under MinSize on either side are refused, because the frame can never be
        // smaller than MinSize.
        if (texture == null || texture.width < MinSize || texture.height < MinSize)
        {
            return false;
        }
        OriginalImage.texture = texture;
        Rect Shown = OriginalImage.GetComponent<RectTransform>().rect;
        // Example: a 2000x1000 texture shown in a 500x250 rect gives Scale (0.25, 0.25). A
        // zero-size rect falls back to 1.
        Scale = new Vector2(Shown.width > 0 ? Shown.width / texture.width : 1, Shown.height > 0 ? Shown.height / texture.height : 1);
        CutFrame.SetParent(OriginalImage.transform, false);
        // The frame starts out covering the whole image.
        Cut = new Rect(0, 0, texture.width, texture.height);
        ShowFrame();
        return true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Texture Tex = OriginalImage.texture;
        if (Tex == null)
        {
            return;
        }
        // Turns the drag from display units into texture pixels: with Scale 0.25, a 10-unit drag
        // becomes 40 pixels.
        float dx = eventData.delta.x / Scale.x;
        float dy = eventData.delta.y / Scale.y;
        if (ResizeToggle.isOn)
        {
            // 拖动右下角：宽度随 dx，高度随 -dy，左上角不动
            float w = Mathf.Clamp(Cut.width + dx, MinSize, Tex.width - Cut.x);
            // The height is capped at Cut.yMax, so the bottom edge stays at or above 0 while the
            // top edge stays put.
            float h = Mathf.Clamp(Cut.height - dy, MinSize, Cut.yMax);
            Cut = new Rect(Cut.x, Cut.yMax - h, w, h);
        }
        else
        {
            // A move keeps the size and clamps the corner so the frame stays wholly inside the
            // texture.
            Cut.x = Mathf.Clamp(Cut.x + dx, 0, Tex.width - Cut.width);
            Cut.y = Mathf.Clamp(Cut.y + dy, 0, Tex.height - Cut.height);
        }
        ShowFrame();
    }

    private void ShowFrame()
    {
        CutFrame.anchorMin = CutFrame.anchorMax = CutFrame.pivot = new Vector2(0, 0);
        CutFrame.anchoredPosition = new Vector2(Cut.x * Scale.x, Cut.y * Scale.y);
        CutFrame.sizeDelta = new Vector2(Cut.width * Scale.x, Cut.height * Scale.y);
    }

    public Texture2D GetCutTex()
    {
        Texture2D Source = OriginalImage.texture as Texture2D;
        int x0 = Mathf.RoundToInt(Cut.x), y0 = Mathf.RoundToInt(Cut.y);
        // Rounding x and width separately can reach past the edge, so width and height are trimmed
        // to the pixels that remain.
        int w = Mathf.Min(Mathf.RoundToInt(Cut.width), Source.width - x0);
        int h = Mathf.Min(Mathf.RoundToInt(Cut.height), Source.height - y0);
        return ImageTool.CutTexture(Source, x0, y0, w, h);
    }
}
