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
        public override float progress => webRequest.downloadProgress;
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Main-thread work queued by the worker: content length, chunks, in arrival order.
        readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        HttpResult result;
        volatile bool finished;
        bool started, delivered, aborted;
        long received, expected = -1;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public bool chunkedTransfer { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out string v) ? v : null;

        [Obsolete("Use SendWebRequest")]
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (started) throw new InvalidOperationException("UnityWebRequest has already been sent; its state cannot be changed");
            started = true;
            var handler = downloadHandler;
            int size = handler is DownloadHandlerScript s ? s.bufferSize : 64 * 1024;
            Transport.Start(url, method, null, requestHeaders,
                n => pending.Enqueue(() => { expected = n; handler?.ContentLength(n); }),
                chunk => pending.Enqueue(() => Deliver(handler, chunk)),
                size, cts.Token, r => { result = r; finished = true; });
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        void Deliver(DownloadHandler handler, byte[] chunk)
        {
            if (aborted) return;
            received += chunk.Length;
            if (handler != null && !handler.Receive(chunk)) aborted = true;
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
                    downloadHandler?.Complete();
                }
                return true;
            }
        }

        public bool isNetworkError => isDone && result.Error != null;
        public bool isHttpError => isDone && result.Error == null && result.Code >= 400;
        public bool isError => isNetworkError;
        // Unity 5.x: only system errors; an HTTP error code (404, 416…) is not one, it is read from responseCode.
        public string error => !isDone ? null : result.Error;
        public long responseCode => isDone ? result.Code : -1;
        public ulong downloadedBytes => (ulong)received;
        public float downloadProgress => isDone ? 1f : expected > 0 ? (float)received / expected : 0f;

        public string GetResponseHeader(string name) => isDone && result.Headers.TryGetValue(name, out string v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => isDone ? result.Headers : null;

        public void Abort() { aborted = true; cts.Cancel(); }

        public void Dispose()
        {
            if (!finished) Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
        }
    }
}
