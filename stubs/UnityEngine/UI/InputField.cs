// Stand-in for UnityEngine.UI.InputField: a single line of text, onValueChanged, onEndEdit (the host ends the edit, as the keyboard closing does).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>Setting the text keeps what a single-line field accepts and raises onValueChanged when it changed.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value = (value ?? "").Replace("\0", "").Replace("\n", "").Replace("\t", "");
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>A click stops at the field, as in Unity (it would open the keyboard; the host types with Player's set).</summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
