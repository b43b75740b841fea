using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets from Resources. A load asked to cache keeps the asset by its path, and every
    /// later load of that path returns the kept asset instead of loading it again.
    /// </summary>
    public static class ResourcesUtility
    {
        static Dictionary<string, Object> cachedAssets = new Dictionary<string, Object>();

        /// <summary>
        /// Returns null when nothing is at the path. With cache true the loaded asset is kept.
        /// </summary>
        public static Object Load(string path, bool cache = false)
        {
            return Load<Object>(path, cache);
        }

        /// <summary>
        /// A kept asset of another type than T is passed over and the path is loaded as T.
        /// </summary>
        public static T Load<T>(string path, bool cache = false) where T : Object
        {
            Object cached;
            if (cachedAssets.TryGetValue(path, out cached) && cached != null && cached is T)
            {
                return (T)cached;
            }

            T asset = Resources.Load<T>(path);
            if (cache && asset != null)
            {
                cachedAssets[path] = asset;
            }
            return asset;
        }
    }
}
