// Stand-in for UnityEngine.Resources: assets by path from a registry that the start program and tests fill.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Stand-in API: makes an asset loadable at a path such as "Items/Sword" (no extension).</summary>
        public static void Register(string path, Object asset) { s_assets[Normalize(path)] = asset; }
        internal static void Clear() { s_assets.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || !s_assets.TryGetValue(Normalize(path), out Object o) || !Object.IsAlive(o)) return null;
            return Match(o, systemTypeInstance);
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
            return list.ToArray();
        }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Normalize(path);
            var list = new List<Object>();
            foreach (var pair in s_assets)
            {
                bool inside = folder.Length == 0 || pair.Key.Equals(folder, StringComparison.OrdinalIgnoreCase) || pair.Key.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
                Object m = inside && Object.IsAlive(pair.Value) ? Match(pair.Value, systemTypeInstance) : null;
                if (m != null) list.Add(m);
            }
            return list.ToArray();
        }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

        static Object Match(Object o, Type t)
        {
            if (t.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(t)) return go.GetComponent(t);
            return null;
        }
        static string Normalize(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }
    }
}
