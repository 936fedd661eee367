// Stand-in for the engine's prefab deserialisation: children and saved values named in a prefab file, serialized references wired to blank objects.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class PrefabParts
    {
        // A line "Type.Name" puts that component on the prefab, "child/path/Type.Name" on the named (nested) child.
        internal static void AddComponent(GameObject root, string line)
        {
            string name;
            GameObject go = Owner(root, line, out name);
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
            if (type == null)
                throw new InvalidOperationException("Prefab line " + line + ": no component type " + name);
            if (go.GetComponent(type) == null)
                go.AddComponent(type);
        }

        // The object a line speaks of: the prefab, or its (nested) child named by the path before the last '/', made if missing.
        static GameObject Owner(GameObject root, string line, out string last)
        {
            int slash = line.LastIndexOf('/');
            last = line.Substring(slash + 1);
            Transform t = root.transform;
            if (slash < 0)
                return root;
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
            return t.gameObject;
        }

        // A line "name=value" is a saved value: "layer=8" the root's layer, "BulletId=1" a field of one of its components;
        // "child/path/isTrigger=true" one of a child's (a field or property, "localPosition=1,0,0"), "zone.size=8,6,2" a struct field's member.
        internal static bool SetValue(GameObject root, string line)
        {
            int eq = line.IndexOf('=');
            if (eq < 0)
                return false;
            string name, value = line.Substring(eq + 1);
            GameObject go = Owner(root, line.Substring(0, eq), out name);
            string[] members = name.Split('.');
            if (members[0] == "layer")
                go.layer = int.Parse(value);
            else
            {
                Component c = go.GetComponents<Component>().FirstOrDefault(x => Member(x, members[0]) != null);
                if (c == null)
                    throw new InvalidOperationException("Prefab line " + line + ": no component has the field");
                Set(c, members, 0, value);
            }
            return true;
        }

        static MemberInfo Member(object owner, string name)
        {
            return (MemberInfo)owner.GetType().GetField(name) ?? owner.GetType().GetProperty(name);
        }

        // Sets owner's member path[i] (through the members of a struct after it); returns owner (a struct comes back boxed).
        static object Set(object owner, string[] path, int i, string value)
        {
            MemberInfo m = Member(owner, path[i]);
            FieldInfo f = m as FieldInfo;
            PropertyInfo p = m as PropertyInfo;
            Type type = f != null ? f.FieldType : p.PropertyType;
            object v = i + 1 < path.Length ? Set(f != null ? f.GetValue(owner) : p.GetValue(owner), path, i + 1, value) : Parse(value, type);
            if (f != null)
                f.SetValue(owner, v);
            else
                p.SetValue(owner, v);
            return owner;
        }

        // A vector is saved as "x,y,z"; other values as plain text.
        static object Parse(string value, Type type)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            if (type != typeof(Vector3))
                return Convert.ChangeType(value, type, inv);
            float[] xyz = value.Split(',').Select(x => float.Parse(x, inv)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }

        // A saved prefab has no null references: each one left empty gets a blank child object, lists and curves an empty one, a mesh a blank one.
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
                        else if (ft.IsArray && KeyOf(ft.GetElementType()) != null)
                            f.SetValue(c, Entries(ft.GetElementType()));
                        else if (ft.IsArray && IsArt(ft.GetElementType()))
                            f.SetValue(c, Entry(ft.GetElementType()));
                        else if (ft.IsArray)
                            f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                        else if (typeof(IList).IsAssignableFrom(ft) && ft.IsGenericType)
                            f.SetValue(c, Activator.CreateInstance(ft));
                        else if (ft == typeof(AnimationCurve))
                            f.SetValue(c, new AnimationCurve());
                        else if (ft == typeof(Mesh))
                            f.SetValue(c, new Mesh());
                    }
                }
            }
        }

        // Art (a clip, a sprite, a material): a saved array of it holds one blank piece (a weapon's fire sounds).
        static bool IsArt(Type t)
        {
            return typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject);
        }

        static Array Entry(Type t)
        {
            Array one = Array.CreateInstance(t, 1);
            one.SetValue(Activator.CreateInstance(t, true), 0);
            return one;
        }

        // The enum field that keys a [Serializable] entry (an EffectHolder's Type), if it has one.
        static FieldInfo KeyOf(Type t)
        {
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) ? t.GetFields().FirstOrDefault(f => f.FieldType.IsEnum) : null;
        }

        // A saved array of keyed entries holds one entry per key (an effect holder per effect), its art blank, its lists empty.
        static Array Entries(Type t)
        {
            FieldInfo key = KeyOf(t);
            Array keys = Enum.GetValues(key.FieldType);
            Array result = Array.CreateInstance(t, keys.Length);
            for (int i = 0; i < keys.Length; i++)
            {
                object entry = Activator.CreateInstance(t);
                key.SetValue(entry, keys.GetValue(i));
                foreach (FieldInfo f in t.GetFields())
                {
                    if (f.FieldType.IsArray)
                        f.SetValue(entry, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (IsArt(f.FieldType))
                        f.SetValue(entry, Activator.CreateInstance(f.FieldType, true));
                }
                result.SetValue(entry, i);
            }
            return result;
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
