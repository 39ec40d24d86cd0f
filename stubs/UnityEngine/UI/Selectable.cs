// Stand-in for UnityEngine.UI's Selectable, Button, Toggle and ToggleGroup: interactable, onClick, isOn/onValueChanged and a group that keeps one toggle on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255), selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1, fadeDuration = 0.1f
        };
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        static readonly List<Selectable> s_List = new List<Selectable>();
        bool m_Interactable = true;

        public static List<Selectable> allSelectables { get { s_List.RemoveAll(s => s == null); return s_List; } }
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var es = EventSystem.Existing;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }
        protected bool hasSelection { get; set; }

        /// <summary>Interactable, and no parent CanvasGroup forbids it (up to one that ignores its parents).</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        protected override void Awake() { if (targetGraphic == null) targetGraphic = GetComponents<Graphic>().FirstOrDefault(); }
        protected override void OnEnable() { if (!s_List.Contains(this)) s_List.Add(this); }
        protected override void OnDisable() { s_List.Remove(this); isPointerInside = isPointerDown = hasSelection = false; }

        public virtual void Select()
        {
            if (EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        /// <summary>Active, enabled toggles in the order they were enabled: a group's members are those naming it.</summary>
        static readonly List<Toggle> s_Registered = new List<Toggle>();
        ToggleGroup m_Group;
        bool m_IsOn, m_InGroup;

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic { get; set; }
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
        protected override void OnEnable() { base.OnEnable(); m_InGroup = m_Group != null; Register(); }
        protected override void OnDisable() { m_InGroup = false; Register(); base.OnDisable(); }

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        void Set(bool value, bool sendCallback)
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
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        void ValidateToggleIsInGroup(Toggle toggle)
        {
            if (toggle == null || !Toggle.MembersOf(this).Contains(toggle))
                throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
        }
        public void NotifyToggleOn(Toggle toggle)
        {
            ValidateToggleIsInGroup(toggle);
            foreach (var t in Toggle.MembersOf(this)) if (t != toggle) t.isOn = false;
        }
        public void RegisterToggle(Toggle toggle) { if (toggle.group != this) toggle.group = this; }
        public void UnregisterToggle(Toggle toggle) { if (toggle.group == this) toggle.group = null; }
        public bool AnyTogglesOn() => Toggle.MembersOf(this).Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => Toggle.MembersOf(this).Where(t => t.isOn);
        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();
        public void SetAllTogglesOff()
        {
            bool old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in Toggle.MembersOf(this)) t.isOn = false;
            allowSwitchOff = old;
        }
    }
}
