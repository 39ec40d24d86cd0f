/*
 * Lets the user mark a quadrilateral on a picture with four corner handles and straightens it into
 * a rectangle. Corners are kept in texture pixels and drawn through Scale, the ratio of the shown
 * rect to the texture. Dragging moves each selected corner, clamped to the picture. Confirm builds
 * a projective map from the unit square onto the quadrilateral and samples the source bilinearly
 * into a new texture. It then loads that texture through SetOriginalImage, which resets the
 * corners to its edges.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 图片矫正：拖动四个角点（选中的角点 Toggle），确认后把四边形透视变换为矩形
/// </summary>
public class TransformImageMask : MonoBehaviour, IDragHandler
{
    public RawImage OriginalImage;
    /// <summary>
    /// 角点：左下、右下、右上、左上
    /// </summary>
    public Toggle BottomLeft;
    public Toggle BottomRight;
    public Toggle TopRight;
    public Toggle TopLeft;
    /// <summary>
    /// SetOriginalImage refuses pictures narrower or shorter than this many pixels.
    /// </summary>
    private const int MinSize = 100;
    /// <summary>
    /// The order matches Handles(), counting from the texture's bottom-left in pixels.
    /// </summary>
    private Vector2[] Corners = new Vector2[4];
    private Vector2 Scale = new Vector2(1, 1);

    /// <summary>
    /// KeepCorners 为 true 且图片大小不变时保留上次的角点
    /// </summary>
    public bool SetOriginalImage(Texture2D texture, bool KeepCorners)
    {
        if (texture == null || texture.width < MinSize || texture.height < MinSize)
        {
            return false;
        }
        // This is checked before the texture is replaced, because it compares against the previous
        // picture.
        bool SameSize = OriginalImage.texture != null && OriginalImage.texture.width == texture.width && OriginalImage.texture.height == texture.height;
        OriginalImage.texture = texture;
        Rect Shown = OriginalImage.GetComponent<RectTransform>().rect;
        // A shown rect with no width or height yet falls back to a scale of 1 on that axis.
        Scale = new Vector2(Shown.width > 0 ? Shown.width / texture.width : 1, Shown.height > 0 ? Shown.height / texture.height : 1);
        if (!(KeepCorners && SameSize))
        {
            Corners = new Vector2[] { new Vector2(0, 0), new Vector2(texture.width, 0), new Vector2(texture.width, texture.height), new Vector2(0, texture.height) };
        }
        foreach (Toggle Handle in Handles())
        {
            // Parenting the handles to the image lets the (0,0) anchors in ShowCorners refer to
            // the image's lower-left corner.
            Handle.transform.SetParent(OriginalImage.transform, false);
        }
        ShowCorners();
        return true;
    }

    private Toggle[] Handles()
    {
        return new Toggle[] { BottomLeft, BottomRight, TopRight, TopLeft };
    }

    public void OnDrag(PointerEventData eventData)
    {
        Texture Tex = OriginalImage.texture;
        Toggle[] All = Handles();
        for (int i = 0; i < 4 && Tex != null; i++)
        {
            if (All[i].isOn)
            {
                // The screen delta is divided by Scale to become texture pixels. Every selected
                // handle moves, so several corners can be dragged together.
                Corners[i] = new Vector2(Mathf.Clamp(Corners[i].x + eventData.delta.x / Scale.x, 0, Tex.width), Mathf.Clamp(Corners[i].y + eventData.delta.y / Scale.y, 0, Tex.height));
            }
        }
        ShowCorners();
    }

    private void ShowCorners()
    {
        Toggle[] All = Handles();
        for (int i = 0; i < 4; i++)
        {
            RectTransform RT = All[i].GetComponent<RectTransform>();
            RT.anchorMin = RT.anchorMax = new Vector2(0, 0);
            RT.anchoredPosition = new Vector2(Corners[i].x * Scale.x, Corners[i].y * Scale.y);
        }
    }

    /// <summary>
    /// 确认矫正：OriginalImage.texture 换成矫正后的图片
    /// </summary>
    public void Confirm()
    {
        Texture2D Source = OriginalImage.texture as Texture2D;
        if (Source == null)
        {
            return;
        }
        Vector2 p0 = Corners[0], p1 = Corners[1], p2 = Corners[2], p3 = Corners[3];
        // The output width is the longer of the bottom and top edges, and the height the longer of
        // the two sides. Edges of 300 and 280 give w = 300.
        int w = Mathf.Max(1, Mathf.RoundToInt(Mathf.Max((p1 - p0).magnitude, (p2 - p3).magnitude)));
        int h = Mathf.Max(1, Mathf.RoundToInt(Mathf.Max((p3 - p0).magnitude, (p2 - p1).magnitude)));

        // 单位正方形到四边形的单应矩阵：(0,0)->p0 (1,0)->p1 (1,1)->p2 (0,1)->p3
        float sx = p0.x - p1.x + p2.x - p3.x, sy = p0.y - p1.y + p2.y - p3.y;
        float dx1 = p1.x - p2.x, dx2 = p3.x - p2.x, dy1 = p1.y - p2.y, dy2 = p3.y - p2.y;
        float den = dx1 * dy2 - dx2 * dy1;
        // A zero den sets g and k to 0, so the map below then has no perspective term.
        float g = den == 0 ? 0 : (sx * dy2 - dx2 * sy) / den;
        float k = den == 0 ? 0 : (dx1 * sy - sx * dy1) / den;
        float a = p1.x - p0.x + g * p1.x, b = p3.x - p0.x + k * p3.x, c = p0.x;
        float d = p1.y - p0.y + g * p1.y, e = p3.y - p0.y + k * p3.y, f = p0.y;

        Color32[] From = Source.GetPixels32();
        Color32[] To = new Color32[w * h];
        for (int y = 0; y < h; y++)
        {
            // Sampling at pixel centres makes v run from 0.5 / h to 1 - 0.5 / h.
            float v = (y + 0.5f) / h;
            for (int x = 0; x < w; x++)
            {
                float u = (x + 0.5f) / w;
                float z = g * u + k * v + 1;
                // Dividing by z applies the perspective. Then 0.5 is subtracted from each mapped
                // coordinate before Bilinear samples From.
                To[y * w + x] = ImageTool.Bilinear(From, Source.width, Source.height, (a * u + b * v + c) / z - 0.5f, (d * u + e * v + f) / z - 0.5f);
            }
        }
        Texture2D Result = new Texture2D(w, h, TextureFormat.RGB24, false);
        Result.SetPixels32(To);
        Result.Apply();
        // Passing false resets the corners to the new picture's edges, and its new size recomputes
        // Scale.
        SetOriginalImage(Result, false);
    }
}
