// Stand-in for the Bluetooth label printer (Java class com.standin.bluetooth.Printer, wrapped by BlueToothManage).
// Callbacks go to objectName as BlueToothPrintController expects (JSON of ResultMessage {mCode, deviceName, deviceAddress}):
//   void StartSearch(string objectName)   SeachBlueResult "SeachBlueStart" at once; next frame one "SeachBlueResult"
//     per printer in range (DeviceStandIns.AddPrinter), then "SeachBlueEnd".
//   void CancelSearch(string objectName)  drops a pending search's results, sending "SeachBlueEnd" if one was pending.
//   void Connect(string objectName, string deviceName, string deviceAddress)   ConnPrinterResult "ConnSuccess" when that
//     address is in range and accepts, else "ConnFailed".
//   void Disconnect(string objectName)    closes the link: BlueConnStateResult "DisConn" (to the connected object).
//   bool IsConnected()   int GetPrintState() (DeviceStandIns.PrinterState)
//   bool PrintBitmap(int width, int height, string base64Data, int copies)   base64Data is convertToBMW's 1-bit bitmap
//     (or PNG/JPEG bytes); writes the picture once per copy to DataRoot/device/printed/NNN.png; false when not connected.
using System;
using System.IO;
using UnityEngine;

namespace Plugins.Devices
{
    public class PrinterDevice
    {
        string linkObject, linkName, linkAddress;
        int search;
        bool searching;

        static string Msg(string code, string name = "", string address = "") =>
            DeviceStandIns.Json(new { mCode = code, deviceName = name, deviceAddress = address });

        internal void Forget() { linkObject = linkName = linkAddress = null; searching = false; search++; }

        public void StartSearch(string objectName)
        {
            DeviceStandIns.Send(objectName, "SeachBlueResult", Msg("SeachBlueStart"));
            int id = ++search;
            searching = true;
            DeviceStandIns.Later(() =>
            {
                if (id != search) return;
                searching = false;
                foreach (var p in DeviceStandIns.Printers.ToArray())
                    DeviceStandIns.Send(objectName, "SeachBlueResult", Msg("SeachBlueResult", p.Name, p.Address));
                DeviceStandIns.Send(objectName, "SeachBlueResult", Msg("SeachBlueEnd"));
            });
        }

        public void CancelSearch(string objectName)
        {
            if (!searching) return;
            searching = false;
            search++;
            DeviceStandIns.Send(objectName, "SeachBlueResult", Msg("SeachBlueEnd"));
        }

        public void Connect(string objectName, string deviceName, string deviceAddress)
        {
            var p = DeviceStandIns.Printers.Find(x => x.Address == deviceAddress);
            if (p == null || !p.Accepts)
            {
                DeviceStandIns.Send(objectName, "ConnPrinterResult", Msg("ConnFailed", deviceName, deviceAddress));
                return;
            }
            linkObject = objectName; linkName = p.Name; linkAddress = p.Address;
            DeviceStandIns.Send(objectName, "ConnPrinterResult", Msg("ConnSuccess", p.Name, p.Address));
        }

        public void Disconnect(string objectName)
        {
            if (linkObject == null) return;
            string target = objectName ?? linkObject, name = linkName, address = linkAddress;
            linkObject = linkName = linkAddress = null;
            DeviceStandIns.Send(target, "BlueConnStateResult", Msg("DisConn", name, address));
        }

        public bool IsConnected() => linkObject != null;

        public int GetPrintState() => DeviceStandIns.PrinterState;

        public bool PrintBitmap(int width, int height, string base64Data, int copies)
        {
            if (linkObject == null) return false;
            byte[] data = Convert.FromBase64String(base64Data);
            int rowBytes = width / 8;
            var tex = new Texture2D(Math.Max(width, 1), Math.Max(height, 1));
            if (data.Length == rowBytes * height)
            {
                // convertToBMW: a row per texture row (bottom first), its bytes in reverse order, bit i = pixel 8w+i, 1 = light.
                var px = new Color32[width * height];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        bool light = x >= rowBytes * 8 || ((data[rowBytes * y + rowBytes - 1 - x / 8] >> (x % 8)) & 1) == 1;
                        byte v = light ? (byte)255 : (byte)0;
                        px[y * width + x] = new Color32(v, v, v, 255);
                    }
                tex.SetPixels32(px);
                tex.Apply();
            }
            else if (!tex.LoadImage(data)) return false;
            byte[] png = tex.EncodeToPNG();
            for (int i = 0; i < copies; i++)
            {
                string file = Path.Combine(DeviceStandIns.Dir("printed"), (DeviceStandIns.Printed.Count + 1).ToString("000") + ".png");
                File.WriteAllBytes(file, png);
                DeviceStandIns.Printed.Add(file);
            }
            Debug.Log($"Printer {linkName}: {copies} copies of {tex.width}x{tex.height}");
            return true;
        }
    }
}
