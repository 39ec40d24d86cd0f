// Stand-in for UnityEngine.WWW (legacy HTTP): real requests through the shared transport, file:// reads, Unity's error texts.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        HttpResult result;
        volatile bool done;
        Texture2D tex;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (postData != null && (headers == null || !headers.ContainsKey("Content-Type")))
                headers = new Dictionary<string, string>(headers ?? new Dictionary<string, string>()) { ["Content-Type"] = "application/x-www-form-urlencoded" };
            Transport.Start(url, postData == null ? "GET" : "POST", postData, headers, null, null, 0, cts.Token, r => { result = r; done = true; });
        }

        public override bool keepWaiting => !done;
        public bool isDone => done;
        public string url { get; }
        public float progress => done ? 1f : 0f;

        /// <summary>Null on success; "Cannot connect to destination host", "Request timeout"… or "404 Not Found" for HTTP status >= 400.</summary>
        public string error => !done ? null : result.Error ?? (result.Code >= 400 ? $"{result.Code} {result.Reason}" : null);
        public byte[] bytes => done ? result.Body : Array.Empty<byte>();
        public string text => done ? Transport.Text(result) : "";
        public Dictionary<string, string> responseHeaders => done ? result.Headers : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The body decoded as PNG/JPEG (null when it is not an image).</summary>
        public Texture2D texture
        {
            get
            {
                if (!done) return null;
                if (tex == null)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(result.Body)) tex = t;
                }
                return tex;
            }
        }
        public Texture2D textureNonReadable => texture;
        public AssetBundle assetBundle => done ? AssetBundle.LoadFromMemory(result.Body) : null;

        public void Dispose() { if (!done) cts.Cancel(); }
    }
}
