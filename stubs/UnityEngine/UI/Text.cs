// Stand-in for UnityEngine.UI.Text (and Font, TextAnchor, FontStyle, wrap modes): keeps the text; preferred sizes are estimates.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public bool dynamic => true;
        public int fontSize => 0;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutElement
    {
        static Font s_DefaultFont;
        string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                SetLayoutDirty();
            }
        }
        public Font font { get; set; } = s_DefaultFont ??= new Font("Arial");
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public float lineSpacing { get; set; } = 1;
        public bool supportRichText { get; set; } = true;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool alignByGeometry { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float pixelsPerUnit => 1;
        public override Texture mainTexture => Texture2D.whiteTexture;

        /// <summary>Width of one line: about half the font size per Latin character, a full size per CJK character.</summary>
        float LineWidth(string line)
        {
            float w = 0;
            foreach (char c in line) w += c >= 0x2E80 ? fontSize : fontSize * 0.55f;
            return w;
        }
        string[] Lines => (supportRichText ? Regex.Replace(m_Text, "<[^>]+>", "") : m_Text).Split('\n');

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth
        {
            get { float w = 0; foreach (var l in Lines) w = Math.Max(w, LineWidth(l)); return (float)Math.Ceiling(w); }
        }
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform.rect.width;
                int lines = 0;
                foreach (var l in Lines)
                    lines += horizontalOverflow == HorizontalWrapMode.Wrap && width > 0 ? Math.Max(1, (int)Math.Ceiling(LineWidth(l) / width)) : 1;
                return (float)Math.Ceiling(lines * fontSize * 1.15f * lineSpacing);
            }
        }
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }
}
