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
        /// <summary>Components in the order added; [0] is always the RectTransform. E2's layout/event code may read it.</summary>
        internal readonly List<Component> components = new List<Component>();
        readonly RectTransform m_Transform;
        bool m_ActiveSelf = true;
        /// <summary>Placeholder object (scene-built or from Resources.Load): see StandIn.MarkPlaceholder.</summary>
        internal bool lenient;
        internal int fillDepth;
        /// <summary>Prefab asset from Resources.Load: never active in the scene and not one of the roots.</summary>
        internal bool isAsset;
        internal bool dontDestroyOnLoad;
        internal string sceneName;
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
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            components.Add(m_Transform);
            if (register) StandIn.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool CompareTag(string t) => tag == t;
        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneName);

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
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }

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
            var c = FindOrGrow(typeof(T));
            return c is T t ? t : default;
        }
        public Component GetComponent(Type type) => FindOrGrow(type);
        public Component GetComponent(string type)
        {
            foreach (var c in components) if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in m_Transform.Walk(includeInactive))
                foreach (var c in go.components) if (!c.destroyed && c is T t) return t;
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (var go in m_Transform.Walk(includeInactive))
                foreach (var c in go.components) if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = (Transform)m_Transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components) if (!c.destroyed && c is T r) return r;
            return default;
        }
        public T[] GetComponentsInParent<T>()
        {
            var list = new List<T>();
            for (var t = (Transform)m_Transform; t != null; t = t.parent) list.AddRange(t.gameObject.components.Where(c => !c.destroyed).OfType<T>());
            return list.ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) received |= StandIn.SendMessageTo(c, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var go in m_Transform.Walk(false).ToArray()) go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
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
        public static GameObject FindWithTag(string tag) => StandIn.AllActive().FirstOrDefault(g => g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => StandIn.AllActive().Where(g => g.tag == tag).ToArray();
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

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
        [Obsolete] public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
        public void StopCoroutine(string methodName) => StandIn.StopCoroutines(this, c => c.methodName == methodName);
        public void StopCoroutine(IEnumerator routine) => StandIn.StopCoroutines(this, c => c.routine == routine);
        public void StopCoroutine(Coroutine routine) => StandIn.StopCoroutines(this, c => c == routine);
        public void StopAllCoroutines() => StandIn.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => StandIn.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => StandIn.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => StandIn.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => StandIn.CancelInvoke(this, methodName);
        public bool IsInvoking() => StandIn.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => StandIn.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
