using System.IO;
using UnityEngine;

/// <summary>
/// 图片工具: files and textures to Texture2D / Sprite, zoom and resample
/// </summary>
public static class ImageTool
{
    /// <summary>
    /// The picture of the file as a sprite (markNonReadable as Texture2D.LoadImage).
    /// </summary>
    public static Sprite LoadSpritByPath(string path, bool markNonReadable)
    {
        Texture2D texture = LoadTexture2DByPath(path, markNonReadable);
        return texture == null ? null : CreatSprite(texture);
    }

    public static Sprite LoadSpritSelfZoomByPath(string path, int width, int height, bool keepAspect, bool enlarge, bool mipChain)
    {
        Texture2D texture = LoadTexture2DByPath(path);
        return texture == null ? null : LoadSpritSelfZoomByPath(texture, width, height, keepAspect, enlarge, mipChain);
    }

    public static Sprite LoadSpritSelfZoomByPath(Texture2D texture, int width, int height)
    {
        return LoadSpritSelfZoomByPath(texture, width, height, true, true, false);
    }

    /// <summary>
    /// Zooms the picture into width x height: keeping its aspect (fitted inside) or stretched; a smaller
    /// picture is enlarged only when enlarge is set.
    /// </summary>
    public static Sprite LoadSpritSelfZoomByPath(Texture2D texture, int width, int height, bool keepAspect, bool enlarge, bool mipChain)
    {
        float scaleX = (float)width / texture.width;
        float scaleY = (float)height / texture.height;
        if (keepAspect)
        {
            scaleX = scaleY = Mathf.Min(scaleX, scaleY);
        }
        if (!enlarge)
        {
            scaleX = Mathf.Min(scaleX, 1f);
            scaleY = Mathf.Min(scaleY, 1f);
        }
        int w = Mathf.Max(1, Mathf.RoundToInt(texture.width * scaleX));
        int h = Mathf.Max(1, Mathf.RoundToInt(texture.height * scaleY));
        return CreatSprite(ZoomTextureByTexture(texture, w, h, mipChain, false));
    }

    /// <summary>
    /// The picture of the file, or null when there is none.
    /// </summary>
    public static Texture2D LoadTexture2DByPath(string path)
    {
        return LoadTexture2DByPath(path, false);
    }

    public static Texture2D LoadTexture2DByPath(string path, bool markNonReadable)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(path), markNonReadable);
        return texture;
    }

    public static Sprite CreatSprite(Texture2D texture)
    {
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Resamples the picture (bilinear) to width x height.
    /// </summary>
    public static Texture2D ZoomTextureByTexture(Texture2D texture, int width, int height, bool mipChain, bool markNonReadable)
    {
        Color32[] source = texture.GetPixels32();
        Color32[] pixels = new Color32[width * height];
        int sw = texture.width, sh = texture.height;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                pixels[y * width + x] = Bilinear(source, sw, sh, (x + 0.5f) * sw / width - 0.5f, (y + 0.5f) * sh / height - 0.5f);
            }
        }
        Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, mipChain);
        result.SetPixels32(pixels);
        result.Apply(mipChain, markNonReadable);
        return result;
    }

    /// <summary>
    /// The colour at (x, y) of the pixels (row by row from the bottom), between the four nearest; clamped at the edges.
    /// </summary>
    internal static Color32 Bilinear(Color32[] pixels, int width, int height, float x, float y)
    {
        x = Mathf.Clamp(x, 0, width - 1);
        y = Mathf.Clamp(y, 0, height - 1);
        int x0 = (int)x, y0 = (int)y;
        int x1 = Mathf.Min(x0 + 1, width - 1), y1 = Mathf.Min(y0 + 1, height - 1);
        float tx = x - x0, ty = y - y0;
        Color32 c00 = pixels[y0 * width + x0], c10 = pixels[y0 * width + x1], c01 = pixels[y1 * width + x0], c11 = pixels[y1 * width + x1];
        return new Color32(Lerp(c00.r, c10.r, c01.r, c11.r, tx, ty), Lerp(c00.g, c10.g, c01.g, c11.g, tx, ty),
            Lerp(c00.b, c10.b, c01.b, c11.b, tx, ty), Lerp(c00.a, c10.a, c01.a, c11.a, tx, ty));
    }

    static byte Lerp(byte c00, byte c10, byte c01, byte c11, float tx, float ty)
    {
        float bottom = c00 + (c10 - c00) * tx;
        float top = c01 + (c11 - c01) * tx;
        return (byte)(bottom + (top - bottom) * ty + 0.5f);
    }

    /// <summary>
    /// The w x h part of the picture from (x0, y0) (pixels from the bottom left); what lies outside the picture is white.
    /// </summary>
    internal static Texture2D CutTexture(Texture2D texture, int x0, int y0, int w, int h)
    {
        Color32[] source = texture.GetPixels32();
        Color32[] part = new Color32[w * h];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                int sx = x0 + x, sy = y0 + y;
                bool inside = sx >= 0 && sy >= 0 && sx < texture.width && sy < texture.height;
                part[y * w + x] = inside ? source[sy * texture.width + sx] : new Color32(255, 255, 255, 255);
            }
        }
        Texture2D result = new Texture2D(w, h, TextureFormat.RGB24, false);
        result.SetPixels32(part);
        result.Apply();
        return result;
    }

    /// <summary>
    /// A readable copy of the texture.
    /// </summary>
    public static Texture2D ApplyTextureByTexture(Texture2D texture)
    {
        Texture2D copy = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
        copy.SetPixels32(texture.GetPixels32());
        copy.Apply();
        return copy;
    }
}
