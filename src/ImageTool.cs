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
            float fy = Mathf.Clamp((y + 0.5f) * sh / height - 0.5f, 0, sh - 1);
            int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, sh - 1);
            for (int x = 0; x < width; x++)
            {
                float fx = Mathf.Clamp((x + 0.5f) * sw / width - 0.5f, 0, sw - 1);
                int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, sw - 1);
                Color32 bottom = Lerp(source[y0 * sw + x0], source[y0 * sw + x1], fx - x0);
                Color32 top = Lerp(source[y1 * sw + x0], source[y1 * sw + x1], fx - x0);
                pixels[y * width + x] = Lerp(bottom, top, fy - y0);
            }
        }
        Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, mipChain);
        result.SetPixels32(pixels);
        result.Apply(mipChain, markNonReadable);
        return result;
    }

    static Color32 Lerp(Color32 a, Color32 b, float t)
    {
        return new Color32((byte)(a.r + (b.r - a.r) * t + 0.5f), (byte)(a.g + (b.g - a.g) * t + 0.5f), (byte)(a.b + (b.b - a.b) * t + 0.5f), (byte)(a.a + (b.a - a.a) * t + 0.5f));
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
