// Stand-in for UnityEngine's textures (Texture, Texture2D, RenderTexture, WebCamTexture), ImageConversion and Sprite: real Color32 pixels.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14, DXT1 = 10, DXT5 = 12, ETC_RGB4 = 34 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        /// <summary>Bottom row first, as Unity's GetPixels; null for a texture with no pixels yet.</summary>
        internal Color32[] pixels;
        public virtual int width => m_Width;
        public virtual int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        /// <summary>The current pixels (a WebCamTexture reads its frame).</summary>
        internal virtual Color32[] Pixels => pixels;

        internal void Alloc(int w, int h)
        {
            m_Width = Math.Max(0, w); m_Height = Math.Max(0, h);
            pixels = new Color32[m_Width * m_Height];
        }
        internal Color32 Sample(int x, int y)
        {
            int w = width, h = height;
            if (w == 0 || h == 0) return new Color32(0, 0, 0, 0);
            if (wrapMode == TextureWrapMode.Repeat) { x = Mod(x, w); y = Mod(y, h); }
            else { x = Math.Clamp(x, 0, w - 1); y = Math.Clamp(y, 0, h - 1); }
            return Pixels[y * w + x];
        }
        static int Mod(int a, int n) => ((a % n) + n) % n;
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public int mipmapCount => 1;
        public bool isReadable => true;
        public bool alphaIsTransparency { get; set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Alloc(width, height);
            if (!HasAlpha) for (int i = 0; i < pixels.Length; i++) pixels[i].a = 255;
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        bool HasAlpha => format != TextureFormat.RGB24 && format != TextureFormat.RGB565 && format != TextureFormat.DXT1 && format != TextureFormat.ETC_RGB4;
        Color32 Store(Color32 c) { if (!HasAlpha) c.a = 255; return c; }

        static Texture2D s_White, s_Black;
        public static Texture2D whiteTexture => s_White ??= Filled(new Color32(255, 255, 255, 255));
        public static Texture2D blackTexture => s_Black ??= Filled(new Color32(0, 0, 0, 255));
        static Texture2D Filled(Color32 c)
        {
            var t = new Texture2D(4, 4);
            Array.Fill(t.pixels, c);
            return t;
        }

        public Color GetPixel(int x, int y) => Sample(x, y);
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(Sample(x0, y0), Sample(x0 + 1, y0), tx), b = Color.Lerp(Sample(x0, y0 + 1), Sample(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = pixels[(y + j) * m_Width + x + i];
            return r;
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            pixels[y * m_Width + x] = Store(color);
        }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels: array is too small");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * m_Width + x + i] = Store(colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels32: array is too small");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * m_Width + x + i] = Store(colors[j * blockWidth + i]);
        }

        /// <summary>Pixels are live already; Apply only exists for the scripts' sake.</summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { Alloc(width, height); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }

        /// <summary>Copies a block of RenderTexture.active (bottom-left origin) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var src = RenderTexture.active;
            if (src == null) throw new InvalidOperationException("ReadPixels: RenderTexture.active is null (reading the screen is not supported by the stand-in)");
            int sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
                    if (x < 0 || y < 0 || x >= src.width || y >= src.height || dx >= m_Width || dy >= m_Height) continue;
                    pixels[dy * m_Width + dx] = Store(src.pixels[y * src.width + x]);
                }
        }

        /// <summary>Decodes PNG or JPEG bytes into this texture (resizing it); false when the data is no image.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            bool png = data.Length > 4 && data[0] == 0x89 && data[1] == 'P';
            format = png && (img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || img.SourceComp == StbImageSharp.ColorComponents.GreyAlpha) ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            Alloc(img.Width, img.Height);
            for (int y = 0; y < img.Height; y++)
            {
                int row = (img.Height - 1 - y) * img.Width * 4;
                for (int x = 0; x < img.Width; x++)
                {
                    int o = row + x * 4;
                    pixels[y * img.Width + x] = Store(new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]));
                }
            }
            return true;
        }

        byte[] TopDownBytes(int comp)
        {
            var b = new byte[m_Width * m_Height * comp];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    var c = pixels[(m_Height - 1 - y) * m_Width + x];
                    int o = (y * m_Width + x) * comp;
                    b[o] = c.r; b[o + 1] = c.g; b[o + 2] = c.b;
                    if (comp == 4) b[o + 3] = c.a;
                }
            return b;
        }
        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(TopDownBytes(4), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality)
        {
            using var ms = new MemoryStream();
            new ImageWriter().WriteJpg(TopDownBytes(3), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Math.Clamp(quality, 1, 100));
            return ms.ToArray();
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.EncodeToJPG();
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.EncodeToJPG(quality);
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.depth = depth; this.format = format;
            Alloc(width, height);
        }
        public bool Create() => true;
        public void Release() { }
        public bool IsCreated() => true;
        public void DiscardContents() { }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        /// <summary>pivot is normalised (0..1) as in Unity's Sprite.Create; Sprite.pivot reports it in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, 0, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, int meshType, Vector4 border)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError($"Could not create sprite ({rect.x}, {rect.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
                return null;
            }
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };
        }
    }

    /// <summary>The phone's camera: while playing, its picture is StandIn.WebCamFrame (set by the host).</summary>
    public sealed class WebCamTexture : Texture
    {
        public string deviceName { get; set; } = "";
        public float requestedFPS { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying { get; private set; }
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;
        public static WebCamDevice[] devices => new[] { new WebCamDevice("Camera", false) };

        public WebCamTexture() { }
        public WebCamTexture(int requestedWidth, int requestedHeight) { this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; }
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this(requestedWidth, requestedHeight) { this.requestedFPS = requestedFPS; }
        public WebCamTexture(string deviceName) { this.deviceName = deviceName; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(requestedWidth, requestedHeight) { this.deviceName = deviceName; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this(requestedWidth, requestedHeight, requestedFPS) { this.deviceName = deviceName; }

        Texture2D Frame => isPlaying ? StandIn.WebCamFrame : null;
        /// <summary>16x16 until a picture arrives, as Unity reports before the first camera frame.</summary>
        public override int width => Frame != null ? Frame.width : 16;
        public override int height => Frame != null ? Frame.height : 16;
        public bool didUpdateThisFrame => Frame != null;
        internal override Color32[] Pixels => Frame != null ? Frame.pixels : new Color32[16 * 16];

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
        public Color GetPixel(int x, int y) => Frame != null ? Frame.GetPixel(x, y) : Color.clear;
        public Color[] GetPixels() => Frame != null ? Frame.GetPixels() : new Color[16 * 16];
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public Color32[] GetPixels32(Color32[] colors)
        {
            var p = Pixels;
            if (colors == null || colors.Length != p.Length) return (Color32[])p.Clone();
            Array.Copy(p, colors, p.Length);
            return colors;
        }
    }

    public struct WebCamDevice
    {
        readonly string m_Name; readonly bool m_Front;
        internal WebCamDevice(string name, bool front) { m_Name = name; m_Front = front; }
        public string name => m_Name;
        public bool isFrontFacing => m_Front;
    }
}
