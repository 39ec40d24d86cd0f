// Stand-in for UnityEngine's textures (Texture, Texture2D, RenderTexture, WebCamTexture) and Sprite: real Color32 pixels.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        /// <summary>Bottom row first, as Unity's GetPixels; null for a texture with no pixels yet.</summary>
        internal Color32[] pixels;
        public virtual int width => m_Width;
        public virtual int height => m_Height;
        /// <summary>
        /// filterMode is only stored here: Sample picks the nearest pixel by index whatever it is,
        /// while in Unity it sets how the GPU filters the texture.
        /// </summary>
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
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

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and no mipmaps exist here, whereas Unity allocates a mip chain for
        /// the texture when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Alloc(width, height);
            if (!HasAlpha) for (int i = 0; i < pixels.Length; i++) pixels[i].a = 255;
        }

        bool HasAlpha => format != TextureFormat.RGB24;
        Color32 Store(Color32 c) { if (!HasAlpha) c.a = 255; return c; }

        public Color GetPixel(int x, int y) => Sample(x, y);
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < pixels.Length) throw new ArgumentException("SetPixels32: array is too small");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }

        /// <summary>Pixels are live already; Apply only exists for the scripts' sake.</summary>
        public void Apply() { }
        /// <summary>
        /// Both arguments are ignored and the pixels stay readable, whereas in Unity
        /// makeNoLongerReadable set to true frees the readable copy, so later pixel reads fail.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Copies a block of RenderTexture.active (bottom-left origin) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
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
        /// <summary>
        /// markNonReadable is ignored and the pixels stay readable, unlike Unity, where true leaves
        /// the loaded texture unreadable from scripts.
        /// </summary>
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

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        /// <summary>
        /// depth is ignored: no depth buffer is kept, only a colour array of width by height.
        /// </summary>
        public RenderTexture(int width, int height, int depth) => Alloc(width, height);
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// pivot is ignored and not stored, unlike Unity, whose Sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError($"Could not create sprite ({rect.x}, {rect.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
                return null;
            }
            return new Sprite { texture = texture, rect = rect };
        }
    }

    /// <summary>The phone's camera: while playing, its picture is StandIn.WebCamFrame (set by the host).</summary>
    public sealed class WebCamTexture : Texture
    {
        public bool isPlaying { get; private set; }

        Texture2D Frame => isPlaying ? StandIn.WebCamFrame : null;
        /// <summary>16x16 until a picture arrives, as Unity reports before the first camera frame.</summary>
        public override int width => Frame != null ? Frame.width : 16;
        public override int height => Frame != null ? Frame.height : 16;
        internal override Color32[] Pixels => Frame != null ? Frame.pixels : new Color32[16 * 16];

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
    }
}
