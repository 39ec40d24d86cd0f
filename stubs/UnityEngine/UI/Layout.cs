// Stand-in for UnityEngine.UI's auto layout: LayoutElement, LayoutGroup (+ Grid, Vertical),
// LayoutUtility and LayoutRebuilder. The pass runs at the end of a frame for the controllers whose children or size changed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        int m_LayoutPriority = 1;

        public virtual float minWidth { get => m_MinWidth; set => Set(ref m_MinWidth, value); }
        public virtual float minHeight { get => m_MinHeight; set => Set(ref m_MinHeight, value); }
        public virtual float preferredWidth { get => m_PreferredWidth; set => Set(ref m_PreferredWidth, value); }
        public virtual float preferredHeight { get => m_PreferredHeight; set => Set(ref m_PreferredHeight, value); }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => Set(ref m_FlexibleWidth, value); }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => Set(ref m_FlexibleHeight, value); }
        public virtual int layoutPriority { get => m_LayoutPriority; set => Set(ref m_LayoutPriority, value); }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            SetDirty();
        }
        protected void SetDirty() { if (gameObject != null) LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform); }
        protected override void OnEnable() => SetDirty();
        protected override void OnDisable() => SetDirty();
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        static readonly ConditionalWeakTable<LayoutGroup, List<RectTransform>> s_Children = new ConditionalWeakTable<LayoutGroup, List<RectTransform>>();

        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        protected DrivenRectTransformTracker m_Tracker;
        Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;

        public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }
        protected RectTransform rectTransform => (RectTransform)transform;
        /// <summary>The active children not ignoring layout, as found by CalculateLayoutInputHorizontal.</summary>
        protected List<RectTransform> rectChildren => s_Children.GetValue(this, _ => new List<RectTransform>());

        public virtual void CalculateLayoutInputHorizontal()
        {
            var list = rectChildren;
            list.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                var rect = rectTransform.GetChild(i) as RectTransform;
                // Children are filtered by activity alone. Unity also leaves out children that
                // ignore layout, which this stub's LayoutElement cannot express.
                if (rect != null && rect.gameObject.activeInHierarchy) list.Add(rect);
            }
            m_Tracker.Clear();
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) => m_TotalMinSize[axis];
        protected float GetTotalPreferredSize(int axis) => m_TotalPreferredSize[axis];
        protected float GetTotalFlexibleSize(int axis) => m_TotalFlexibleSize[axis];

        /// <summary>Where children start: the padding (children are aligned to the upper left, Unity's default).</summary>
        protected float GetStartOffset(int axis) => axis == 0 ? padding.left : padding.top;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize[axis] = totalMin;
            m_TotalPreferredSize[axis] = totalPreferred;
            m_TotalFlexibleSize[axis] = totalFlexible;
        }
        /// <summary>Places rect at pos from the left (axis 0) or top (axis 1) edge of this rect, size long.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
            currentValue = newValue;
            SetDirty();
        }
        /// <summary>
        /// Changes made while the pass runs are dropped because MarkController ignores them, and
        /// inactive groups are marked too. Unity's LayoutGroup returns early when it is inactive,
        /// and during a rebuild it marks itself dirty again on the next frame.
        /// </summary>
        protected void SetDirty() { if (gameObject != null) LayoutRebuilder.MarkController(this); }

        protected override void OnEnable() => SetDirty();
        protected override void OnDisable() { m_Tracker.Clear(); if (gameObject != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
    }

    /// <summary>Cells from the upper left, row by row, as many columns as fit (Unity's defaults: start corner upper left,
    /// start axis horizontal, flexible constraint).</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;

        public Vector2 cellSize { get => m_CellSize; set => SetProperty(ref m_CellSize, value); }
        public Vector2 spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }

        int Columns(float width) => Math.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
            SetLayoutInputForAxis(padding.horizontal + cellSize.x, padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int minRows = Mathf.CeilToInt(rectChildren.Count / (float)Columns(rectTransform.rect.size.x));
            float minSpace = padding.vertical + (cellSize.y + spacing.y) * minRows - spacing.y;
            SetLayoutInputForAxis(minSpace, minSpace, -1, 1);
        }

        public override void SetLayoutHorizontal()
        {
            foreach (var rect in rectChildren)
            {
                rect.anchorMin = Vector2.up;
                rect.anchorMax = Vector2.up;
                rect.sizeDelta = cellSize;
            }
        }

        public override void SetLayoutVertical()
        {
            var children = rectChildren;
            int columns = cellSize.x + spacing.x <= 0 ? int.MaxValue : Columns(rectTransform.rect.size.x);
            for (int i = 0; i < children.Count; i++)
            {
                SetChildAlongAxis(children[i], 0, GetStartOffset(0) + (cellSize.x + spacing.x) * (i % columns), cellSize.x);
                SetChildAlongAxis(children[i], 1, GetStartOffset(1) + (cellSize.y + spacing.y) * (i / columns), cellSize.y);
            }
        }
    }

    /// <summary>Children top to bottom; the group controls their sizes and expands them (Unity's childControl and
    /// childForceExpand on).</summary>
    public class VerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }

        static void GetChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            min = LayoutUtility.GetMinSize(child, axis);
            preferred = LayoutUtility.GetPreferredSize(child, axis);
            flexible = Math.Max(LayoutUtility.GetFlexibleSize(child, axis), 1);
        }

        void CalcAlongAxis(int axis)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0;
            foreach (var child in rectChildren)
            {
                GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                if (axis == 0)
                {
                    totalMin = Math.Max(min + combinedPadding, totalMin);
                    totalPreferred = Math.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Math.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }
            if (axis == 1 && rectChildren.Count > 0) { totalMin -= spacing; totalPreferred -= spacing; }
            SetLayoutInputForAxis(totalMin, Math.Max(totalMin, totalPreferred), totalFlexible, axis);
        }

        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0); }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1);

        public override void SetLayoutHorizontal()
        {
            float size = rectTransform.rect.size.x;
            foreach (var child in rectChildren)
            {
                GetChildSizes(child, 0, out float min, out _, out _);
                SetChildAlongAxis(child, 0, GetStartOffset(0), Mathf.Clamp(size - padding.horizontal, min, size));
            }
        }

        public override void SetLayoutVertical()
        {
            float size = rectTransform.rect.size.y, pos = GetStartOffset(1);
            float totalMin = GetTotalMinSize(1), totalPreferred = GetTotalPreferredSize(1), totalFlexible = GetTotalFlexibleSize(1);
            float minMaxLerp = totalMin != totalPreferred ? Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin)) : 0;
            float flexMultiplier = size > totalPreferred && totalFlexible > 0 ? (size - totalPreferred) / totalFlexible : 0;
            foreach (var child in rectChildren)
            {
                GetChildSizes(child, 1, out float min, out float preferred, out float flexible);
                float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * flexMultiplier;
                SetChildAlongAxis(child, 1, pos, childSize);
                pos += childSize + spacing;
            }
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => GetLayoutProperty(rect, e => axis == 0 ? e.minWidth : e.minHeight);
        public static float GetPreferredSize(RectTransform rect, int axis) => Math.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));
        public static float GetFlexibleSize(RectTransform rect, int axis) => GetLayoutProperty(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight);

        /// <summary>Among the enabled layout elements of the object, the largest non-negative value of the highest priority (0 if none).</summary>
        static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property)
        {
            if (rect == null) return 0;
            float min = 0;
            int maxPriority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(e);
                if (prop < 0) continue;
                if (priority > maxPriority) { min = prop; maxPriority = priority; }
                else if (prop > min) min = prop;
            }
            return min;
        }
    }

    /// <summary>The layout pass: controllers are marked dirty when their children or their own rect change, or a child's
    /// layout input changes; at the end of the frame each dirty controller's layout root (its topmost ancestor in an
    /// unbroken chain of layout groups) is rebuilt as Unity does: inputs bottom-up, placement top-down, horizontal first.
    /// Changes made by the pass itself do not mark anything again (as in Unity).</summary>
    public static class LayoutRebuilder
    {
        static readonly HashSet<Component> dirty = new HashSet<Component>();
        static bool running;

        internal static void Clear() => dirty.Clear();
        internal static void MarkController(Component c) { if (!running) dirty.Add(c); }
        /// <summary>Marks the layout controllers (groups, fitters) on t's object.</summary>
        internal static void MarkControllersOn(Transform t)
        {
            if (running || t == null || t.gameObject == null) return;
            foreach (var c in t.gameObject.components) if (c is ILayoutController && !c.destroyed) dirty.Add(c);
        }

        /// <summary>Marks the controllers on rect and on its parent (a child's size inputs changed).</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            MarkControllersOn(rect);
            MarkControllersOn(rect.parent);
        }

        static bool Active(Component c) => c != null && c is Behaviour b && b.isActiveAndEnabled;
        static int Depth(Component c) { int d = 0; for (var t = c.transform; t != null; t = t.parent) d++; return d; }
        static Transform LayoutRoot(Component c)
        {
            var root = c.transform;
            for (var p = root.parent; p != null && p.GetComponents<ILayoutGroup>().Any(g => Active((Component)g)); p = p.parent) root = p;
            return root;
        }
        static void Each(List<Component> list, bool deepestFirst, Action<Component> step)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var c = list[deepestFirst ? list.Count - 1 - i : i];
                if (!Active(c)) continue;
                try { step(c); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void RunPass()
        {
            if (running || dirty.Count == 0) return;
            var roots = dirty.Where(Active).Select(LayoutRoot).Distinct().ToList();
            dirty.Clear();
            var list = roots.SelectMany(r => r.GetComponentsInChildren<ILayoutController>()).Cast<Component>().Distinct().OrderBy(Depth).ToList();
            running = true;
            try
            {
                // Only components that are also layout controllers are in the list, so a plain
                // layout element such as LayoutElement or Image gets no CalculateLayoutInput call.
                // Unity calls it on every enabled layout element in the subtree.
                Each(list, true, c => (c as ILayoutElement)?.CalculateLayoutInputHorizontal());
                Each(list, false, c => ((ILayoutController)c).SetLayoutHorizontal());
                Each(list, true, c => (c as ILayoutElement)?.CalculateLayoutInputVertical());
                Each(list, false, c => ((ILayoutController)c).SetLayoutVertical());
            }
            finally { running = false; }
        }
    }
}
