// Stand-in for UnityEngine.Networking.DownloadHandler and DownloadHandlerScript (chunks arrive on the main thread).

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        protected internal virtual bool ReceiveData(byte[] data, int dataLength) => true;
        protected internal virtual void ReceiveContentLength(int contentLength) { }
        protected internal virtual void CompleteContent() { }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        internal readonly int bufferSize;
        /// <summary>
        /// Only the length is kept. Chunks arrive in fresh arrays, not in this buffer as in Unity.
        /// </summary>
        public DownloadHandlerScript(byte[] preallocatedBuffer) { bufferSize = preallocatedBuffer.Length; }
    }
}
