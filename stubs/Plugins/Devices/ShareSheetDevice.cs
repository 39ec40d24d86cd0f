// Stand-in for the share sheet (Java class com.standin.share.ShareSheet, used by ShareController).
//   void Share(string kind, string text, string imagePath, string extra)   writes DataRoot/device/shared/<n>.txt
//     (lines: kind, text, image, extra), copies the image (when it exists) to shared/<n><ext>, and appends a
//     DeviceStandIns.ShareRecord to DeviceStandIns.Shared.
using System.IO;

namespace Plugins.Devices
{
    public class ShareSheetDevice
    {
        public void Share(string kind, string text, string imagePath, string extra)
        {
            int n = DeviceStandIns.Shared.Count + 1;
            string copy = "";
            if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
                copy = DeviceStandIns.CopyInto("shared", imagePath, n + Path.GetExtension(imagePath));
            File.WriteAllLines(Path.Combine(DeviceStandIns.Dir("shared"), n + ".txt"), new[] { kind, text, copy, extra });
            DeviceStandIns.Shared.Add(new DeviceStandIns.ShareRecord { Kind = kind, Text = text, ImagePath = copy, Extra = extra });
            UnityEngine.Debug.Log($"Share sheet: {kind} {text} {copy} {extra}");
        }
    }
}
