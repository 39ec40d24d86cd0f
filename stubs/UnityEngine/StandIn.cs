// Host side of the engine stand-in (not Unity API): the frame loop, registries, coroutines, Invoke timers, destroys,
// placeholders, scene loading and the hooks the other stand-in parts use. StandIn.UI.cs adds Pointer/Drag/SetDropdownCaption
// in its own part of this partial class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class StandIn
    {
        // ---- host settings and records ----
        /// <summary>Where Debug output and uncaught script exceptions go.</summary>
        public static Action<string> Log = Console.WriteLine;
        /// <summary>Builds a scene by name (set by the Player); LoadScene calls it after clearing the old scene.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Shapes a placeholder prefab (path, asset) as its asset holds it, e.g. the script it carries (set by the Player).</summary>
        public static Action<string, GameObject> PrefabBuilder;
        /// <summary>Per frame, after Invoke timers (DOTween steps, deferred device callbacks). Reset keeps subscribers.</summary>
        public static event Action Tweens;
        /// <summary>End of each frame: layout pass and camera renders, before WaitForEndOfFrame resumptions. Reset keeps subscribers.</summary>
        public static event Action EndOfFrame;
        /// <summary>Raised by Reset, after every object is gone, so other stand-in parts can clear their own state.</summary>
        public static event Action OnReset;
        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        /// <summary>The next camera picture; WebCamTexture reads it while playing.</summary>
        public static Texture2D WebCamFrame;

        static string dataRoot, serverOverride;
        /// <summary>$STANDIN_DATA or ./standin-data, absolute (read when asked unless set).</summary>
        public static string DataRoot
        {
            get => dataRoot ?? Path.GetFullPath(Environment.GetEnvironmentVariable("STANDIN_DATA") is string s && s != "" ? s : "standin-data");
            set => dataRoot = value;
        }
        /// <summary>Origin every http(s) request is sent to instead of its own (null/empty: off). Defaults to $STANDIN_SERVER.</summary>
        public static string ServerOverride
        {
            get => serverOverride ?? Environment.GetEnvironmentVariable("STANDIN_SERVER");
            set => serverOverride = value;
        }
        /// <summary>DataRoot/sub, created on demand.</summary>
        public static string DataDir(string sub)
        {
            var d = Path.Combine(DataRoot, sub);
            Directory.CreateDirectory(d);
            return d;
        }

        // ---- registries ----
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        static readonly List<Object> destroys = new List<Object>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> sceneLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static readonly List<string> loadedScenes = new List<string>();
        /// <summary>The scenes loaded now, in load order.</summary>
        public static IEnumerable<string> LoadedScenes => loadedScenes.ToArray();
        internal static string activeScene = "";
        static bool inFrame, inEndOfFrame, needCompact;
        static int requests;

        class InvokeTimer { public MonoBehaviour target; public string method; public float at, repeat; }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }
        internal static void RegisterBehaviour(Behaviour b) { if (b is MonoBehaviour m) behaviours.Add(m); }

        /// <summary>Scene roots (active and inactive), in creation order.</summary>
        public static IEnumerable<GameObject> Roots
        {
            get
            {
                Compact();
                return objects.Where(g => !g.destroyed && !g.isAsset && g.transform.parent == null).ToArray();
            }
        }
        /// <summary>Every active object, roots in order, each depth-first.</summary>
        internal static IEnumerable<GameObject> AllActive() => Roots.SelectMany(r => r.transform.Walk(false));
        /// <summary>Components of type T on active objects.</summary>
        public static T[] FindAll<T>() where T : Component
            => AllActive().SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToArray();

        static void Compact()
        {
            if (!needCompact) return;
            needCompact = false;
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // ---- web requests in flight (WWW / UnityWebRequest) ----
        public static void BeginRequest() => Interlocked.Increment(ref requests);
        public static void EndRequest() => Interlocked.Decrement(ref requests);

        // ---- the frame loop ----
        /// <summary>One frame of 1/30 s: Update (Start first), coroutines, Invoke timers, Tweens,
        /// EndOfFrame hooks, WaitForEndOfFrame resumptions, deferred destroys, scene loads asked for during the frame.</summary>
        public static void Frame()
        {
            var sw = Stopwatch.StartNew();
            while (Volatile.Read(ref requests) > 0 && sw.Elapsed.TotalSeconds < 30) Thread.Sleep(1);
            inFrame = true;
            try
            {
                Time.Advance();
                var list = behaviours.ToArray();
                foreach (var b in list)
                {
                    if (b.destroyed || !b.awoken || !b.isActiveAndEnabled) continue;
                    if (!b.started) { b.started = true; SendMessageTo(b, "Start"); }
                    if (!b.destroyed && b.isActiveAndEnabled) SendMessageTo(b, "Update");
                }
                foreach (var c in coroutines.ToArray())
                    if (!c.done && !c.atEndOfFrame && Alive(c) && Ready(c)) Step(c);
                RunInvokes();
                Guard(Tweens);
                inEndOfFrame = true;
                Guard(EndOfFrame);
                foreach (var c in coroutines.ToArray())
                    if (!c.done && c.atEndOfFrame && Alive(c) && c.resumeFrame <= Time.frameCount) Step(c);
                inEndOfFrame = false;
                var due = destroys.ToArray();
                destroys.Clear();
                foreach (var d in due) if (!d.destroyed) DestroyNow(d);
                while (sceneLoads.Count > 0)
                {
                    var l = sceneLoads[0];
                    sceneLoads.RemoveAt(0);
                    LoadSceneNow(l.name, l.mode);
                    l.op?.Complete();
                }
                coroutines.RemoveAll(c => c.done);
                Compact();
            }
            finally { inFrame = inEndOfFrame = false; }
        }

        /// <summary>Frames until that much simulated time has passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds - 1e-4f;
            while (Time.time < end) Frame();
        }
        /// <summary>Frames until cond() holds (checked before each frame) or maxSeconds of simulated time passed.</summary>
        public static bool RunUntil(Func<bool> cond, float maxSeconds)
        {
            float end = Time.time + maxSeconds - 1e-4f;
            while (!cond())
            {
                if (Time.time >= end) return false;
                Frame();
            }
            return true;
        }

        static void Guard(Action hooks)
        {
            if (hooks == null) return;
            foreach (Action h in hooks.GetInvocationList())
                try { h(); } catch (Exception e) { LogException(e); }
        }

        /// <summary>Destroys everything (DontDestroyOnLoad objects and prefabs too) and brings time, records and settings
        /// back to their start; scene builder, java classes and hook subscribers stay.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); sceneLoads.Clear();
            loadedScenes.Clear(); activeScene = ""; needCompact = false;
            Resources.cache.Clear();
            javaClasses.Clear();
            Time.Reset();
            Random.InitState(1);
            Debug.logger.logEnabled = true;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            OpenedUrls.Clear(); QuitRequested = false; WebCamFrame = null;
            Application.runInBackground = false; Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Interlocked.Exchange(ref requests, 0);
            Guard(OnReset);
        }

        // ---- placeholders ----
        /// <summary>Makes an object lenient: GetComponent grows missing components, Find grows missing children, and unset
        /// serialized GameObject/Component fields of its components are filled with children named after the fields.</summary>
        public static void MarkPlaceholder(GameObject go)
        {
            go.lenient = true;
            foreach (var c in go.components.ToArray()) FillPlaceholderFields(c);
        }
        internal static GameObject NewPlaceholderChild(GameObject parent, string name, int depth = 0)
        {
            var g = new GameObject(name) { lenient = true, fillDepth = parent.fillDepth + depth };
            g.transform.SetParent(parent.transform, false);
            return g;
        }
        const int MaxFillDepth = 4;
        internal static void FillPlaceholderFields(Component c)
        {
            var go = c.gameObject;
            if (go.fillDepth >= MaxFillDepth || c is Transform) return;
            foreach (var f in SerializedFields(c.GetType()))
            {
                var t = f.FieldType;
                bool isGo = t == typeof(GameObject);
                if (!isGo && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsAssignableFrom(c.GetType()) || c.GetType().IsAssignableFrom(t))) continue;
                if (f.GetValue(c) is Object cur && cur) continue;
                if (!isGo && !IsEngineType(t) && AncestorWith(go, t) is Component up) { f.SetValue(c, up); continue; }
                var existing = go.transform.FindPath(f.Name, false);
                var child = existing != null ? existing.gameObject : NewPlaceholderChild(go, f.Name, 1);
                object value = isGo ? child : typeof(Transform).IsAssignableFrom(t) ? child.transform : child.FindOrGrow(t);
                if (value != null && t.IsInstanceOfType(value)) f.SetValue(c, value);
            }
        }

        /// <summary>A script-class reference field whose type an ancestor already carries points back to it (no fill loops).</summary>
        static Component AncestorWith(GameObject go, Type t)
        {
            for (var p = go.transform.parent; p != null; p = p.parent) if (p.gameObject.Find(t) is Component found) return found;
            return null;
        }
        internal static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Plugins";

        internal static bool IsSerialized(FieldInfo f) => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute));
        static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
        /// <summary>Instance fields Unity would serialize (public or [SerializeField], not [NonSerialized]) of the script
        /// classes below the engine's own bases.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) && !f.IsInitOnly) list.Add(f);
            return serializedFields[type] = list.ToArray();
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        /// <summary>Instance method by name, private too, nearest class first; args: 0 or 1 parameter wanted, -1 either (0 first).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
            {
                var cands = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
                m = args >= 0 ? cands.FirstOrDefault(x => x.GetParameters().Length == args) : null;
                m ??= cands.FirstOrDefault(x => x.GetParameters().Length == 0) ?? cands.FirstOrDefault(x => x.GetParameters().Length == 1);
            }
            return methods[(type, name, args)] = m;
        }

        /// <summary>Calls a message method on one component if it has it (exceptions are logged); a returned
        /// IEnumerator is started as a coroutine, as Unity does for Start and SendMessage.</summary>
        internal static bool SendMessageTo(Component c, string name, object value = null, bool withValue = false)
        {
            var m = FindMethod(c.GetType(), name, withValue && value != null ? 1 : 0);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                var r = m.Invoke(c, args);
                if (r is IEnumerator e && c is MonoBehaviour mb && !mb.destroyed) StartCoroutine(mb, e, name);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            catch (ArgumentException e) { LogException(e); }
            return true;
        }

        public static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            var trace = (e.StackTrace ?? "").Split('\n').Where(l => !l.Contains("System.Reflection") && !l.Contains("InvokeStub_"));
            Log?.Invoke($"{e.GetType().FullName}: {e.Message}\n{string.Join("\n", trace)}");
        }

        // ---- activation ----
        /// <summary>Awake (once) then OnEnable, when the component's object is active.</summary>
        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken) { b.awoken = true; SendMessageTo(b, "Awake"); }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) SendMessageTo(b, "OnEnable");
        }
        /// <summary>go's activeInHierarchy changed: wake or disable the components of it and its active-self descendants.</summary>
        internal static void ActivationChanged(GameObject go, bool active)
        {
            var list = new List<GameObject>();
            void Collect(GameObject g) { list.Add(g); foreach (var t in g.transform.children.ToArray()) if (t.gameObject.activeSelf) Collect(t.gameObject); }
            Collect(go);
            foreach (var g in list)
                foreach (var c in g.components.ToArray())
                {
                    if (active) { if (g.activeInHierarchy) Wake(c); }
                    else if (c is Behaviour b && b.awoken && !b.destroyed)
                    {
                        if (b.enabled) SendMessageTo(b, "OnDisable");
                        if (b is MonoBehaviour mb) StopCoroutines(mb, x => true);
                    }
                }
        }

        // ---- destroy ----
        /// <summary>Destroyed at the end of the current frame (of the next one, when asked between frames).</summary>
        internal static void ScheduleDestroy(Object obj)
        {
            if (obj is GameObject g) { if (g.pendingDestroy) return; g.pendingDestroy = true; }
            destroys.Add(obj);
        }
        internal static void DestroyNow(Object obj)
        {
            needCompact = true;
            if (obj is GameObject go)
            {
                if (go.destroyed) return;
                var all = go.transform.Walk(true).ToList();
                foreach (var g in all)
                {
                    bool active = g.activeInHierarchy;
                    foreach (var c in g.components.ToArray())
                        if (c is Behaviour b && b.awoken && !b.destroyed)
                        {
                            if (active && b.enabled) SendMessageTo(b, "OnDisable");
                            SendMessageTo(b, "OnDestroy");
                        }
                }
                var parent = go.transform.parent;
                if (parent != null) { parent.children.Remove(go.transform); go.transform.m_Parent = null; }
                foreach (var g in all)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
                if (parent != null) RectTransform.RaiseChildrenChanged(parent);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                if (c is Behaviour b && b.awoken && !b.destroyed)
                {
                    if (b.isActiveAndEnabled) SendMessageTo(b, "OnDisable");
                    SendMessageTo(b, "OnDestroy");
                }
                c.gameObject?.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = name };
            coroutines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (c.owner == (object)owner && !c.done && which(c)) c.done = true;
        }
        static bool Alive(Coroutine c)
        {
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; return false; }
            return true;
        }
        static bool Ready(Coroutine c)
        {
            if (Time.frameCount < c.resumeFrame || (c.waitUntilTime >= 0 && Time.time < c.waitUntilTime - 1e-4f)) return false;
            try
            {
                switch (c.waitFor)
                {
                    case Coroutine co: return co.done;
                    case AsyncOperation op: return op.isDone;
                    case CustomYieldInstruction ci: return !ci.keepWaiting;
                }
            }
            catch (Exception e) { LogException(e); }
            return true;
        }
        static void Step(Coroutine c)
        {
            c.waitFor = null; c.waitUntilTime = -1; c.atEndOfFrame = false;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { LogException(e); more = false; }
            if (!more || c.owner.destroyed) c.done = true;
            if (c.done) return;
            c.resumeFrame = Time.frameCount + 1;
            switch (c.routine.Current)
            {
                case WaitForSeconds w: c.waitUntilTime = Time.time + w.seconds; break;
                case WaitForEndOfFrame _: c.atEndOfFrame = true; c.resumeFrame = inEndOfFrame || !inFrame ? Time.frameCount + 1 : Time.frameCount; break;
                case Coroutine co: c.waitFor = co; break;
                case AsyncOperation op: c.waitFor = op; break;
                case CustomYieldInstruction ci: c.waitFor = ci; break;
            }
        }

        // ---- Invoke timers ----
        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            if (FindMethod(target.GetType(), method, 0) == null) { Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{method} couldn't be called."); return; }
            invokes.Add(new InvokeTimer { target = target, method = method, at = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method) => invokes.RemoveAll(i => i.target == (object)target && i.method == method);
        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.target.destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.at - 1e-4f) continue;
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                SendMessageTo(i.target, i.method);
            }
        }

        // ---- scenes ----
        /// <summary>During a frame the load happens at the frame's end (Unity loads on the next frame); from the host between frames, at once.</summary>
        internal static void RequestSceneLoad(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (inFrame || op != null) sceneLoads.Add((name, mode, op));
            else LoadSceneNow(name, mode);
        }
        internal static void LoadSceneNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var r in Roots) if (!r.dontDestroyOnLoad) DestroyNow(r);
                loadedScenes.Clear();
                activeScene = name;
            }
            if (activeScene == "") activeScene = name;
            loadedScenes.Add(name);
            try { SceneBuilder?.Invoke(name); }
            catch (Exception e) { LogException(e); }
        }

        // ---- Android java classes ----
        static readonly Dictionary<string, Func<object>> javaFactories = new Dictionary<string, Func<object>>();
        static readonly Dictionary<string, object> javaClasses = new Dictionary<string, object>();
        /// <summary>AndroidJavaClass of that Java class name dispatches by reflection to the factory's object (one per name).</summary>
        public static void RegisterJavaClass(string javaClassName, Func<object> factory) => javaFactories[javaClassName] = factory;
        internal static object JavaObject(string className)
        {
            if (javaClasses.TryGetValue(className, out var o)) return o;
            if (!javaFactories.TryGetValue(className, out var f))
                throw new AndroidJavaException($"java.lang.ClassNotFoundException: {className} (no device stand-in registered with StandIn.RegisterJavaClass)");
            return javaClasses[className] = f();
        }
    }
}
