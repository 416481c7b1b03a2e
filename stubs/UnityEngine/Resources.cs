// Stand-in for the Unity engine: UnityEngine.Resources. Assets are files under a root folder (default: "Resources"
// beside the running program; the host may set rootPath). A view file "<path>.txt" loads as a GameObject tree
// (see ViewFile); a file asked for as a TextAsset, or with another extension (.json, .bytes …), loads as a
// TextAsset. A missing file gives null. Loaded assets are kept, as the engine keeps them, and are not in the
// scene: Instantiate makes the scene copy.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object _asset;

        public Object asset { get { return _asset; } }
    }

    public static class Resources
    {
        static string _rootPath;
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        public static string rootPath
        {
            get { return _rootPath ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set
            {
                _rootPath = value;
                ClearCache();
            }
        }

        internal static void ClearCache() { _loaded.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path, systemTypeInstance);
            return file == null ? null : LoadFile(file, systemTypeInstance);
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            return new ResourceRequest { _asset = Load(path, type), _isDone = true };
        }

        // Every asset of the type in the folder at path (and below it), or the one asset at path.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            string dir = FindDirectory(path);
            if (dir != null)
            {
                string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    Object o = LoadFile(file, systemTypeInstance);
                    if (o != null && systemTypeInstance.IsInstanceOfType(o)) found.Add(o);
                }
            }
            else
            {
                Object o = Load(path, systemTypeInstance);
                if (o != null) found.Add(o);
            }
            return found.ToArray();
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(_loaded))
            {
                if (pair.Value == (object)assetToUnload) _loaded.Remove(pair.Key);
            }
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { _isDone = true }; }

        static string FindFile(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string dir = FindDirectory(Path.GetDirectoryName(path));
            string stem = Path.GetFileName(path);
            if (dir == null) return null;
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(file), stem, StringComparison.OrdinalIgnoreCase)) continue;
                bool view = IsView(file, type);
                if (view ? type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)
                         : type.IsAssignableFrom(typeof(TextAsset))) return file;
            }
            return null;
        }

        // The folder below the root at a relative path, matching names without regard to case as the engine does.
        static string FindDirectory(string relative)
        {
            string dir = rootPath;
            if (!Directory.Exists(dir)) return null;
            foreach (string part in (relative ?? "").Split('/', '\\'))
            {
                if (part.Length == 0) continue;
                string next = null;
                foreach (string d in Directory.GetDirectories(dir))
                {
                    if (string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase))
                    {
                        next = d;
                        break;
                    }
                }
                if (next == null) return null;
                dir = next;
            }
            return dir;
        }

        static bool IsView(string file, Type type)
        {
            return Path.GetExtension(file) == ".txt" && type != typeof(TextAsset);
        }

        static Object LoadFile(string file, Type type)
        {
            string key = file + "|" + (IsView(file, type) ? "view" : "text");
            Object o;
            if (_loaded.TryGetValue(key, out o) && o != null && !(o is GameObject && ((GameObject)o)._inScene))
            {
                return Select(o, type);
            }
            if (IsView(file, type))
            {
                if (!type.IsAssignableFrom(typeof(GameObject)) && !typeof(Component).IsAssignableFrom(type)) return null;
                o = ViewFile.Build(File.ReadAllLines(file), file);
            }
            else
            {
                o = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            }
            if (o != null) _loaded[key] = o;
            return Select(o, type);
        }

        // A component type asked for gives that component of the loaded object's root.
        static Object Select(Object o, Type type)
        {
            GameObject go = o as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(o) ? o : null;
        }
    }
}
