// Stand-in for UnityEngine.WWW (legacy HTTP): real requests through the shared transport, file:// reads, Unity's error texts.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        HttpResult result;
        volatile bool done;
        Texture2D tex;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Transport.Start(url, postData == null ? "GET" : "POST", postData, headers, null, null, 0, r => { result = r; done = true; });
        }

        public override bool keepWaiting => !done;
        public bool isDone => done;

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

        /// <summary>Nothing to release: scripts dispose of a WWW after waiting for it, and the frame loop waits for every request.</summary>
        public void Dispose() { }
    }
}
