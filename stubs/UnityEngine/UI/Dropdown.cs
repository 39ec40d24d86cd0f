// Stand-in for UnityEngine.UI.Dropdown: options, value, caption (no pop-up list is shown).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler
    {
        public class OptionData
        {
            public string text { get; set; }
            public OptionData(string text) { this.text = text; }
        }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;

        /// <summary>Public field so that a placeholder Dropdown gets its caption Text as a child named "captionText".</summary>
        public Text captionText;

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }

        /// <summary>Clamped to the options; with no options setting it does nothing, as in Unity.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
            }
        }

        protected override void Start() => RefreshShownValue();

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text ?? "" : "";
        }

        /// <summary>A click stops at the dropdown, as in Unity (its list is not shown here).</summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
