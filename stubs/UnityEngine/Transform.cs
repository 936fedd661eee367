// Stand-in for UnityEngine.Transform and RectTransform: hierarchy and local/world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentInternal;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform()
        {
        }

        internal virtual void CopyLocal(Transform t)
        {
            t.localPos = localPos;
            t.localRot = localRot;
            t.localScl = localScl;
        }

        internal void CopyInto(Transform t)
        {
            CopyLocal(t);
            t.parentInternal = parentInternal;
            if (parentInternal != null)
                parentInternal.children[parentInternal.children.IndexOf(this)] = t;
            t.children.AddRange(children);
            foreach (Transform c in children)
                c.parentInternal = t;
            children.Clear();
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 position
        {
            get { return parentInternal == null ? localPos : parentInternal.TransformPoint(localPos); }
            set { localPos = parentInternal == null ? value : parentInternal.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentInternal == null ? localRot : parentInternal.rotation * localRot; }
            set { localRot = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Transform parent
        {
            get { return parentInternal; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentInternal != null)
                    t = t.parentInternal;
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentInternal)
                return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            if (parentInternal != null)
                parentInternal.children.Remove(this);
            parentInternal = p;
            if (p != null)
                p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            EngineLoop.RefreshTree(this);
        }

        public Vector3 lossyScale
        {
            // Scales here multiply axis by axis and ignore the parent's rotation. Unity's
            // lossyScale takes rotated parents into account.
            get { return parentInternal == null ? localScl : Vector3.Scale(parentInternal.lossyScale, localScl); }
        }

        static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                    return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public void SetSiblingIndex(int index)
        {
            // A transform with no parent is left unmoved in this stub. Unity reorders root objects
            // among the other roots of their scene.
            if (parentInternal == null)
                return;
            List<Transform> list = parentInternal.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 x = localPos + localRot * Vector3.Scale(localScl, p);
            return parentInternal == null ? x : parentInternal.TransformPoint(x);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 x = parentInternal == null ? p : parentInternal.InverseTransformPoint(p);
            x = Quaternion.Inverse(localRot) * (x - localPos);
            return new Vector3(Div(x.x, localScl.x), Div(x.y, localScl.y), Div(x.z, localScl.z));
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            // This is simply the local position here, with anchors and pivot ignored. Unity
            // measures it from the anchor reference point.
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform p)
                    size += Vector2.Scale(anchorMax - anchorMin, p.rect.size);
                else if (GetComponent<Canvas>() is Canvas c && c.renderMode == RenderMode.ScreenSpaceOverlay)
                    size = new Vector2(Screen.width, Screen.height) / c.scaleFactor; // a root overlay canvas covers the screen
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size)
        {
            Vector2 s = sizeDelta;
            // The size is stored straight into sizeDelta in this stub. Unity subtracts the parent
            // size spanned by the anchors, so the two agree only when anchorMin equals anchorMax.
            if (axis == Axis.Horizontal)
                s.x = size;
            else
                s.y = size;
            sizeDelta = s;
        }

        internal override void CopyLocal(Transform t)
        {
            base.CopyLocal(t);
            if (t is RectTransform r)
            {
                r.anchorMin = anchorMin;
                r.anchorMax = anchorMax;
                r.pivot = pivot;
                r.sizeDelta = sizeDelta;
            }
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }
    }
}
