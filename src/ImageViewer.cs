using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class ImageViewer : MonoBehaviour
{
    private UnityEngine.Events.UnityAction<Texture2D> CallBack = null;
    /// <summary>
    /// 保存图片
    /// </summary>
    public static bool SaveImage(byte[] Bytes, string ImageName)
    {
        try
        {
            ImagePicker _picker = new ImagePicker();
            // The same temporary path is overwritten on each call, and it is deleted only when the
            // gallery save succeeds.
            string Src = Application.persistentDataPath + "/SaveImage.jpg";
            System.IO.File.WriteAllBytes(Src, Bytes);
            if (_picker.SaveImage(Src, ImageName))
            {
                System.IO.File.Delete(Src);
                UguiNoticeBox.Show("The picture has been saved in the album.");
                return true;
            }
            else
            {

                return false;
            }
        }
        catch
        {
            return false;
        }

    }

    public static bool SaveImage(string ImagePath, string ImageName)
    {
        ImagePicker _picker = new ImagePicker();

        if (_picker.SaveImage(ImagePath, ImageName))
        {
            return true;
        }
        else
        {

            return false;
        }
    }


    /// <summary>
    /// 获取图片（手机相册）
    /// </summary>
    public static void GetImageForPhoto(UnityEngine.Events.UnityAction<Texture2D> _CallBack, GameObject GO)
    {
        GameObject ImageViewGo = new GameObject();
        ImageViewGo.AddComponent<ImageViewer>();
        ImageViewGo.name = "ImageView";
        ImageViewGo.GetComponent<ImageViewer>().CallBack = _CallBack;
        ImageViewGo.GetComponent<ImageViewer>().GetImage();




    }

    private void GetImage()
    {
        ImagePicker _picker = new ImagePicker();
        _picker.OpenAlbum(this.gameObject.name, "OpenImagePickerCallBack");
    }

    void OpenImagePickerCallBack(string Result)
    {
        // The native reply is JSON whose fields map onto mCode, Error and Path.
        ImagePicker.ImagePickerResult PickerResult = JsonUtility.FromJson<ImagePicker.ImagePickerResult>(Result);
        switch (PickerResult.mCode)
        {
            case "1":
                StartCoroutine(LoadImage(PickerResult.Path));

                break;
            // The helper object is kept alive, because a later "1" or "-1" reply will arrive at
            // this same method.
            case "2":
                UguiWaitingBox.Show("In Processing...");
                break;
            case "-1":
                UguiMessageBox.Show("Message", "Error");
                UguiWaitingBox.Close();
                Destroy(this.gameObject);
                break;
        }
    }


    IEnumerator LoadImage(string result)
    {
        if (!string.IsNullOrEmpty(result))
        {
            WWW loadtexture = new WWW("file://" + result);
            yield return loadtexture;
            // If loading fails or yields no texture, the callback is not invoked, but the object
            // is still destroyed below.
            if (string.IsNullOrEmpty(loadtexture.error))
            {
                if (loadtexture.texture != null)
                {
                    Texture2D Texture = loadtexture.texture;
                    Texture.filterMode = FilterMode.Trilinear;
                    if (CallBack != null)
                    {
                        CallBack.Invoke(Texture);
                    }

                }
            }

        }
        else
        {
            UguiMessageBox.Show("Message", "Failed to get the picture");
        }
        // Closes any waiting box opened by a "2" reply, whatever the outcome.
        UguiWaitingBox.Close();
        Destroy(this.gameObject);
    }

    /// <summary>
    /// 获取相机图片
    /// </summary>
    public static void GetImageForCamera(UnityEngine.Events.UnityAction<Texture2D> _CallBack)
    {


        GameObject ImageViewGo = new GameObject();
        ImageViewGo.AddComponent<ImageViewer>();

        ImageViewGo.name = "ImageView";
        ImageViewGo.GetComponent<ImageViewer>().CallBack = _CallBack;
        ImageViewGo.GetComponent<ImageViewer>().GetCameraImage();



    }

    private void GetCameraImage()
    {
        ImagePicker _picker = new ImagePicker();
        _picker.OpenCamera(this.gameObject.name, "OpenImagePickerCallBack");
    }
}
