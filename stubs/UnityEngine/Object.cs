// Stand-in for UnityEngine.Object: engine object identity, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal bool destroyed;
        readonly int instanceId = ++nextId;
        string objName = "";

        /// <summary>
        /// Reading or writing the name of a destroyed object still works here, unlike Unity, which
        /// throws once the object has been destroyed.
        /// </summary>
        public virtual string name
        {
            get { return objName; }
            set { objName = value; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        /// <summary>
        /// A destroyed object still prints its name and type here, unlike Unity, which prints null
        /// for a destroyed object.
        /// </summary>
        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !IsAlive(this);
        }

        static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(b, null))
                return !IsAlive(a);
            if (ReferenceEquals(a, null))
                return !IsAlive(b);
            return false;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original, null, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return ObjectCloner.Clone(original, parent, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCloner.Clone(original, null, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
                return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.dontDestroy = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] all = FindObjectsOfType(typeof(T));
            T[] result = new T[all.Length];
            Array.Copy(all, result, all.Length);
            return result;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsAssignableFrom(typeof(GameObject)))
                    result.Add(go);
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled))
                        result.Add(c);
                }
            }
            return result.ToArray();
        }
    }
}
