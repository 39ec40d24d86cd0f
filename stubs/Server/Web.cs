// Stands in for the vendor's back end: request forms, the captcha PNG and the picture likeness it computes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Server
{
    /// <summary>The fields of a request: url-encoded text fields, and the files of a multipart body.</summary>
    public class Form
    {
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.Ordinal);
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.Ordinal);

        public string this[string name] => Fields.TryGetValue(name, out var v) ? v : "";
        public bool Has(string name) => Fields.ContainsKey(name);

        public static Form Parse(string contentType, byte[] body, string query)
        {
            var form = new Form();
            form.AddUrlEncoded(query ?? "", false);
            contentType = contentType ?? "";
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) && b >= 0)
                form.AddMultipart(body, contentType.Substring(b + 9).Split(';')[0].Trim().Trim('"'));
            else
                form.AddUrlEncoded(Encoding.UTF8.GetString(body), true);
            return form;
        }

        void AddUrlEncoded(string text, bool overwrite)
        {
            foreach (var pair in text.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                string value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                if (overwrite || !Fields.ContainsKey(name)) Fields[name] = value;
            }
        }

        void AddMultipart(byte[] body, string boundary)
        {
            byte[] mark = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, mark, 0);
            while (pos >= 0)
            {
                int start = pos + mark.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int next = IndexOf(body, mark, start);
                if (headerEnd < 0 || next < 0) break;
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int dataStart = headerEnd + 4, dataEnd = next - 2; // the CRLF before the boundary
                byte[] data = body.Skip(dataStart).Take(Math.Max(0, dataEnd - dataStart)).ToArray();
                string name = HeaderParam(headers, "name"), file = HeaderParam(headers, "filename");
                if (name != null)
                {
                    if (file != null) Files[name] = data;
                    else Fields[name] = Encoding.UTF8.GetString(data);
                }
                pos = next;
            }
        }

        static string HeaderParam(string headers, string param)
        {
            foreach (var line in headers.Split("\r\n"))
            {
                if (!line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) continue;
                foreach (var part in line.Split(';').Skip(1))
                {
                    var kv = part.Trim().Split('=', 2);
                    if (kv.Length == 2 && kv[0].Trim().Equals(param, StringComparison.OrdinalIgnoreCase)) return kv[1].Trim().Trim('"');
                }
            }
            return null;
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = from; i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }

    /// <summary>Captcha pictures: digits drawn into RGB pixels, written as a PNG.</summary>
    public static class Captcha
    {
        // 3x5 digit glyphs, one row of three bits per digit row
        static readonly int[][] Glyphs =
        {
            new[] { 7, 5, 5, 5, 7 }, new[] { 2, 6, 2, 2, 7 }, new[] { 7, 1, 7, 4, 7 }, new[] { 7, 1, 7, 1, 7 }, new[] { 5, 5, 7, 1, 1 },
            new[] { 7, 4, 7, 1, 7 }, new[] { 7, 4, 7, 5, 7 }, new[] { 7, 1, 1, 2, 2 }, new[] { 7, 5, 7, 5, 7 }, new[] { 7, 5, 7, 1, 7 },
        };

        public static byte[] Draw(string digits, Random rnd)
        {
            int scale = 4, w = 24 + digits.Length * 20, h = 36;
            var px = new byte[w * h * 3];
            for (int i = 0; i < px.Length; i++) px[i] = (byte)(225 + rnd.Next(30));
            for (int d = 0; d < digits.Length; d++)
            {
                int x0 = 12 + d * 20 + rnd.Next(-2, 3), y0 = 8 + rnd.Next(-3, 4);
                byte r = (byte)rnd.Next(120), g = (byte)rnd.Next(120), b = (byte)rnd.Next(120);
                var glyph = Glyphs[digits[d] - '0'];
                for (int gy = 0; gy < 5; gy++)
                    for (int gx = 0; gx < 3; gx++)
                        if ((glyph[gy] >> (2 - gx) & 1) == 1)
                            for (int y = 0; y < scale; y++)
                                for (int x = 0; x < scale; x++)
                                    SetPixel(px, w, h, x0 + gx * scale + x, y0 + gy * scale + y, r, g, b);
            }
            for (int n = 0; n < 60; n++) SetPixel(px, w, h, rnd.Next(w), rnd.Next(h), (byte)rnd.Next(256), (byte)rnd.Next(256), (byte)rnd.Next(256));
            return Png(px, w, h);
        }

        static void SetPixel(byte[] px, int w, int h, int x, int y, byte r, byte g, byte b)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            int i = (y * w + x) * 3;
            px[i] = r; px[i + 1] = g; px[i + 2] = b;
        }

        /// <summary>An 8-bit RGB PNG of the pixels (rows top to bottom).</summary>
        public static byte[] Png(byte[] rgb, int w, int h)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < h; y++)
                {
                    z.WriteByte(0);
                    z.Write(rgb, y * w * 3, w * 3);
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            WriteInt(ihdr, 0, w); WriteInt(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] a, int at, int v)
        {
            a[at] = (byte)(v >> 24); a[at + 1] = (byte)(v >> 16); a[at + 2] = (byte)(v >> 8); a[at + 3] = (byte)v;
        }

        static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteInt(len, 0, data.Length);
            s.Write(len);
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in body) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            WriteInt(len, 0, (int)(crc ^ 0xFFFFFFFFu));
            s.Write(len);
        }
    }

    /// <summary>Picture likeness for PubSeaImg: the mean colours of a 4x4 grid over the picture.</summary>
    public static class Likeness
    {
        public const int Grid = 4;

        /// <summary>The grid's mean colours (Grid*Grid*3 values), or null when the bytes are no picture.</summary>
        public static double[] Features(byte[] picture)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(picture, StbImageSharp.ColorComponents.RedGreenBlue); }
            catch { return null; }
            if (img == null || img.Width == 0 || img.Height == 0) return null;
            var sum = new double[Grid * Grid * 3];
            var count = new int[Grid * Grid];
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int cell = y * Grid / img.Height * Grid + x * Grid / img.Width, i = (y * img.Width + x) * 3;
                    for (int c = 0; c < 3; c++) sum[cell * 3 + c] += img.Data[i + c];
                    count[cell]++;
                }
            for (int i = 0; i < sum.Length; i++) sum[i] /= Math.Max(1, count[i / 3]);
            return sum;
        }

        /// <summary>1 for the same grid colours, 0 for the farthest apart.</summary>
        public static double Score(double[] a, double[] b)
        {
            double d = 0;
            for (int i = 0; i < a.Length; i++) d += (a[i] - b[i]) * (a[i] - b[i]);
            return 1 - Math.Sqrt(d / a.Length) / 255.0;
        }
    }
}
