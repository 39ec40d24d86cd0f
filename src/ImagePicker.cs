/*
 * Calls static methods on an Android Java class to open a camera or album picker and to save an
 * image to the gallery. Picker results arrive later as a Unity message sent to the GameObject and
 * method names passed in. The Java class is created only on Android, so on other platforms jc
 * stays null.
 */
using UnityEngine;

public class ImagePicker
{
    AndroidJavaClass jc;
    public ImagePicker()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            jc = new AndroidJavaClass("com.ralbenix.ImagePicker.ImagePicker");
        }
    }

    public void OpenCamera(string ObjectName, string CallBackName)
    {


        // The enum name is sent as a string, "Camera" here and "Album" in OpenAlbum.
        jc.CallStatic("OpenImagePicker", ObjectName, CallBackName, PickerType.Camera.ToString());
    }

    public void OpenAlbum(string ObjectName, string CallBackName)
    {

        jc.CallStatic("OpenImagePicker", ObjectName, CallBackName, PickerType.Album.ToString());
    }

    public enum PickerType
    {
        Camera,
        Album
    }
    public class ImagePickerResult
    {

        public string mCode;
        public string Error;
        public string Path;
    }


    public bool SaveImage(string filePath, string fileName)
    {
        return jc.CallStatic<bool>("SaveImageGallery", filePath,fileName,"TileWorld");
    }
}
