// Stand-in plumbing behind WWW and UnityWebRequest: one shared HttpClient, file:// reads, the STANDIN_SERVER rewrite, Unity's error texts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class HttpResult
    {
        public long Code;
        public string Reason = "";
        public string Error;            // network error (refused, time-out, DNS, missing file); null otherwise
        public byte[] Body = Array.Empty<byte>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    internal static class Transport
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        /// <summary>
        /// Every request here is cut off after 30 seconds and reported as "Request timeout".
        /// UnityWebRequest by default sets no timeout of its own.
        /// </summary>
        const int TimeoutSeconds = 30;

        /// <summary>An http(s) URL on another host than StandIn.ServerOverride's goes to that origin, path and query kept.</summary>
        internal static string Rewrite(string url)
        {
            string origin = StandIn.ServerOverride;
            int s = url.IndexOf("://", StringComparison.Ordinal);
            if (string.IsNullOrEmpty(origin) || s < 0) return url;
            string scheme = url.Substring(0, s).ToLowerInvariant();
            if (scheme != "http" && scheme != "https") return url;
            int e = url.IndexOfAny(new[] { '/', '?', '#' }, s + 3);
            string host = e < 0 ? url.Substring(s + 3) : url.Substring(s + 3, e - s - 3);
            string rest = e < 0 ? "/" : url.Substring(e);
            origin = origin.TrimEnd('/');
            int os = origin.IndexOf("://", StringComparison.Ordinal);
            string originHost = os < 0 ? origin : origin.Substring(os + 3);
            return string.Equals(host, originHost, StringComparison.OrdinalIgnoreCase) ? url : origin + rest;
        }

        /// <summary>Runs the request on a Task (the frame loop waits for it). With a chunk callback the body goes there piece by
        /// piece (worker thread) instead of into Body; done gets the result before the request counts as finished.</summary>
        internal static void Start(string url, string method, byte[] body, IDictionary<string, string> headers,
            Action<long> length, Action<byte[]> chunk, int chunkSize, Action<HttpResult> done)
        {
            StandIn.BeginRequest();
            Task.Run(async () =>
            {
                HttpResult r;
                try { r = await Run(url, method, body, headers, length, chunk, chunkSize); }
                catch (Exception ex) { r = new HttpResult { Error = ex.Message }; }
                try { done(r); } finally { StandIn.EndRequest(); }
            });
        }

        static async Task<HttpResult> Run(string url, string method, byte[] body, IDictionary<string, string> headers,
            Action<long> length, Action<byte[]> chunk, int chunkSize)
        {
            var r = new HttpResult();
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = url.Substring(7);
                if (!File.Exists(path)) path = Uri.UnescapeDataString(path);
                if (!File.Exists(path)) { r.Error = "Cannot connect to destination host"; return r; }
                byte[] bytes = File.ReadAllBytes(path);
                r.Code = 200; r.Reason = "OK";
                length?.Invoke(bytes.Length);
                if (chunk != null) chunk(bytes); else r.Body = bytes;
                return r;
            }
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeoutSeconds));
            try
            {
                var req = new HttpRequestMessage(new HttpMethod(method), Rewrite(url));
                if (body != null) req.Content = new ByteArrayContent(body);
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && req.Content != null)
                        {
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                r.Code = (int)resp.StatusCode;
                r.Reason = resp.ReasonPhrase ?? "";
                foreach (var h in resp.Headers) r.Headers[h.Key] = string.Join(", ", h.Value);
                foreach (var h in resp.Content.Headers) r.Headers[h.Key] = string.Join(", ", h.Value);
                if (resp.Content.Headers.ContentLength is long n) length?.Invoke(n);
                using var stream = await resp.Content.ReadAsStreamAsync(cts.Token);
                var ms = new MemoryStream();
                var buf = new byte[Math.Max(1024, chunkSize)];
                int k;
                while ((k = await stream.ReadAsync(buf, 0, buf.Length, cts.Token)) > 0)
                {
                    if (chunk != null) chunk(buf.AsSpan(0, k).ToArray()); else ms.Write(buf, 0, k);
                }
                r.Body = ms.ToArray();
            }
            catch (OperationCanceledException) { r.Error = "Request timeout"; }
            catch (HttpRequestException ex)
            {
                r.Error = ex.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            return r;
        }

        /// <summary>The body as text, in the charset the Content-Type names (UTF-8 when none).</summary>
        internal static string Text(HttpResult r)
        {
            Encoding enc = Encoding.UTF8;
            if (r.Headers.TryGetValue("Content-Type", out string ct))
            {
                int i = ct.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (i >= 0)
                {
                    try { enc = Encoding.GetEncoding(ct.Substring(i + 8).Split(';')[0].Trim().Trim('"')); } catch (ArgumentException) { }
                }
            }
            return enc.GetString(r.Body);
        }
    }
}
