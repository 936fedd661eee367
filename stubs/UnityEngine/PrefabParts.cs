// Stand-in for the engine's prefab deserialisation: children named in a prefab file, serialized references wired to blank objects.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class PrefabParts
    {
        // A line "child/path/Type.Name" puts that component on the named (nested) child.
        internal static bool AddChild(GameObject root, string line)
        {
            int slash = line.LastIndexOf('/');
            if (slash < 0)
                return false;
            Transform t = root.transform;
            foreach (string part in line.Substring(0, slash).Split('/'))
            {
                Transform next = t.Find(part);
                if (next == null)
                {
                    next = new GameObject(part).transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            string name = line.Substring(slash + 1);
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
            if (type == null)
                throw new InvalidOperationException("Prefab line " + line + ": no component type " + name);
            t.gameObject.AddComponent(type);
            return true;
        }

        // A saved prefab has no null references: each one left empty gets a blank child object, lists and curves an empty one.
        internal static void Fill(GameObject root, int depth = 0)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.GetValue(c) != null)
                            continue;
                        Type ft = f.FieldType;
                        if (ft == typeof(GameObject))
                            f.SetValue(c, Child(c, f.Name));
                        else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && depth < 2)
                        {
                            GameObject child = Child(c, f.Name);
                            f.SetValue(c, child.AddComponent(ft));
                            Fill(child, depth + 1);
                        }
                        else if (ft.IsArray)
                            f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                        else if (typeof(IList).IsAssignableFrom(ft) && ft.IsGenericType)
                            f.SetValue(c, Activator.CreateInstance(ft));
                        else if (ft == typeof(AnimationCurve))
                            f.SetValue(c, new AnimationCurve());
                    }
                }
            }
        }

        static GameObject Child(Component owner, string name)
        {
            Transform named = owner.transform.Find(name);
            if (named != null)
                return named.gameObject;
            GameObject go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return go;
        }
    }
}
