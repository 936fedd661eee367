// Stand-in for UnityEngine.Resources: text assets and .prefab files under <app>/Resources; art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + "|" + systemTypeInstance.FullName;
            Object found;
            if (cache.TryGetValue(key, out found) && found)
                return found;
            found = Find(path, systemTypeInstance);
            if (found != null)
                cache[key] = found;
            return found;
        }

        static Object Find(string path, Type type)
        {
            string file = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(file);
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(file) + ".*") : new string[0];
            string prefab = files.FirstOrDefault(f => f.EndsWith(".prefab"));
            if (prefab != null && (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)))
            {
                GameObject go = LoadPrefab(prefab);
                return type.IsAssignableFrom(typeof(GameObject)) ? (Object)go : go.GetComponent(type);
            }
            // A sound file is art: a blank clip.
            if (files.Any(f => f.EndsWith(".wav")) && type.IsAssignableFrom(typeof(AudioClip)))
                return GetBuiltinResource(typeof(AudioClip), path);
            string text = files.FirstOrDefault(f => !f.EndsWith(".prefab"));
            if (text != null && type.IsAssignableFrom(typeof(TextAsset)))
                return LoadText(text);
            if (type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset) || typeof(Component).IsAssignableFrom(type))
                return null;
            // Any other type requested at a path with no loadable file, such as a sprite or
            // texture, still gets a new blank object named after the path's last part in this
            // stub. Unity's Load returns null for a missing asset.
            return GetBuiltinResource(type, path);
        }

        static TextAsset LoadText(string file)
        {
            return new TextAsset { name = Path.GetFileNameWithoutExtension(file), data = File.ReadAllBytes(file) };
        }

        static GameObject LoadPrefab(string file)
        {
            bool was = EngineLoop.creatingAsset;
            EngineLoop.creatingAsset = true;
            try
            {
                GameObject go = new GameObject(Path.GetFileNameWithoutExtension(file));
                foreach (string line in File.ReadAllLines(file))
                {
                    string name = line.Trim();
                    if (name.Length > 0 && !PrefabParts.SetValue(go, name))
                        PrefabParts.AddComponent(go, name);
                }
                PrefabParts.Fill(go);
                return go;
            }
            finally
            {
                EngineLoop.creatingAsset = was;
            }
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Root, path);
            List<Object> result = new List<Object>();
            if (!Directory.Exists(dir))
            {
                Object one = Load(path, systemTypeInstance);
                if (one != null)
                    result.Add(one);
                return result.ToArray();
            }
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string rel = Path.GetRelativePath(Root, file);
                rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).Replace('\\', '/');
                Object o = Load(rel, systemTypeInstance);
                if (o != null && !result.Contains(o))
                    result.Add(o);
            }
            return result.ToArray();
        }

        // The scene's objects of a type, shown or hidden (assets left out).
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return EngineLoop.AllObjects().SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            return (T)GetBuiltinResource(typeof(T), path);
        }

        static Object GetBuiltinResource(Type type, string path)
        {
            Object placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = Path.GetFileName(path);
            return placeholder;
        }

        public static void UnloadUnusedAssets()
        {
            // This stub only empties the load cache and returns nothing. Unity frees assets that
            // nothing references any more and returns an AsyncOperation.
            cache.Clear();
        }

        internal static void Reset()
        {
            cache.Clear();
        }
    }
}
