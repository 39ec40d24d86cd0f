// Stand-in for UnityEngine.UI's ScrollRect (content position, normalized positions, drags without inertia), Scrollbar and Slider.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        /// <summary>Public field so that a placeholder ScrollRect gets a child "content".</summary>
        public RectTransform content;
        RectTransform m_Viewport;
        ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_ContentStartPosition, m_PointerStartCursor;
        bool m_Dragging;

        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public float horizontalScrollbarSpacing { get; set; }
        public float verticalScrollbarSpacing { get; set; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>Kept for scripts; the stand-in has no inertia, so content only moves by drags and positions.</summary>
        public Vector2 velocity { get; set; }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        /// <summary>Content's rect in the view's space (position summed up the parents), widened to the view as Unity's AdjustBounds does.</summary>
        void Bounds(out Vector2 cMin, out Vector2 cMax, out Vector2 vMin, out Vector2 vMax)
        {
            var view = viewRect;
            vMin = view.rect.min; vMax = view.rect.max;
            Vector2 offset = Vector2.zero;
            for (Transform t = content; t != null && t != view; t = t.parent) offset += (Vector2)t.localPosition;
            cMin = offset + content.rect.min; cMax = offset + content.rect.max;
            for (int axis = 0; axis < 2; axis++)
            {
                float excess = (vMax[axis] - vMin[axis]) - (cMax[axis] - cMin[axis]);
                if (excess <= 0) continue;
                float p = content.pivot[axis];
                if (axis == 0) { cMin.x -= excess * p; cMax.x += excess * (1 - p); }
                else { cMin.y -= excess * p; cMax.y += excess * (1 - p); }
            }
        }

        float GetNormalizedPosition(int axis)
        {
            if (content == null) return 0;
            Bounds(out var cMin, out var cMax, out var vMin, out var vMax);
            float cs = cMax[axis] - cMin[axis], vs = vMax[axis] - vMin[axis];
            if (cs <= vs) return vMin[axis] > cMin[axis] ? 1 : 0;
            return (vMin[axis] - cMin[axis]) / (cs - vs);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (content == null) return;
            Bounds(out var cMin, out var cMax, out var vMin, out var vMax);
            float hidden = (cMax[axis] - cMin[axis]) - (vMax[axis] - vMin[axis]);
            float shift = vMin[axis] - value * hidden - cMin[axis];
            if (Math.Abs(shift) <= 0.01f) return;
            var pos = content.anchoredPosition;
            if (axis == 0) pos.x += shift; else pos.y += shift;
            SetContentAnchoredPosition(pos);
            var v = velocity; if (axis == 0) v.x = 0; else v.y = 0; velocity = v;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            if (position == content.anchoredPosition) return;
            content.anchoredPosition = position;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        /// <summary>How far content must move so that it covers the view (Unity's CalculateOffset).</summary>
        Vector2 CalculateOffset()
        {
            Bounds(out var cMin, out var cMax, out var vMin, out var vMax);
            var offset = Vector2.zero;
            if (horizontal)
            {
                if (cMin.x > vMin.x) offset.x = vMin.x - cMin.x;
                else if (cMax.x < vMax.x) offset.x = vMax.x - cMax.x;
            }
            if (vertical)
            {
                if (cMax.y < vMax.y) offset.y = vMax.y - cMax.y;
                else if (cMin.y > vMin.y) offset.y = vMin.y - cMin.y;
            }
            return offset;
        }
        void Restrict()
        {
            if (content == null || movementType == MovementType.Unrestricted) return;
            var offset = CalculateOffset();
            if (offset.sqrMagnitude > 0) SetContentAnchoredPosition(content.anchoredPosition + offset);
        }

        public virtual void StopMovement() => velocity = Vector2.zero;
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            m_PointerStartCursor = eventData.position;
            m_ContentStartPosition = content.anchoredPosition;
            m_Dragging = true;
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            SetContentAnchoredPosition(m_ContentStartPosition + (eventData.position - m_PointerStartCursor));
            if (movementType == MovementType.Clamped) Restrict();
        }
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
            Restrict();
        }
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (vertical && !horizontal) { if (Math.Abs(delta.x) > Math.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (horizontal && !vertical) { if (Math.Abs(delta.y) > Math.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            SetContentAnchoredPosition(content.anchoredPosition + delta * scrollSensitivity);
            Restrict();
        }
        protected override void OnDisable() { m_Dragging = false; velocity = Vector2.zero; }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        float m_Value;
        public Direction direction { get; set; }
        public float size { get; set; } = 0.2f;
        public int numberOfSteps { get; set; }
        public RectTransform handleRect { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float value
        {
            get => numberOfSteps > 1 ? Mathf.Round(m_Value * (numberOfSteps - 1)) / (numberOfSteps - 1) : m_Value;
            set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(this.value); }
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float m_Value, m_MinValue, m_MaxValue = 1;
        public Direction direction { get; set; }
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public virtual float value { get => wholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue));
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }
}
