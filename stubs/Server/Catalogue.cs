// Stands in for the vendor's back end: the brand's catalogue files, the manifest (zips.xml) built from them, and picture search.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Server
{
    public partial class BackEnd
    {
        /// <summary>One downloadable file of a manifest: its title under the app's Files folder and the served file.</summary>
        public class ManifestEntry { public string Title, File, Version, Url; }

        string FilesRoot => DataPath("files");

        string UserContentPath(string user) => Path.Combine(FilesRoot, "user", user, "products_content.xml");

        /// <summary>
        /// The version of the user's products_content.xml, a hash of its products; the file's root
        /// version attribute is brought in line (the file is made, empty, when the user has none).
        /// </summary>
        public string UserContentVersion(string user)
        {
            string path = UserContentPath(user);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var doc = File.Exists(path) ? XElement.Load(path) : new XElement("note");
            string version = Hash(Encoding.UTF8.GetBytes(string.Concat(doc.Elements().Select(e => e.ToString(SaveOptions.DisableFormatting)))));
            if ((string)doc.Attribute("version") != version || !File.Exists(path))
            {
                doc.SetAttributeValue("version", version);
                File.WriteAllText(path, doc.ToString());
            }
            return version;
        }

        static IEnumerable<string> FilesUnder(string dir, bool recursive) =>
            Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();

        /// <summary>
        /// The files listed for the brand and the user. A free user (role 5) keeps product pictures in
        /// Files/user/&lt;name&gt;, so the brand's uploadfile pictures are listed there for that role.
        /// </summary>
        public List<ManifestEntry> ManifestFiles(User user)
        {
            var list = new List<ManifestEntry>();
            string brandDir = Path.Combine(FilesRoot, user.Brand);
            void Add(string title, string file) => list.Add(new ManifestEntry
            {
                Title = title,
                File = file,
                Version = Hash(File.ReadAllBytes(file)),
                Url = VendorUrl + "/files/" + string.Join("/", Path.GetRelativePath(FilesRoot, file).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString)),
            });
            if (user.Role != "5") UserContentVersion(user.Name);
            foreach (var f in FilesUnder(brandDir, true))
            {
                string rel = Path.GetRelativePath(brandDir, f).Replace(Path.DirectorySeparatorChar, '/');
                if (Path.GetFileName(f) == "zips.xml") continue;
                if (user.Role == "5" && rel.StartsWith("uploadfile/")) Add("user/" + user.Name + "/" + rel.Substring(11), f);
                else Add(user.Brand + "/" + rel, f);
            }
            foreach (var f in FilesUnder(Path.Combine(FilesRoot, "help"), false)) Add("help/" + Path.GetFileName(f), f);
            foreach (var f in FilesUnder(Path.Combine(FilesRoot, "scene"), false)) Add("scene/" + Path.GetFileName(f), f);
            foreach (var f in FilesUnder(Path.Combine(FilesRoot, "user", user.Name), false)) Add("user/" + user.Name + "/" + Path.GetFileName(f), f);
            return list;
        }

        /// <summary>The scene nodes of the brand, each with its bundle's url and content version.</summary>
        public List<XElement> ManifestScenes(User user)
        {
            var scenes = new List<XElement>();
            foreach (var sc in XElement.Load(DataPath("scenes.xml")).Elements("scene").Where(s => (string)s.Attribute("brand") == user.Brand))
            {
                string name = (string)sc.Attribute("name"), id = (string)sc.Attribute("id");
                string bundle = DataPath("bundles", name + ".unity3d");
                var node = new XElement("scene", sc.Attributes().Where(a => a.Name != "brand"));
                node.SetAttributeValue("version", File.Exists(bundle) ? Hash(File.ReadAllBytes(bundle)) : "0");
                node.SetAttributeValue("url", VendorUrl + "/bundles/" + Uri.EscapeDataString(name) + ".unity3d");
                node.SetAttributeValue("usenum", SceneUses.TryGetValue(id, out int n) ? n.ToString() : "0");
                scenes.Add(node);
            }
            return scenes;
        }

        /// <summary>
        /// The manifest version: a hash of the brand's entries and scenes. The user's own files are
        /// left out for roles other than 5, because their products_content.xml version covers them.
        /// </summary>
        public string ManifestVersion(User user, List<ManifestEntry> files, List<XElement> scenes)
        {
            var sb = new StringBuilder();
            foreach (var e in files)
                if (user.Role == "5" || !e.Title.StartsWith("user/" + user.Name + "/")) sb.Append(e.Title).Append('|').Append(e.Version).Append('\n');
            foreach (var s in scenes) sb.Append(s.ToString(SaveOptions.DisableFormatting)).Append('\n');
            return Hash(Encoding.UTF8.GetBytes(sb.ToString()));
        }

        public string BuildManifest(User user)
        {
            var files = ManifestFiles(user);
            var scenes = ManifestScenes(user);
            var note = new XElement("note", new XAttribute("version", ManifestVersion(user, files, scenes)),
                files.Select(f => Node("xml", ("title", f.Title), ("url", f.Url), ("version", f.Version))), scenes);
            return note.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>nlogin's field 9: the manifest version followed by the user's products_content.xml version (roles other than 5).</summary>
        public string LoginVersion(User user)
        {
            var files = ManifestFiles(user);
            string version = ManifestVersion(user, files, ManifestScenes(user));
            return user.Role == "5" ? version : version + UserContentVersion(user.Name);
        }

        static string SizeText(long bytes) =>
            bytes >= 1 << 20 ? (bytes / 1048576.0).ToString("0.0", CultureInfo.InvariantCulture) + "MB" : Math.Max(1, (bytes + 1023) / 1024) + "KB";

        string DownloadSize(User user) =>
            SizeText(ManifestFiles(user).Sum(f => new FileInfo(f.File).Length) + FilesUnder(DataPath("bundles"), false).Sum(f => new FileInfo(f).Length));

        /// <summary>The products of the brand and the user's own, as (product node, picture file), without the extra faces ("N" parents).</summary>
        IEnumerable<(XElement Node, string Picture)> SearchableProducts(User user)
        {
            var sources = new[]
            {
                (Path.Combine(FilesRoot, user.Brand, "xml", "products_content.xml"), Path.Combine(FilesRoot, user.Brand, "uploadfile")),
                (UserContentPath(user.Name), Path.Combine(FilesRoot, "user", user.Name)),
            };
            foreach (var (xml, dir) in sources)
            {
                if (!File.Exists(xml)) continue;
                foreach (var p in XElement.Load(xml).Elements())
                {
                    if (((string)p.Attribute("parentid") ?? "").StartsWith("N")) continue;
                    string pic = new[] { "bigthumb", "src", "puthumb" }.Select(a => (string)p.Attribute(a)).Where(a => !string.IsNullOrEmpty(a))
                        .Select(a => Path.Combine(dir, a)).FirstOrDefault(File.Exists);
                    if (pic != null) yield return (p, pic);
                }
            }
        }

        readonly Dictionary<string, double[]> featureCache = new Dictionary<string, double[]>();

        /// <summary>PubSeaImg: the five products whose pictures' grid colours are closest to the upload, best first.</summary>
        string SearchByPicture(User user, byte[] upload)
        {
            var wanted = upload == null ? null : Likeness.Features(upload);
            if (wanted == null) return "-1*The picture could not be read";
            var scored = new List<(string Id, double Score)>();
            foreach (var (node, pic) in SearchableProducts(user))
            {
                string key = pic + "|" + File.GetLastWriteTimeUtc(pic).Ticks;
                if (!featureCache.TryGetValue(key, out var f)) featureCache[key] = f = Likeness.Features(File.ReadAllBytes(pic));
                if (f != null) scored.Add(((string)node.Attribute("cid"), Likeness.Score(wanted, f)));
            }
            var best = scored.GroupBy(s => s.Id).Select(g => g.First()).OrderByDescending(s => s.Score).Take(5)
                .Select(s => s.Id + "-" + s.Score.ToString("0.000", CultureInfo.InvariantCulture));
            return "1*" + string.Join("$", best);
        }
    }
}
