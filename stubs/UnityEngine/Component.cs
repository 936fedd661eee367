// Stand-in for UnityEngine.Component and Behaviour: the parts attached to a GameObject.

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

        /// <summary>
        /// This is a plain string comparison here; Unity reports an error when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public bool CompareTag(string tag)
        {
            return go.tag == tag;
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return go.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }

        public T[] GetComponentsInParent<T>()
        {
            return go.GetComponentsInParent<T>();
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
