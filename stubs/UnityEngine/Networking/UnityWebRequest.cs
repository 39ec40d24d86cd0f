// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation: real HTTP, download-handler chunks delivered on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest
    {
        public const string kHttpVerbGET = "GET";

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Main-thread work queued by the worker: content length, chunks, in arrival order.
        readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();
        readonly string url, method;
        HttpResult result;
        volatile bool finished;
        bool started, delivered, aborted;

        public DownloadHandler downloadHandler { get; set; }
        public bool chunkedTransfer { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        public UnityWebRequestAsyncOperation Send()
        {
            if (started) throw new InvalidOperationException("UnityWebRequest has already been sent; its state cannot be changed");
            started = true;
            var handler = downloadHandler;
            int size = handler is DownloadHandlerScript s ? s.bufferSize : 64 * 1024;
            Transport.Start(url, method, null, requestHeaders,
                n => pending.Enqueue(() => handler?.ReceiveContentLength((int)n)),
                chunk => pending.Enqueue(() => Deliver(handler, chunk)),
                size, r => { result = r; finished = true; });
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        void Deliver(DownloadHandler handler, byte[] chunk)
        {
            if (aborted) return;
            if (handler != null && !handler.ReceiveData(chunk, chunk.Length)) aborted = true;
        }

        /// <summary>True once the worker finished and its chunks were handed to the download handler (here, on the main thread).</summary>
        public bool isDone
        {
            get
            {
                if (!finished) return false;
                if (!delivered)
                {
                    delivered = true;
                    while (pending.TryDequeue(out Action a))
                    {
                        try { a(); } catch (Exception e) { aborted = true; Debug.LogException(e); }
                    }
                    if (aborted && result.Error == null) result.Error = "Request aborted";
                    // As in Unity, only a request that received all its data completes its content.
                    if (result.Error == null) downloadHandler?.CompleteContent();
                }
                return true;
            }
        }

        // Unity 5.x: only system errors; an HTTP error code (404, 416…) is not one, it is read from responseCode.
        public string error => !isDone ? null : result.Error;
        public long responseCode => isDone ? result.Code : -1;

        /// <summary>Unity frees the request's native buffers here; the stand-in holds none.</summary>
        public void Dispose() { }
    }
}
