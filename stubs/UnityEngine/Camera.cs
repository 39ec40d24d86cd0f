// Stand-in for UnityEngine's Camera (draws its RawImages into its targetTexture), Canvas, CanvasGroup, Shader, Material and renderers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>Draws, at the end of each frame (or on Render()), the textures of the active RawImages under its own
    /// object into targetTexture, each scaled to fit, in hierarchy order, over backgroundColor. Nothing else is drawn.</summary>
    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> enabledCameras = new List<Camera>();

        public RenderTexture targetTexture { get; set; }
        /// <summary>White here (not Unity's blue) so that labels drawn by the stand-in read as on paper.</summary>
        public Color backgroundColor { get; set; } = Color.white;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.SolidColor;
        public float depth { get; set; }
        public float fieldOfView { get; set; } = 60;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public int cullingMask { get; set; } = -1;
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight;

        public static Camera main
        {
            get
            {
                enabledCameras.RemoveAll(c => c == null);
                Camera first = null;
                foreach (var c in enabledCameras)
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    first ??= c;
                }
                return first;
            }
        }
        public static Camera[] allCameras => enabledCameras.FindAll(c => c != null && c.isActiveAndEnabled).ToArray();

        void Awake()
        {
            // A placeholder camera renders into a blank 320x240 texture.
            if (gameObject.lenient && targetTexture == null) targetTexture = new RenderTexture(320, 240, 24) { name = "Placeholder" };
        }
        void OnEnable() { if (!enabledCameras.Contains(this)) enabledCameras.Add(this); }
        void OnDisable() => enabledCameras.Remove(this);

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        public void Render()
        {
            var rt = targetTexture;
            if (rt == null || rt.pixels.Length == 0) return;
            Array.Fill(rt.pixels, (Color32)backgroundColor);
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
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1;
        public float referencePixelsPerUnit { get; set; } = 100;
        public float planeDistance { get; set; } = 100;
        public string sortingLayerName { get; set; } = "Default";
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var c = this; foreach (var p in GetComponentsInParent<Canvas>()) c = p; return c; } }

        void Awake()
        {
            // A placeholder canvas gets its UI camera as a child, for scripts that reach canvas.worldCamera.
            if (gameObject.lenient && worldCamera == null)
            {
                var go = new GameObject("worldCamera");
                go.transform.SetParent(transform, false);
                worldCamera = go.AddComponent<Camera>();
                renderMode = RenderMode.ScreenSpaceCamera;
            }
        }

        /// <summary>Runs the layout pass now.</summary>
        public static void ForceUpdateCanvases() => UI.LayoutRebuilder.RunPass();
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var kv in source.props) props[kv.Key] = kv.Value; }
        internal Material() { }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        T Get<T>(string key, T def) => props.TryGetValue(key, out var v) ? (T)v : def;
        public bool HasProperty(string name) => props.ContainsKey(name) || props.ContainsKey(name + "#scale");
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureScale(string name, Vector2 value) => props[name + "#scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "#scale", Vector2.one);
        public void SetTextureOffset(string name, Vector2 value) => props[name + "#offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "#offset", Vector2.zero);
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => props[name] = (float)value;
        public int GetInt(string name) => (int)Get(name, 0f);
    }

    /// <summary>Nothing is drawn; material/materials hold what scripts assign. material makes the renderer's own copy, as in Unity.</summary>
    public class Renderer : Component
    {
        Material[] m_Shared = { new Material { name = "Default-Material" } };
        bool m_Instanced;
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }

        public Material sharedMaterial { get => m_Shared.Length > 0 ? m_Shared[0] : null; set { m_Shared = new[] { value }; m_Instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])m_Shared.Clone(); set { m_Shared = (Material[])value.Clone(); m_Instanced = false; } }
        public Material material
        {
            get { Instance(); return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set => sharedMaterial = value;
        }
        public Material[] materials { get { Instance(); return (Material[])m_Shared.Clone(); } set => sharedMaterials = value; }
        void Instance()
        {
            if (m_Instanced) return;
            m_Shared = Array.ConvertAll(m_Shared, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
            m_Instanced = true;
        }
    }

    public class MeshRenderer : Renderer { }
}
