// Stand-in for UnityEngine.GameObject and MonoBehaviour: components, activation, messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>Components in the order added; [0] is always the RectTransform. The layout and event code may read it.</summary>
        internal readonly List<Component> components = new List<Component>();
        readonly RectTransform m_Transform;
        bool m_ActiveSelf = true;
        /// <summary>Placeholder object (scene-built or from Resources.Load): see StandIn.MarkPlaceholder.</summary>
        internal bool lenient;
        internal int fillDepth;
        /// <summary>Prefab asset from Resources.Load: never active in the scene and not one of the roots.</summary>
        internal bool isAsset;
        internal bool dontDestroyOnLoad;
        internal bool pendingDestroy;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            // Every object gets a RectTransform, even one built outside any UI, unlike Unity,
            // where a new GameObject carries a plain Transform.
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            components.Add(m_Transform);
            if (register) StandIn.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || destroyed) return false;
                var p = m_Transform.parent;
                return p == null ? !isAsset : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || destroyed) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive) StandIn.ActivationChanged(this, nowActive);
            if (m_Transform.parent != null) RectTransform.RaiseChildrenChanged(m_Transform.parent);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return m_Transform;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException($"AddComponent: {type} is not a concrete Component type");
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        /// <summary>Adds a made component: placeholder fields are filled, then Awake/OnEnable run if the object is active.</summary>
        internal void Attach(Component c, bool wake = true)
        {
            c.m_GameObject = this;
            components.Add(c);
            if (c is Behaviour b) StandIn.RegisterBehaviour(b);
            if (lenient) StandIn.FillPlaceholderFields(c);
            if (wake && activeInHierarchy) StandIn.Wake(c);
        }

        internal Component Find(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        /// <summary>The blank component a placeholder object grows when asked for a missing one (null when T cannot be made).</summary>
        internal Component FindOrGrow(Type type)
        {
            var c = Find(type);
            if (c == null && lenient && !destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface
                && !type.ContainsGenericParameters
                && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour))
                c = AddComponent(type);
            return c;
        }

        public T GetComponent<T>()
        {
            // On a placeholder object a missing component is added and returned, whereas Unity's
            // GetComponent returns null when the object has no such component.
            var c = FindOrGrow(typeof(T));
            return c is T t ? t : default;
        }
        public Component GetComponent(Type type) => FindOrGrow(type);
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (var go in m_Transform.Walk(includeInactive))
                foreach (var c in go.components) if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        // ---- messages ----
        /// <summary>Calls the method of that name (private too) on each script of the object; an error is logged when none has it.</summary>
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) received |= StandIn.SendMessageTo(c, methodName, value, true);
            if (!received) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        // ---- lookup ----
        /// <summary>By name among active objects, or by path: "A/B/C" from any active A, "/A/B" from a root A.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!name.Contains('/')) return StandIn.AllActive().FirstOrDefault(go => go.name == name);
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            var starts = name.StartsWith("/") ? StandIn.Roots.Where(r => r.activeInHierarchy) : StandIn.AllActive();
            foreach (var go in starts)
            {
                if (go.name != parts[0]) continue;
                if (parts.Length == 1) return go;
                var t = go.m_Transform.FindPath(parts[1], false);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = StandIn.FindMethod(GetType(), methodName, value == null ? -1 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            IEnumerator e;
            try { e = (IEnumerator)m.Invoke(this, args); }
            catch (TargetInvocationException ex) { StandIn.LogException(ex.InnerException); return null; }
            return StandIn.StartCoroutine(this, e, methodName);
        }
        public void StopCoroutine(string methodName) => StandIn.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => StandIn.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => StandIn.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => StandIn.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => StandIn.CancelInvoke(this, methodName);
    }
}
