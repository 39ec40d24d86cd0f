// Stand-in for UnityEngine.UI.Text: keeps the text; preferred sizes are estimates for a 14-point font, wrapped to the width.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : Graphic, ILayoutElement
    {
        const int FontSize = 14;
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

        /// <summary>Width of one line: about half the font size per Latin character, a full size per CJK character.</summary>
        static float LineWidth(string line)
        {
            float w = 0;
            foreach (char c in line) w += c >= 0x2E80 ? FontSize : FontSize * 0.55f;
            return w;
        }
        /// <summary>The lines without rich-text tags.</summary>
        string[] Lines => Regex.Replace(m_Text, "<[^>]+>", "").Split('\n');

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
                foreach (var l in Lines) lines += width > 0 ? Math.Max(1, (int)Math.Ceiling(LineWidth(l) / width)) : 1;
                return (float)Math.Ceiling(lines * FontSize * 1.15f);
            }
        }
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }
}
