using System.Collections.Generic;
using UnityEngine;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

/// <summary>
/// 二维码工具: QR codes as textures, black on white
/// </summary>
public static class QRTool
{
    /// <summary>
    /// For the screen: margin adds the standard quiet zone of 4 modules.
    /// </summary>
    public static Texture2D CreatQRTextureForString(string text, bool margin)
    {
        return CreatQRTexture(text, margin ? 4 : 0, ErrorCorrectionLevel.M);
    }

    /// <summary>
    /// For print labels: highCorrection uses level H, so a scuffed label still reads.
    /// </summary>
    public static Texture2D CreatQRTextureForString(string text, bool margin, bool highCorrection)
    {
        return CreatQRTexture(text, margin ? 4 : 0, highCorrection ? ErrorCorrectionLevel.H : ErrorCorrectionLevel.M);
    }

    /// <summary>
    /// With a quiet zone of that many modules.
    /// </summary>
    public static Texture2D CreatQRTextureForString(string text, int margin)
    {
        return CreatQRTexture(text, margin, ErrorCorrectionLevel.M);
    }

    static Texture2D CreatQRTexture(string text, int margin, ErrorCorrectionLevel level)
    {
        Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>
        {
            { EncodeHintType.CHARACTER_SET, "UTF-8" },
            { EncodeHintType.MARGIN, margin },
            { EncodeHintType.ERROR_CORRECTION, level }
        };
        // One pixel per module from ZXing, then each module drawn as a square of scale pixels.
        BitMatrix matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 0, 0, hints);
        int scale = Mathf.Max(1, 256 / matrix.Width);
        int size = matrix.Width * scale;
        Color32[] pixels = new Color32[size * size];
        Color32 black = new Color32(0, 0, 0, 255), white = new Color32(255, 255, 255, 255);
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Texture rows go bottom-up, matrix rows top-down.
                pixels[(size - 1 - y) * size + x] = matrix[x / scale, y / scale] ? black : white;
            }
        }
        Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
        texture.SetPixels32(pixels);
        texture.Apply();
        return texture;
    }
}
