// Stand-in for UnityEngine.Resources and AssetBundle: the assets are not in the repository, so each is a blank placeholder.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();

        /// <summary>A blank placeholder prefab named after the last path segment (the same one for each path): an asset,
        /// never active in the scene; Instantiate makes the live, lenient copy.</summary>
        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var o) && o) return o;
            var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1)) { isAsset = true, lenient = true };
            cache[path] = go;
            StandIn.PrefabBuilder?.Invoke(path, go);
            return go;
        }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    /// <summary>A loaded bundle holds no assets: the scenes loaded from it are empty scenes.</summary>
    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle { name = "bundle" + (binary?.Length ?? 0) };
    }
}
