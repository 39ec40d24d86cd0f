// Stand-in for Unity's Instantiate: a deep copy of an object tree whose references into the tree point into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>A copy of the GameObject (or of the component's GameObject, returning the copy's component), as a root.</summary>
        internal static Object Clone(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var made = new List<(GameObject src, GameObject dst)>();
            var root = Copy(go, null, map, pairs, made);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            foreach (var (src, dst) in made) { dst.lenient = src.lenient; dst.fillDepth = src.fillDepth; }
            root.name = go.name + "(Clone)";
            if (root.activeInHierarchy) StandIn.ActivationChanged(root, true);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject Copy(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs, List<(GameObject, GameObject)> made)
        {
            var dst = new GameObject(src.name);
            made.Add((src, dst));
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.CopyPlacementFrom(src.transform);
            if (!src.activeSelf) dst.SetActive(false);
            if (parent != null) dst.transform.SetParent(parent, false);
            foreach (var c in src.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
                dst.Attach(nc, false);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (var child in src.transform.children.ToArray())
                if (!child.gameObject.destroyed) Copy(child.gameObject, dst.transform, map, pairs, made);
            return dst;
        }

        static bool IsEngine(Type t) => StandIn.IsEngineType(t);

        /// <summary>Script classes: the fields Unity serializes; engine components (UI etc.): all their fields.
        /// Delegates and UnityEvents keep the copy's own (fresh) value, as runtime listeners are not copied.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngine(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !StandIn.IsSerialized(f)) continue;
                    var v = f.GetValue(src);
                    if (CopyValue(v, engine, map, out var copy)) f.SetValue(dst, copy);
                }
            }
        }

        static bool CopyValue(object v, bool engine, Dictionary<object, object> map, out object copy)
        {
            copy = v;
            switch (v)
            {
                case null: return true;
                case Object o: copy = map.TryGetValue(o, out var m) ? m : o; return true;
                case string _: return true;
                case Delegate _: case UnityEventBase _: return false;
            }
            var t = v.GetType();
            if (t.IsValueType) return true;
            // The map keeps a plain object shared between fields shared in the copy, whereas
            // Unity's serializer, without SerializeReference, gives each field its own separate
            // copy.
            if (map.TryGetValue(v, out var done)) { copy = done; return true; }
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                map[v] = na;
                for (int i = 0; i < na.Length; i++) if (CopyValue(a.GetValue(i), engine, map, out var e)) na.SetValue(e, i);
                copy = na;
                return true;
            }
            if (v is IList list && t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var item in list) nl.Add(CopyValue(item, engine, map, out var e) ? e : item);
                copy = nl;
                return true;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable) || IsEngine(t) && !(v is IEnumerable))
            {
                var nv = memberwiseClone.Invoke(v, null);
                map[v] = nv;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!(f.GetValue(v) is Delegate) && CopyValue(f.GetValue(v), engine, map, out var e)) f.SetValue(nv, e);
                copy = nv;
                return true;
            }
            return engine;
        }
    }
}
