/*
 * Opens a camera view that scans for QR codes. Show starts the default camera and the IScan
 * coroutine. Every 0.2 s, IScan flips the current frame top-down through GetLuminance and hands it
 * to a ZXing reader limited to QR codes. On the first decoded code, the view stops the camera,
 * destroys itself and passes the text to the callback. Closing by hand stops both without calling
 * back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZXing;

/// <summary>
/// 二维码扫描: reads the camera's pictures, calls back with the first QR code's text and closes.
/// </summary>
public class QRViewer : MonoBehaviour
{
    public RawImage CameraImage;
    public Button CloseButton;
    private WebCamTexture CamTexture;
    private UnityAction<string> CallBack;

    public static void Show(UnityAction<string> callback)
    {
        GameObject go = Instantiate(Resources.Load("QRViewer")) as GameObject;
        go.name = "QRViewer";
        QRViewer view = go.GetComponent<QRViewer>();
        view.CallBack = callback;
        // A WebCamTexture made with no arguments uses the device's default camera.
        view.CamTexture = new WebCamTexture();
        view.CameraImage.texture = view.CamTexture;
        view.CamTexture.Play();
        view.StartCoroutine(view.IScan());
    }

    void Awake()
    {
        CloseButton.onClick.AddListener(Close_Click);
    }

    IEnumerator IScan()
    {
        BarcodeReaderGeneric reader = new BarcodeReaderGeneric();
        reader.Options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };
        reader.Options.TryHarder = true;
        while (true)
        {
            yield return new WaitForSeconds(0.2f);
            // The camera gives 16 x 16 until its first picture.
            if (CamTexture.isPlaying && CamTexture.width > 16)
            {
                Result result = reader.Decode(GetLuminance(CamTexture.GetPixels32(), CamTexture.width, CamTexture.height));
                if (result != null)
                {
                    // Closing first stops the coroutine and the camera, and yield break ends this
                    // loop, so the callback runs only once.
                    Close_Click();
                    CallBack(result.Text);
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// The picture as RGBA rows from the top, as ZXing reads them (a texture's rows start at the bottom).
    /// </summary>
    private LuminanceSource GetLuminance(Color32[] pixels, int width, int height)
    {
        // Four bytes per pixel match the RGBA32 format given to RGBLuminanceSource, so a 640 x 480
        // frame takes 1,228,800 bytes.
        byte[] bytes = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Row y from the top is texture row height - 1 - y, so for height 480, y = 0 reads
                // texture row 479.
                Color32 c = pixels[(height - 1 - y) * width + x];
                int i = (y * width + x) * 4;
                bytes[i] = c.r;
                bytes[i + 1] = c.g;
                bytes[i + 2] = c.b;
                bytes[i + 3] = c.a;
            }
        }
        return new RGBLuminanceSource(bytes, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
    }

    public void Close_Click()
    {
        StopAllCoroutines();
        CamTexture.Stop();
        Destroy(gameObject);
    }
}
