using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB
{
    /// <summary>
    /// Loads assets by resource path and counts their uses, so each load can be given back with
    /// Unload (by path or by asset). The assets themselves come from the engine's Resources.
    /// </summary>
    public static class Assets
    {
        private static readonly Dictionary<string, int> _useCounts = new Dictionary<string, int>();
        private static readonly Dictionary<Object, string> _paths = new Dictionary<Object, string>();

        /// <summary>
        /// The asset at path, or null; a found asset counts one use of the path.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            T asset = Resources.Load<T>(path);
            if (asset != null)
            {
                AddUse(path, asset);
            }
            return asset;
        }

        /// <summary>
        /// Every asset of type T under path. With trackUse each one counts a use of its own path
        /// (path/name) and is given back with Unload(asset).
        /// </summary>
        public static T[] LoadAll<T>(string path, bool trackUse) where T : Object
        {
            T[] assets = Resources.LoadAll<T>(path);
            if (trackUse)
            {
                foreach (T asset in assets)
                {
                    AddUse(path + "/" + asset.name, asset);
                }
            }
            return assets;
        }

        /// <summary>
        /// Loads the asset at path, hands it (or null) to onLoaded and ends; run it as a
        /// coroutine. With trackUse a found asset counts one use of the path.
        /// </summary>
        public static IEnumerator LoadAsync<T>(string path, EB.Action<T> onLoaded, bool trackUse) where T : Object
        {
            T asset = Resources.Load<T>(path);
            if (asset != null && trackUse)
            {
                AddUse(path, asset);
            }
            onLoaded(asset);
            yield break;
        }

        /// <summary>
        /// Gives back one use of the asset loaded from path; paths never loaded are ignored.
        /// </summary>
        public static void Unload(string path)
        {
            int count;
            if (!_useCounts.TryGetValue(path, out count))
            {
                return;
            }
            if (count > 1)
            {
                _useCounts[path] = count - 1;
                return;
            }
            _useCounts.Remove(path);
            List<Object> loaded = new List<Object>();
            foreach (KeyValuePair<Object, string> entry in _paths)
            {
                if (entry.Value == path)
                {
                    loaded.Add(entry.Key);
                }
            }
            foreach (Object asset in loaded)
            {
                _paths.Remove(asset);
            }
        }

        /// <summary>
        /// Gives back one use of an asset that was loaded here; other objects are ignored.
        /// </summary>
        public static void Unload(Object asset)
        {
            string path;
            if (asset != null && _paths.TryGetValue(asset, out path))
            {
                Unload(path);
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Forgets every use, then frees what is no longer referenced.
        /// </summary>
        public static void FlushAllAndUnload()
        {
            _useCounts.Clear();
            _paths.Clear();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Replaces the running scene with the named one.
        /// </summary>
        public static void ForceLoadLevel(string levelName)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(levelName);
        }

        /// <summary>
        /// Every path in use with its number of uses.
        /// </summary>
        public static List<EB.Collections.Tuple<string, int>> GetUseCounts()
        {
            List<EB.Collections.Tuple<string, int>> rows = new List<EB.Collections.Tuple<string, int>>();
            foreach (KeyValuePair<string, int> entry in _useCounts)
            {
                rows.Add(new EB.Collections.Tuple<string, int>(entry.Key, entry.Value));
            }
            return rows;
        }

        private static void AddUse(string path, Object asset)
        {
            int count;
            _useCounts.TryGetValue(path, out count);
            _useCounts[path] = count + 1;
            _paths[asset] = path;
        }
    }
}
