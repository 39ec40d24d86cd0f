// Stand-in for the native image picker and gallery (Java class com.ralbenix.ImagePicker.ImagePicker, called by src/ImagePicker.cs).
//   void OpenImagePicker(string objectName, string callbackName, string pickerType)   pickerType "Album" | "Camera"
//     takes DeviceStandIns.NextPickedFile, copies it to DataRoot/device/picked/<n>_<name> and sends callbackName
//     {"mCode":"1","Error":"","Path":"<copy>"} (ImageViewer.OpenImagePickerCallBack); no file: {"mCode":"-1","Error":"No picture","Path":""}.
//   bool SaveImageGallery(string path, string fileName, string album)   copies to DataRoot/device/gallery/<fileName>
//     (+ the source's extension when fileName has none); false when path does not exist.
using System.IO;

namespace Plugins.Devices
{
    public class ImagePickerDevice
    {
        int picks;

        public void OpenImagePicker(string objectName, string callbackName, string pickerType)
        {
            string file = DeviceStandIns.NextPickedFile;
            DeviceStandIns.NextPickedFile = null;
            object result = new { mCode = "-1", Error = "No picture", Path = "" };
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
                result = new { mCode = "1", Error = "", Path = DeviceStandIns.CopyInto("picked", file, ++picks + "_" + Path.GetFileName(file)) };
            DeviceStandIns.Send(objectName, callbackName, DeviceStandIns.Json(result));
        }

        public bool SaveImageGallery(string path, string fileName, string album)
        {
            if (!File.Exists(path)) return false;
            if (!Path.HasExtension(fileName)) fileName += Path.GetExtension(path);
            DeviceStandIns.Gallery.Add(DeviceStandIns.CopyInto("gallery", path, fileName));
            return true;
        }
    }
}
