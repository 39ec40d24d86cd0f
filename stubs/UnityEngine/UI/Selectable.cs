// Stand-in for UnityEngine.UI's Selectable, Button, Toggle and ToggleGroup: interactable, onClick, isOn/onValueChanged and a group that keeps one toggle on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable { get; set; } = true;

        /// <summary>A pointer press stops at a Selectable, as in Unity (its highlight and selection states are not kept: scripts do not read them).</summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        /// <summary>Active, enabled toggles in the order they were enabled: a group's members are those naming it.</summary>
        static readonly List<Toggle> s_Registered = new List<Toggle>();
        ToggleGroup m_Group;
        bool m_IsOn, m_InGroup;

        public ToggleEvent onValueChanged = new ToggleEvent();

        internal static IEnumerable<Toggle> MembersOf(ToggleGroup g)
        {
            s_Registered.RemoveAll(t => t == null);
            return s_Registered.Where(t => t.m_InGroup && t.m_Group == g).ToArray();
        }

        /// <summary>As Unity 5: a toggle joins its group while active; joining does not switch the others off.</summary>
        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group = value; m_InGroup = m_Group != null && IsActive(); Register(); }
        }
        void Register()
        {
            s_Registered.Remove(this);
            if (m_InGroup) s_Registered.Add(this);
        }
        protected override void OnEnable() { m_InGroup = m_Group != null; Register(); }
        protected override void OnDisable() { m_InGroup = false; Register(); }

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && IsActive())
                {
                    // In a group that does not allow switching off, the last toggle on stays on.
                    if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                    {
                        m_IsOn = true;
                        m_Group.NotifyToggleOn(this);
                    }
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in Toggle.MembersOf(this)) if (t != toggle) t.isOn = false;
        }
        internal bool AnyTogglesOn() => Toggle.MembersOf(this).Any(t => t.isOn);
    }
}
