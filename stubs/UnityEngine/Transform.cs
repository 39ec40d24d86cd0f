// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy and the UI rectangle of every object.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 m_LocalPosition, m_LocalScale = Vector3.one, m_LocalEuler;

        internal Transform() { }

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }

        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>worldPositionStays is not applied: the local placement is kept either way.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: a transform cannot be parented to its own child"); return; }
            bool wasActive = gameObject.activeInHierarchy;
            var old = m_Parent;
            old?.children.Remove(this);
            m_Parent = p;
            p?.children.Add(this);
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive) StandIn.ActivationChanged(gameObject, nowActive);
            if (old != null) RectTransform.RaiseChildrenChanged(old);
            if (p != null) RectTransform.RaiseChildrenChanged(p);
        }
        /// <summary>
        /// Because worldPositionStays is not applied, detached children keep their local placement,
        /// so their world position can change, whereas Unity's DetachChildren keeps world
        /// positions.
        /// </summary>
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        public void SetAsFirstSibling()
        {
            if (m_Parent == null) return;
            m_Parent.children.Remove(this);
            m_Parent.children.Insert(0, this);
            RectTransform.RaiseChildrenChanged(m_Parent);
        }

        /// <summary>Direct-child path lookup ("A/B"); on a placeholder object missing children are created.</summary>
        public Transform Find(string n) => FindPath(n, gameObject.lenient);
        [Obsolete] public Transform FindChild(string n) => Find(n);
        internal Transform FindPath(string path, bool grow)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.children) if (c.gameObject.name == part && !c.gameObject.destroyed) { next = c; break; }
                if (next == null)
                {
                    if (!grow || !t.gameObject.lenient) return null;
                    next = StandIn.NewPlaceholderChild(t.gameObject, part).transform;
                }
                t = next;
            }
            return t;
        }
        /// <summary>Depth-first, this object first; inactive subtrees skipped unless includeInactive.</summary>
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            var stack = new Stack<Transform>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.gameObject.destroyed) continue;
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--)
                    if (includeInactive || t.children[i].gameObject.activeSelf) stack.Push(t.children[i]);
            }
        }

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 position
        {
            // World position here adds only the parents' positions and scales. Rotation is left
            // out, while in Unity a parent's rotation also turns a child's offset.
            get => m_Parent == null ? localPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, localPosition);
            set
            {
                if (m_Parent == null) { localPosition = value; return; }
                var s = m_Parent.lossyScale; var d = value - m_Parent.position;
                localPosition = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
            }
        }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; Changed(); } }
        /// <summary>
        /// lossyScale is the plain product of the local scales, with no account taken of rotation
        /// as Unity's has.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Vector3 localEulerAngles { get => m_LocalEuler; set => m_LocalEuler = value; }
        /// <summary>
        /// Rotate adds the angles to the stored Euler angles. Unity composes rotations instead, so
        /// turns about more than one axis give different results.
        /// </summary>
        public void Rotate(Vector3 eulers) => m_LocalEuler += eulers;
        internal virtual void Changed() { }

        internal void CopyPlacementFrom(Transform o)
        {
            m_LocalPosition = o.m_LocalPosition; m_LocalScale = o.m_LocalScale; m_LocalEuler = o.m_LocalEuler;
            if (this is RectTransform r && o is RectTransform s) r.CopyRect(s);
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>Layout hooks for the layout pass. ChildrenChanged(t): t's children were added, removed,
        /// reordered, (de)activated. GeometryChanged(rt): rt's own anchors/pivot/size/position/scale were set.</summary>
        internal static event Action<Transform> ChildrenChanged;
        internal static event Action<RectTransform> GeometryChanged;
        internal static void RaiseChildrenChanged(Transform t)
        {
            if (t.gameObject == null || t.gameObject.destroyed) return;
            ChildrenChanged?.Invoke(t);
        }

        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pos, m_Size = new Vector2(100, 100), m_Pivot = new Vector2(0.5f, 0.5f);
        float m_Z;

        internal RectTransform() { }

        void Set(ref Vector2 field, Vector2 value) { if (field.x == value.x && field.y == value.y) return; field = value; Changed(); }
        internal override void Changed() { if (gameObject != null) GeometryChanged?.Invoke(this); }
        internal void CopyRect(RectTransform o) { m_AnchorMin = o.m_AnchorMin; m_AnchorMax = o.m_AnchorMax; m_Pos = o.m_Pos; m_Size = o.m_Size; m_Pivot = o.m_Pivot; m_Z = o.m_Z; }

        public Vector2 anchorMin { get => m_AnchorMin; set => Set(ref m_AnchorMin, value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Set(ref m_AnchorMax, value); }
        public Vector2 anchoredPosition { get => m_Pos; set => Set(ref m_Pos, value); }
        public Vector2 sizeDelta { get => m_Size; set => Set(ref m_Size, value); }
        public Vector2 pivot { get => m_Pivot; set => Set(ref m_Pivot, value); }
        public Vector2 offsetMin
        {
            get => m_Pos - Vector2.Scale(m_Size, m_Pivot);
            set { var d = value - offsetMin; sizeDelta = m_Size - d; anchoredPosition = m_Pos + Vector2.Scale(d, Vector2.one - m_Pivot); }
        }
        public Vector2 offsetMax
        {
            get => m_Pos + Vector2.Scale(m_Size, Vector2.one - m_Pivot);
            set { var d = value - offsetMax; sizeDelta = m_Size + d; anchoredPosition = m_Pos + Vector2.Scale(d, m_Pivot); }
        }

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
        /// <summary>In the object's own space, relative to its pivot; the size comes from the parent's rect, anchors and sizeDelta.</summary>
        public Rect rect
        {
            get
            {
                var ps = ParentRect.size;
                var size = Vector2.Scale(ps, m_AnchorMax - m_AnchorMin) + m_Size;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var areaMin = pr.min + Vector2.Scale(pr.size, m_AnchorMin);
                var areaSize = Vector2.Scale(pr.size, m_AnchorMax - m_AnchorMin);
                return areaMin + Vector2.Scale(areaSize, m_Pivot);
            }
        }
        public override Vector3 localPosition
        {
            get { var p = m_Parent == null ? m_Pos : AnchorReference + m_Pos; return new Vector3(p.x, p.y, m_Z); }
            set { m_Z = value.z; anchoredPosition = m_Parent == null ? (Vector2)value : (Vector2)value - AnchorReference; }
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 amin = m_AnchorMin, amax = m_AnchorMax, sd = m_Size, pos = m_Pos;
            amin[axis] = amax[axis] = end ? 1 : 0;
            sd[axis] = size;
            pos[axis] = end ? -inset - size * (1 - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            anchorMin = amin; anchorMax = amax; sizeDelta = sd; anchoredPosition = pos;
        }
    }

    /// <summary>
    /// Only two of Unity's flags are defined here.
    /// </summary>
    [Flags]
    public enum DrivenTransformProperties { AnchoredPosition = 6, Anchors = 3840 }

    /// <summary>Editor bookkeeping only in Unity; nothing to do here.</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
