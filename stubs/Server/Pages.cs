// Stands in for the vendor's back end: the pages and files behind the links it hands out (address form, product and share pages, order files).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Server
{
    public partial class BackEnd
    {
        static string Page(string title, string body) =>
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{WebUtility.HtmlEncode(title)}</title></head><body>{body}</body></html>";

        /// <summary>/orders/&lt;id&gt;/post.jpg and /orders/&lt;id&gt;/paving.xml: the files uploaded with an order.</summary>
        void ServeOrderFile(HttpListenerContext ctx, string rest)
        {
            var parts = rest.Split('/');
            var o = Orders.FirstOrDefault(x => x.Id == parts[0]);
            string file = o == null || parts.Length != 2 ? "" : parts[1] == "post.jpg" ? o.PostFile : parts[1] == "paving.xml" ? o.PavingFile : "";
            if (file == "" || !File.Exists(file)) NotFound(ctx);
            else Reply(ctx, 200, MimeType(file), File.ReadAllBytes(file));
        }

        /// <summary>
        /// The address page behind ordergetcode's URL: GET shows the form, POST stores it, and
        /// GET with poll=1 answers "0" until stored, then the address as XML.
        /// </summary>
        void AddressPage(HttpListenerContext ctx, Form f, bool post)
        {
            var r = AddressRequests.FirstOrDefault(x => x.Code == f["code"]);
            if (r == null) { Html(ctx, null); return; }
            if (f["poll"] == "1")
            {
                string text = r.Filled ? Xml(new[] { Node("xml", ("name", r.Name), ("tel", r.Tel), ("address", r.Address), ("rem", r.Rem)) }) : "0";
                Reply(ctx, 200, r.Filled ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
                return;
            }
            if (post)
            {
                if (f["name"].Trim() == "" || f["tel"].Trim() == "" || f["address"].Trim() == "")
                {
                    Html(ctx, Page("Delivery address", "<p>Please fill in the name, phone and address.</p><p><a href=\"?a=address&amp;code=" + r.Code + "\">Back</a></p>"));
                    return;
                }
                r.Name = f["name"].Trim(); r.Tel = f["tel"].Trim(); r.Address = f["address"].Trim(); r.Rem = f["rem"].Trim();
                r.Filled = true;
                Html(ctx, Page("Delivery address", "<p>Thank you, your address has been sent.</p>"));
                return;
            }
            string E(string v) => WebUtility.HtmlEncode(v);
            Html(ctx, Page("Delivery address",
                "<h1>Delivery address</h1><form method=\"post\" action=\"?a=address&amp;code=" + r.Code + "\">" +
                $"<p>Name <input name=\"name\" value=\"{E(r.Name)}\"></p><p>Tel <input name=\"tel\" value=\"{E(r.Tel)}\"></p>" +
                $"<p>Address <input name=\"address\" value=\"{E(r.Address)}\"></p><p>Remarks <input name=\"rem\" value=\"{E(r.Rem)}\"></p>" +
                "<p><button type=\"submit\">Send</button></p></form>"));
        }

        /// <summary>The product page of the QR codes and shared links (front/?a=product&amp;id=..&amp;brandid=..).</summary>
        string ProductPage(string id, string brand)
        {
            string xml = Path.Combine(FilesRoot, brand ?? "", "xml", "products_content.xml");
            if (brand == "" || !File.Exists(xml)) return null;
            var p = XElement.Load(xml).Elements().FirstOrDefault(e => string.Equals((string)e.Attribute("cid"), id, StringComparison.OrdinalIgnoreCase));
            if (p == null) return null;
            string E(string a) => WebUtility.HtmlEncode((string)p.Attribute(a) ?? "");
            string brandName = Brands.TryGetValue(brand, out var b) ? b.Name : brand;
            return Page((string)p.Attribute("title"), $"<h1>{WebUtility.HtmlEncode(brandName)} {E("title")}</h1><p>{E("ptitle")}, {E("size")}</p>" +
                $"<img src=\"/files/{Uri.EscapeDataString(brand)}/uploadfile/{Uri.EscapeDataString((string)p.Attribute("bigthumb") ?? "")}\" alt=\"{E("title")}\">");
        }

        /// <summary>The page of a shared floor plan: its spaces (scene*title[*vrid]) and points (text*position).</summary>
        string SharePage(string id)
        {
            var s = Shares.FirstOrDefault(x => x.Id == id);
            if (s == null) return null;
            var sb = new StringBuilder($"<h1>Floor plan {WebUtility.HtmlEncode(s.SceneId)}</h1><ul>");
            foreach (var item in s.Content.Split('$', StringSplitOptions.RemoveEmptyEntries))
            {
                var p = item.Split('*');
                sb.Append("<li>").Append(WebUtility.HtmlEncode(p.Length > 1 ? p[1] : p[0])).Append(" (").Append(WebUtility.HtmlEncode(p[0])).Append(')');
                if (p.Length > 2 && p[2] != "") sb.Append(" VR view ").Append(WebUtility.HtmlEncode(p[2]));
                sb.Append("</li>");
            }
            sb.Append("</ul>");
            foreach (var point in (s.Address ?? "").Split('$', StringSplitOptions.RemoveEmptyEntries))
                sb.Append("<p>").Append(WebUtility.HtmlEncode(point.Split('*')[0])).Append("</p>");
            return Page("Floor plan " + s.SceneId, sb.ToString());
        }
    }
}
