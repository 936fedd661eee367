// Stand-in for UnityEngine.GameObject: components, activation, tag, layer, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroy;
        internal bool isAsset;
        bool active = true;
        Transform trans;

        /// <summary>
        /// Plain field with no range check, so any int is kept, unlike Unity, whose layer setter
        /// accepts only 0 to 31 and logs an error for other values.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted here, unlike Unity, whose tag setter throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            isAsset = EngineLoop.creatingAsset;
            trans = new Transform();
            Attach(trans);
            EngineLoop.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform
        {
            get { return trans; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed)
                    return false;
                for (Transform t = trans; t != null; t = t.parentInternal)
                {
                    if (!t.gameObject.active)
                        return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            EngineLoop.RefreshTree(trans);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            if (c is Transform t && t != trans)
            {
                trans.CopyInto(t);
                components[0] = t;
                trans = t;
                return;
            }
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(trans))
                    return trans;
                Transform t = (Transform)Activator.CreateInstance(componentType, true);
                Attach(t);
                return t;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            EngineLoop.Added(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            return Collect<T>(false, true);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = Collect<T>(true, false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return Collect<T>(true, false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Collect<T>(true, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            T[] all = GetComponentsInParent<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            List<Component> list = new List<Component>();
            for (Transform t = trans; t != null; t = t.parentInternal)
                t.gameObject.Collect(typeof(T), list, false, false);
            return Cast<T>(list);
        }

        T[] Collect<T>(bool children, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Collect(typeof(T), list, children, includeInactive);
            return Cast<T>(list);
        }

        void Collect(Type type, List<Component> list, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !isAsset)
                return;
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                    list.Add(c);
            }
            if (!children)
                return;
            foreach (Transform child in trans.children)
                child.gameObject.Collect(type, list, true, includeInactive);
        }

        static T[] Cast<T>(List<Component> all)
        {
            T[] result = new T[all.Count];
            for (int i = 0; i < all.Count; i++)
                result[i] = (T)(object)all[i];
            return result;
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && EngineLoop.Call(mb, methodName, value, true))
                    found = true;
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
