// Stand-in for UnityEngine.UI's ScrollRect (content position, normalized positions, drags without inertia).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Elastic, as Unity's default movement type: a drag moves the content freely, its end brings the content
    /// back to cover the view.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        /// <summary>Public field so that a placeholder ScrollRect gets a child "content".</summary>
        public RectTransform content;
        Vector2 m_ContentStartPosition, m_PointerStartCursor;
        bool m_Dragging;

        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>Kept for scripts; the stand-in has no inertia, so content only moves by drags and positions.</summary>
        public Vector2 velocity { get; set; }
        RectTransform viewRect => viewport != null ? viewport : (RectTransform)transform;

        public float verticalNormalizedPosition
        {
            get
            {
                if (content == null) return 0;
                Bounds(out var cMin, out var cMax, out var vMin, out var vMax);
                float cs = cMax.y - cMin.y, vs = vMax.y - vMin.y;
                if (cs <= vs) return vMin.y > cMin.y ? 1 : 0;
                return (vMin.y - cMin.y) / (cs - vs);
            }
            set
            {
                if (content == null) return;
                Bounds(out var cMin, out var cMax, out var vMin, out var vMax);
                float hidden = (cMax.y - cMin.y) - (vMax.y - vMin.y);
                float shift = vMin.y - value * hidden - cMin.y;
                if (Math.Abs(shift) > 0.01f) SetContentAnchoredPosition(content.anchoredPosition + new Vector2(0, shift));
            }
        }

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

        void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal) position.x = content.anchoredPosition.x;
            if (!vertical) position.y = content.anchoredPosition.y;
            if (position != content.anchoredPosition) content.anchoredPosition = position;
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
            if (content == null) return;
            var offset = CalculateOffset();
            if (offset.sqrMagnitude > 0) SetContentAnchoredPosition(content.anchoredPosition + offset);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive() || content == null) return;
            m_PointerStartCursor = eventData.position;
            m_ContentStartPosition = content.anchoredPosition;
            m_Dragging = true;
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive()) return;
            SetContentAnchoredPosition(m_ContentStartPosition + (eventData.position - m_PointerStartCursor));
        }
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            m_Dragging = false;
            Restrict();
        }
        protected override void OnDisable() => m_Dragging = false;
    }
}
