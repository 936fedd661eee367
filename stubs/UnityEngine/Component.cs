// Stand-in for UnityEngine.Component and Behaviour: the parts attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return go.transform; }
        }

        public override string name
        {
            get { return go != null ? go.name : base.name; }
            set
            {
                if (go != null)
                    go.name = value;
            }
        }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return go.tag == tag;
        }

        public Component GetComponent(Type type)
        {
            return go.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public Component GetComponent(string type)
        {
            return go.GetComponent(type);
        }

        public Component[] GetComponents(Type type)
        {
            return go.GetComponents(type);
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            go.GetComponents(results);
        }

        public Component GetComponentInChildren(Type type)
        {
            return go.GetComponentInChildren(type);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return go.GetComponentInChildren(type, includeInactive);
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return go.GetComponentInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return go.GetComponentsInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return go.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            go.GetComponentsInChildren(includeInactive, results);
        }

        public Component GetComponentInParent(Type type)
        {
            return go.GetComponentInParent(type);
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            return go.GetComponentsInParent(type, includeInactive);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return go.GetComponentsInParent<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            go.SendMessage(methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            go.SendMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            go.BroadcastMessage(methodName, parameter, options);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken;
        internal bool live;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                EngineLoop.Refresh(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return live; }
        }
    }
}
