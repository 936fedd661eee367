// Stand-in for UnityEngine.GameObject: components, activation, tags, layers, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroy;
        internal bool isAsset;
        bool active = true;
        Transform trans;

        public int layer;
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

        public bool isStatic { get; set; }

        public Scene scene
        {
            get { return SceneManager.GetActiveScene(); }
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

        internal void ReplaceTransform(Transform t)
        {
            trans = t;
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
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (r != null && GetComponent(r) == null)
                        AddComponent(r);
                }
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

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
            {
                if (c.GetType().Name == type)
                    return c;
            }
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            Collect(type, list, false, true);
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            return Cast<T>(GetComponents(typeof(T)));
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component[] all = GetComponentsInChildren(type, includeInactive);
            return all.Length > 0 ? all[0] : null;
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T), false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            Collect(type, list, true, includeInactive);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = trans; t != null; t = t.parentInternal)
            {
                if (!t.gameObject.activeInHierarchy && !isAsset)
                    continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            for (Transform t = trans; t != null; t = t.parentInternal)
            {
                if (includeInactive || t.gameObject.activeInHierarchy || isAsset)
                    t.gameObject.Collect(type, list, false, true);
            }
            return list.ToArray();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return Cast<T>(GetComponentsInParent(typeof(T), includeInactive));
        }

        internal void Collect(Type type, List<Component> list, bool children, bool includeInactive)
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

        static T[] Cast<T>(Component[] all)
        {
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++)
                result[i] = (T)(object)all[i];
            return result;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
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

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (Transform child in trans.children.ToArray())
                child.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    string[] parts = path.Split('/');
                    if (go.transform.parentInternal == null && go.name == parts[0])
                    {
                        Transform t = parts.Length == 1 ? go.transform : go.transform.Find(path.Substring(parts[0].Length + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                            return t.gameObject;
                    }
                }
                else if (go.name == name)
                    return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (go.activeInHierarchy && go.tag == tag)
                    list.Add(go);
            }
            return list.ToArray();
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
