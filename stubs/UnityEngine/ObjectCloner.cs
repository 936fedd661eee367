// Stand-in for the engine's Instantiate: copies a GameObject tree, its components and their serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class ObjectCloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Dictionary<Object, Object> none = new Dictionary<Object, Object>();
                CopyFields(original, copy, none);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasSuspended = EngineLoop.suspended;
            bool wasAsset = EngineLoop.creatingAsset;
            EngineLoop.suspended = true;
            EngineLoop.creatingAsset = false;
            GameObject root;
            try
            {
                root = CopyTree(source, map);
                foreach (KeyValuePair<Object, Object> p in map)
                {
                    if (p.Key is Component && !(p.Key is Transform))
                        CopyFields(p.Key, p.Value, map);
                }
            }
            finally
            {
                EngineLoop.suspended = wasSuspended;
                EngineLoop.creatingAsset = wasAsset;
            }
            root.name = source.name + "(Clone)";
            Transform t = root.transform;
            if (parent != null)
            {
                t.parentInternal = parent;
                parent.children.Add(t);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            if (!wasSuspended)
                EngineLoop.RefreshTree(t);
            return original is GameObject ? (Object)root : map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            map[source] = copy;
            copy.layer = source.layer;
            copy.tag = source.tag;
            if (!source.activeSelf)
                copy.SetActive(false);
            foreach (Component c in source.components)
            {
                if (c is Transform st)
                {
                    if (st.GetType() != typeof(Transform))
                        copy.AddComponent(st.GetType());
                    st.CopyLocal(copy.transform);
                    map[st] = copy.transform;
                    continue;
                }
                Component cc = copy.AddComponent(c.GetType());
                map[c] = cc;
                if (c is Behaviour b)
                    ((Behaviour)cc).enabled = b.enabled;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cg = CopyTree(child.gameObject, map);
                cg.transform.parentInternal = copy.transform;
                copy.transform.children.Add(cg.transform);
            }
            return copy;
        }

        static bool EngineType(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        static bool Core(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object) && !Core(t); t = t.BaseType)
            {
                bool all = EngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (!all && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                        continue;
                    object value;
                    if (TryCopy(f.GetValue(from), f.FieldType, map, 0, out value))
                        f.SetValue(to, value);
                }
            }
        }

        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            // A null field stays null in the copy, unlike Unity, whose serializer gives the clone
            // an empty array, an empty list or a new instance of a serializable class in place of
            // null.
            if (value == null)
                return !typeof(Delegate).IsAssignableFrom(type);
            Type vt = value.GetType();
            // Every struct is copied whole, private fields included, whether or not it is marked
            // Serializable, unlike Unity, which copies only the serialized fields of Serializable
            // structs and leaves a field of any other struct type at its default.
            if (vt.IsPrimitive || vt.IsEnum || value is string || vt.IsValueType)
                return true;
            if (value is Object o)
            {
                Object mapped;
                if (map.TryGetValue(o, out mapped))
                    result = mapped;
                return true;
            }
            if (depth > 7)
                return false;
            if (value is Array arr)
            {
                Type et = vt.GetElementType();
                Array copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    object e;
                    copy.SetValue(TryCopy(arr.GetValue(i), et, map, depth + 1, out e) ? e : arr.GetValue(i), i);
                }
                result = copy;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = vt.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value)
                {
                    object e;
                    copy.Add(TryCopy(item, et, map, depth + 1, out e) ? e : item);
                }
                result = copy;
                return true;
            }
            if (value is Delegate || vt.Namespace == null || vt.Namespace.StartsWith("System") || !vt.IsDefined(typeof(SerializableAttribute), false))
                return false;
            if (vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return false;
            object clone = Activator.CreateInstance(vt, true);
            CopyFields(value, clone, map);
            result = clone;
            return true;
        }
    }
}
