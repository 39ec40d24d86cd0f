// Stand-in for UnityEngine.WWWForm: the body and Content-Type exactly as Unity builds them (urlencoded, or multipart once binary data is added).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> names = new List<string>(), fileNames = new List<string>(), types = new List<string>();
        readonly List<byte[]> contents = new List<byte[]>();
        readonly byte[] boundary = new byte[40];
        bool containsFiles;

        public WWWForm()
        {
            // Unity's boundary: 40 random characters out of 0-9, A-Z, a-z.
            for (int i = 0; i < boundary.Length; i++)
            {
                int c = System.Random.Shared.Next(48, 110);
                if (c > 57) c += 7;
                if (c > 90) c += 6;
                boundary[i] = (byte)c;
            }
        }

        public void AddField(string fieldName, string value)
        {
            names.Add(fieldName);
            fileNames.Add(null);
            contents.Add(Encoding.UTF8.GetBytes(value));
            types.Add("text/plain; charset=\"utf-8\"");
        }
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null)
        {
            containsFiles = true;
            bool isPng = contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e && contents[3] == 0x47
                && contents[4] == 0x0d && contents[5] == 0x0a && contents[6] == 0x1a && contents[7] == 0x0a;
            names.Add(fieldName);
            fileNames.Add(fileName ?? fieldName + (isPng ? ".png" : ".dat"));
            this.contents.Add(contents);
            types.Add(isPng ? "image/png" : "application/octet-stream");
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = containsFiles ? "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(boundary) + "\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void Put(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                for (int i = 0; i < contents.Count; i++)
                {
                    if (containsFiles)
                    {
                        Put("\r\n--"); ms.Write(boundary, 0, boundary.Length); Put("\r\n");
                        Put("Content-Type: " + types[i] + "\r\n");
                        // Unity Q-encodes a field or file name that is not 7-bit clean or contains
                        // "=?"; this stub writes names unchanged.
                        Put("Content-disposition: form-data; name=\"" + names[i] + "\"");
                        if (fileNames[i] != null) Put("; filename=\"" + fileNames[i] + "\"");
                        Put("\r\n\r\n");
                        ms.Write(contents[i], 0, contents[i].Length);
                    }
                    else
                    {
                        if (i > 0) Put("&");
                        Put(DataEncode(Encoding.UTF8.GetBytes(names[i])) + "=" + DataEncode(contents[i]));
                    }
                }
                if (containsFiles) { Put("\r\n--"); ms.Write(boundary, 0, boundary.Length); Put("--\r\n"); }
                return ms.ToArray();
            }
        }

        /// <summary>Unity's WWWTranscoder.DataEncode: space as %20, lower-case hex for controls, non-ASCII and the forbidden set.</summary>
        internal static string DataEncode(byte[] input)
        {
            const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
            var sb = new StringBuilder(input.Length);
            foreach (byte b in input)
            {
                if (b == 32) sb.Append("%20");
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }
    }
}
