// Stands in for the vendor's back end: an HttpListener on 127.0.0.1 that answers the app's POST actions and serves the brand's files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Server
{
    public partial class BackEnd
    {
        /// <summary>The host written into data (manifest urls, share and order links); the app's transport sends it here.</summary>
        public const string VendorUrl = "https://app.vendor.example";

        public string DataFolder { get; private set; }
        public string Origin { get; private set; }
        public int Port { get; private set; }

        // settings of version_ncheck (data/settings.xml); ForceUpdate null leaves the attribute out
        public string ServerVersion, UpdateLink, UpdateNotes, ForceUpdate;

        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly Dictionary<string, (string Name, string Invite)> Brands = new Dictionary<string, (string, string)>();
        public readonly List<Customer> Customers = new List<Customer>();
        public readonly List<Favorite> Favorites = new List<Favorite>();
        public readonly List<Order> Orders = new List<Order>();
        public readonly List<Share> Shares = new List<Share>();
        public readonly List<SmsRecord> Sms = new List<SmsRecord>();
        /// <summary>The last SMS code sent to each phone number (tel as typed, without the country code).</summary>
        public readonly Dictionary<string, string> SentSms = new Dictionary<string, string>();
        /// <summary>The digits of the captcha shown for "name:&lt;user&gt;" or "tel:&lt;code&gt;-&lt;tel&gt;".</summary>
        public readonly Dictionary<string, string> Captchas = new Dictionary<string, string>();
        public readonly Dictionary<string, int> ProductUses = new Dictionary<string, int>();
        public readonly Dictionary<string, int> SceneUses = new Dictionary<string, int>();
        public readonly List<AddressRequest> AddressRequests = new List<AddressRequest>();
        /// <summary>"METHOD path a=action" of each request, in order.</summary>
        public readonly List<string> Requests = new List<string>();

        readonly Random rnd = new Random();
        readonly object gate = new object();
        HttpListener listener;
        Thread loop;

        public static BackEnd Start(string dataFolder, int port = 0)
        {
            var be = new BackEnd { DataFolder = Path.GetFullPath(dataFolder) };
            be.Load();
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add($"http://127.0.0.1:{p}/");
                try { l.Start(); }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { continue; }
                be.listener = l;
                be.Port = p;
                be.Origin = $"http://127.0.0.1:{p}";
                break;
            }
            be.loop = new Thread(be.Serve) { IsBackground = true, Name = "server stand-in" };
            be.loop.Start();
            return be;
        }

        static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch (ObjectDisposedException) { }
            loop?.Join(2000);
        }

        void Load()
        {
            var s = XElement.Load(DataPath("settings.xml"));
            ServerVersion = (string)s.Attribute("version");
            UpdateLink = (string)s.Attribute("link");
            UpdateNotes = (string)s.Attribute("content") ?? "";
            ForceUpdate = (string)s.Attribute("force");
            foreach (var b in XElement.Load(DataPath("brands.xml")).Elements("brand"))
                Brands[(string)b.Attribute("id")] = ((string)b.Attribute("name"), (string)b.Attribute("invite"));
            foreach (var sc in XElement.Load(DataPath("scenes.xml")).Elements("scene"))
                SceneUses[(string)sc.Attribute("id")] = int.Parse((string)sc.Attribute("usenum") ?? "0");
            var state = XElement.Load(DataPath("state.xml"));
            string A(XElement e, string n) => (string)e.Attribute(n) ?? "";
            foreach (var e in state.Elements("user"))
                Users[A(e, "name")] = new User
                {
                    Name = A(e, "name"), Password = A(e, "password"), Role = A(e, "role"), Brand = A(e, "brand"), Nickname = A(e, "nickname"),
                    CountryCode = A(e, "coutrycode"), Tel = A(e, "tel"), Sex = A(e, "sex"), Expiry = A(e, "expiry"), Permissions = A(e, "permissions"),
                };
            foreach (var e in state.Elements("customer"))
                Customers.Add(new Customer { User = A(e, "user"), Name = A(e, "name"), Tel = A(e, "tel"), Address = A(e, "address") });
            foreach (var e in state.Elements("favorite"))
                Favorites.Add(new Favorite { Id = (Favorites.Count + 1).ToString(), User = A(e, "user"), Brand = A(e, "brand"), ProId = A(e, "proid") });
            foreach (var e in state.Elements("order"))
            {
                var o = new Order
                {
                    Id = A(e, "id"), User = A(e, "user"), OrderId = A(e, "orderid"), Time = A(e, "time"), Pro = A(e, "pro"), Other = A(e, "other"),
                    Total = A(e, "total"), Paid = A(e, "paid"), State = A(e, "state"), Shipping = A(e, "shipping"), Remaks = A(e, "remaks"),
                    SName = A(e, "sname"), STel = A(e, "stel"), SAddress = A(e, "saddress"),
                };
                string dir = DataPath("orders", o.Id);
                if (File.Exists(Path.Combine(dir, "post.jpg"))) o.PostFile = Path.Combine(dir, "post.jpg");
                if (File.Exists(Path.Combine(dir, "paving.xml"))) o.PavingFile = Path.Combine(dir, "paving.xml");
                Orders.Add(o);
            }
        }

        string DataPath(params string[] parts) => Path.Combine(new[] { DataFolder }.Concat(parts).ToArray());

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    lock (gate) Handle(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[server] " + ex);
                    try { Reply(ctx, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("-1*Server error")); } catch { }
                }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            byte[] body;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
            var form = Form.Parse(req.ContentType, body, req.Url.Query);
            Requests.Add($"{req.HttpMethod} {path} a={form["a"]}");

            if (path.StartsWith("/files/")) { ServeFile(ctx, DataPath("files"), path.Substring(7)); return; }
            if (path.StartsWith("/bundles/")) { ServeFile(ctx, DataPath("bundles"), path.Substring(9)); return; }
            if (path.StartsWith("/orders/")) { ServeOrderFile(ctx, path.Substring(8)); return; }
            if (path.StartsWith("/share/hx/")) { Html(ctx, SharePage(path.Substring(10))); return; }
            if (path.TrimEnd('/') == "/front")
            {
                string m = form["m"], a = form["a"];
                if (a == "address") { AddressPage(ctx, form, req.HttpMethod == "POST"); return; }
                if (a == "product") { Html(ctx, ProductPage(form["id"], form["brandid"])); return; }
                if (m == "interface" && req.HttpMethod == "POST")
                {
                    object result = Action(a, form);
                    if (result is byte[] png) Reply(ctx, 200, "image/png", png);
                    else
                    {
                        string text = (string)result;
                        Reply(ctx, 200, text.StartsWith("<") ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
                    }
                    return;
                }
            }
            NotFound(ctx);
        }

        static void Reply(HttpListenerContext ctx, int status, string type, byte[] bytes)
        {
            var res = ctx.Response;
            res.StatusCode = status;
            res.ContentType = type;
            res.ContentLength64 = bytes.Length;
            // A body past 16 KB leaves the listener in two writes; on a kept-alive connection the second waits for the client's
            // delayed acknowledgement (about 40 ms). A fresh connection per request is acknowledged at once.
            res.KeepAlive = false;
            res.OutputStream.Write(bytes, 0, bytes.Length);
            res.OutputStream.Close();
        }

        static void NotFound(HttpListenerContext ctx) => Reply(ctx, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not found"));

        static void Html(HttpListenerContext ctx, string html)
        {
            if (html == null) NotFound(ctx);
            else Reply(ctx, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
        }

        static void ServeFile(HttpListenerContext ctx, string root, string relative)
        {
            string full = Path.GetFullPath(Path.Combine(root, relative));
            if (!full.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(full))
            {
                NotFound(ctx);
                return;
            }
            byte[] bytes = File.ReadAllBytes(full);
            // "Range: bytes = N-" (the app writes blanks around '='): the rest from N (206), or 416 when N is not inside the file.
            var range = System.Text.RegularExpressions.Regex.Match(ctx.Request.Headers["Range"] ?? "", @"^bytes\s*=\s*(\d+)-$");
            if (!range.Success) { Reply(ctx, 200, MimeType(full), bytes); return; }
            int start = int.Parse(range.Groups[1].Value);
            ctx.Response.AddHeader("Content-Range", start < bytes.Length ? $"bytes {start}-{bytes.Length - 1}/{bytes.Length}" : "bytes */" + bytes.Length);
            if (start < bytes.Length) Reply(ctx, 206, MimeType(full), bytes[start..]);
            else Reply(ctx, 416, "text/plain; charset=utf-8", Array.Empty<byte>());
        }

        static string MimeType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".xml": return "text/xml; charset=utf-8";
                case ".html": return "text/html; charset=utf-8";
                case ".txt": return "text/plain; charset=utf-8";
                default: return "application/octet-stream";
            }
        }

        // ---- helpers shared by the actions ----

        public static string Md5(string text) =>
            Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();

        /// <summary>A content version: the first 8 hex digits of the SHA-256 of the bytes.</summary>
        public static string Hash(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).Substring(0, 8).ToLowerInvariant();

        static string Xml(IEnumerable<XElement> items) => new XElement("note", items).ToString(SaveOptions.DisableFormatting);

        static XElement Node(string name, params (string, string)[] attrs) =>
            new XElement(name, attrs.Select(a => new XAttribute(a.Item1, a.Item2 ?? "")));

        User FindUser(string name) => Users.TryGetValue((name ?? "").Trim().ToLowerInvariant(), out var u) ? u : null;

        string RandomHex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
    }
}
