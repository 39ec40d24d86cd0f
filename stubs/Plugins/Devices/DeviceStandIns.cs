// Stand-in for the phone's native plugins: registers the device stand-ins as Java classes and holds their host input and records.
// API of each device: /work/coord/devices-api.md (and the comment at the top of each file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Plugins.Devices
{
    public static class DeviceStandIns
    {
        public sealed class ShareRecord { public string Kind, Text, ImagePath, Extra; }
        internal sealed class Printer { public string Name, Address; public bool Accepts; }

        /// <summary>Host input: the file the next image pick returns (taken by the pick), the next spoken sentence,
        /// the printers in range and the printer's state (0 ready, -1 paper out, -2 cover open, -3 fault).</summary>
        public static string NextPickedFile;
        public static string NextSentence;
        public static int PrinterState;
        internal static readonly List<Printer> Printers = new List<Printer>();

        /// <summary>Records: gallery copies, printed PNGs, shared items (in order).</summary>
        public static readonly List<string> Gallery = new List<string>();
        public static readonly List<string> Printed = new List<string>();
        public static readonly List<ShareRecord> Shared = new List<ShareRecord>();

        static readonly List<(int frame, Action action)> later = new List<(int, Action)>();
        static PrinterDevice printer;

        /// <summary>Registers every device class (again, if called again) and clears the device state; StandIn.Reset clears it too.</summary>
        public static void Register()
        {
            var picker = new ImagePickerDevice();
            printer = new PrinterDevice();
            var speech = new SpeechDevice();
            var share = new ShareSheetDevice();
            StandIn.RegisterJavaClass("com.ralbenix.ImagePicker.ImagePicker", () => picker);
            StandIn.RegisterJavaClass("com.standin.bluetooth.Printer", () => printer);
            StandIn.RegisterJavaClass("com.standin.speech.Recognizer", () => speech);
            StandIn.RegisterJavaClass("com.standin.share.ShareSheet", () => share);
            StandIn.Tweens -= Pump;
            StandIn.Tweens += Pump;
            StandIn.OnReset -= Clear;
            StandIn.OnReset += Clear;
            Clear();
        }

        static void Clear()
        {
            NextPickedFile = NextSentence = null;
            PrinterState = 0;
            Printers.Clear(); Gallery.Clear(); Printed.Clear(); Shared.Clear(); later.Clear();
            printer?.Forget();
        }

        public static void AddPrinter(string name, string address, bool accepts = true) =>
            Printers.Add(new Printer { Name = name, Address = address, Accepts = accepts });

        /// <summary>The printer link breaks: the connected object gets BlueConnStateResult DisConn.</summary>
        public static void DropPrinterConnection() => printer?.Disconnect(null);

        // ---- helpers for the devices ----
        /// <summary>Runs the action during the next frame (StandIn.Tweens), as a native callback arriving later would.</summary>
        internal static void Later(Action action) => later.Add((Time.frameCount, action));

        static void Pump()
        {
            foreach (var l in later.ToArray())
            {
                if (l.frame >= Time.frameCount) continue;
                later.Remove(l);
                l.action();
            }
        }

        /// <summary>UnitySendMessage(objectName, method, message).</summary>
        internal static void Send(string objectName, string method, string message)
        {
            var go = GameObject.Find(objectName);
            if (go == null) Debug.LogWarning($"SendMessage: object {objectName} not found!");
            else go.SendMessage(method, message);
        }

        static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        internal static string Json(object value) => JsonSerializer.Serialize(value, json);

        /// <summary>DataRoot/device/sub, created on demand.</summary>
        internal static string Dir(string sub) => StandIn.DataDir(Path.Combine("device", sub));

        /// <summary>Copies a file into a device folder under the given name; returns the copy's path.</summary>
        internal static string CopyInto(string sub, string source, string name)
        {
            string dest = Path.Combine(Dir(sub), name);
            File.Copy(source, dest, true);
            return dest;
        }
    }
}
