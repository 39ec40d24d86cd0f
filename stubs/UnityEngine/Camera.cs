// Stand-in for UnityEngine's Camera (draws its RawImages into its targetTexture), Canvas, Material and renderers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Draws, at the end of each frame, the textures of the active RawImages under its own object into
    /// targetTexture, each scaled to fit, in hierarchy order, over white (not Unity's blue, so that labels drawn by the
    /// stand-in read as on paper). Nothing else is drawn.</summary>
    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> enabledCameras = new List<Camera>();

        public RenderTexture targetTexture { get; set; }

        void Awake()
        {
            // A placeholder camera renders into a blank 320x240 texture.
            if (gameObject.lenient && targetTexture == null) targetTexture = new RenderTexture(320, 240, 24) { name = "Placeholder" };
        }
        void OnEnable() { if (!enabledCameras.Contains(this)) enabledCameras.Add(this); }
        void OnDisable() => enabledCameras.Remove(this);

        void Render()
        {
            var rt = targetTexture;
            if (rt == null || rt.pixels.Length == 0) return;
            Array.Fill(rt.pixels, new Color32(255, 255, 255, 255));
            foreach (var img in gameObject.GetComponentsInChildren<UI.RawImage>())
                if (img.isActiveAndEnabled && img.texture != null) Draw(img.texture, img.uvRect, img.color, rt);
        }

        /// <summary>Scales the uvRect part of src to fit inside dst (aspect kept, centred) and blends it over dst.</summary>
        static void Draw(Texture src, Rect uv, Color tint, RenderTexture dst)
        {
            var px = src.Pixels;
            int sw = src.width, sh = src.height;
            if (px == null || sw == 0 || sh == 0) return;
            float uw = Math.Abs(uv.width) * sw, uh = Math.Abs(uv.height) * sh;
            if (uw <= 0 || uh <= 0) return;
            float scale = Math.Min(dst.width / uw, dst.height / uh);
            int w = Math.Max(1, (int)(uw * scale)), h = Math.Max(1, (int)(uh * scale));
            int ox = (dst.width - w) / 2, oy = (dst.height - h) / 2;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 s = src.Sample((int)Math.Floor((uv.x + uv.width * (x + 0.5f) / w) * sw), (int)Math.Floor((uv.y + uv.height * (y + 0.5f) / h) * sh));
                    int i = (oy + y) * dst.width + ox + x;
                    var d = dst.pixels[i];
                    float a = s.a / 255f * tint.a;
                    dst.pixels[i] = new Color32(Mix(d.r, s.r * tint.r, a), Mix(d.g, s.g * tint.g, a), Mix(d.b, s.b * tint.b, a), 255);
                }
        }
        static byte Mix(byte d, float s, float a) => (byte)Math.Clamp((int)Math.Round(d + (s - d) * a), 0, 255);

        /// <summary>Renders every enabled camera that has a target texture (end of frame).</summary>
        internal static void RenderAll()
        {
            enabledCameras.RemoveAll(c => c == null);
            foreach (var c in enabledCameras.ToArray())
                if (c.isActiveAndEnabled && c.targetTexture != null) c.Render();
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        void Awake()
        {
            // A placeholder canvas gets its UI camera as a child, for scripts that reach canvas.worldCamera.
            if (gameObject.lenient && worldCamera == null)
            {
                var go = new GameObject("worldCamera");
                go.transform.SetParent(transform, false);
                worldCamera = go.AddComponent<Camera>();
            }
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        internal Material() { }
    }

    /// <summary>Nothing is drawn; material holds what scripts assign, the renderer's own copy on first use, as in Unity.</summary>
    public class Renderer : Component
    {
        Material m_Material = new Material { name = "Default-Material" };
        bool m_Instanced;
        public Material material
        {
            get
            {
                if (!m_Instanced) m_Material = new Material { name = m_Material.name + " (Instance)", mainTexture = m_Material.mainTexture, mainTextureScale = m_Material.mainTextureScale };
                m_Instanced = true;
                return m_Material;
            }
        }
    }

    public class MeshRenderer : Renderer { }
}
