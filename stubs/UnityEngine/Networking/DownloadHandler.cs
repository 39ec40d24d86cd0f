// Stand-in for UnityEngine.Networking.DownloadHandler, DownloadHandlerBuffer and DownloadHandlerScript (chunks arrive on the main thread).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal bool complete;
        public bool isDone => complete;
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => null;
        protected virtual string GetText() { byte[] d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); }
        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
        protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void CompleteContent() { }
        protected virtual float GetProgress() => complete ? 1f : 0f;
        public virtual void Dispose() { }

        internal bool Receive(byte[] data) => ReceiveData(data, data.Length);
        internal void ContentLength(long length) => ReceiveContentLength((int)length);
        internal void Complete() { complete = true; CompleteContent(); }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream buffer = new MemoryStream();
        protected override bool ReceiveData(byte[] data, int dataLength) { buffer.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() => buffer.ToArray();
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        internal readonly int bufferSize;
        public DownloadHandlerScript() { bufferSize = 64 * 1024; }
        public DownloadHandlerScript(byte[] preallocatedBuffer) { bufferSize = preallocatedBuffer.Length; }
    }
}
