// Stand-in for UnityEngine.Resources and AssetBundle: the assets are not in the repository, so each is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        /// <summary>A blank placeholder prefab named after the last path segment (the same one for each path): an asset,
        /// never active in the scene; Instantiate makes the live, lenient copy.</summary>
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = (path, systemTypeInstance);
            if (cache.TryGetValue(key, out var o) && o) return o;
            return cache[key] = Make(path, systemTypeInstance);
        }
        static Object Make(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = Prefab(path);
                return type == typeof(Object) || type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
            }
            Object a;
            if (type == typeof(Texture2D) || type == typeof(Texture)) a = new Texture2D(2, 2);
            else if (type == typeof(Sprite)) a = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            else a = (Object)Activator.CreateInstance(type, true);
            a.name = name;
            return a;
        }
        static GameObject Prefab(string path)
        {
            if (cache.TryGetValue((path, typeof(GameObject)), out var o) && o) return (GameObject)o;
            var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1)) { isAsset = true, lenient = true };
            cache[(path, typeof(GameObject))] = go;
            StandIn.PrefabBuilder?.Invoke(path, go);
            return go;
        }
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in cache.Where(p => p.Value == (object)assetToUnload).Select(p => p.Key).ToArray()) cache.Remove(k);
        }
    }

    /// <summary>A loaded bundle holds no assets: the scenes loaded from it are empty scenes.</summary>
    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle { name = "bundle" + (binary?.Length ?? 0) };
        public static AssetBundle LoadFromFile(string path) => new AssetBundle { name = System.IO.Path.GetFileNameWithoutExtension(path) };
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest(LoadFromMemory(binary));
        public bool isStreamedSceneAssetBundle => true;
        public string[] GetAllScenePaths() => new string[0];
        public string[] GetAllAssetNames() => new string[0];
        public bool Contains(string name) => false;
        public Object LoadAsset(string name) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; }
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }
    }
}
