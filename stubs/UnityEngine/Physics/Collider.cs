// Stand-in for UnityEngine.Collider and its shapes: each is a convex core (point, segment or box) grown by a radius, in world space.
namespace UnityEngine
{
    public class Collider : Component
    {
        bool on = true;

        public Collider()
        {
            Physics.Hook();
        }

        public bool enabled
        {
            get { return on; }
            set { on = value; }
        }

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        /// <summary>
        /// Computed the same way whether or not the collider is enabled or its object active,
        /// unlike Unity, which returns an empty box for a disabled collider or an inactive object.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 e = Extents() + Vector3.one * Radius;
                return new Bounds(Center, e * 2f);
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }

        internal bool Live
        {
            get { return on && !destroyed && gameObject.activeInHierarchy; }
        }

        internal virtual Vector3 Center
        {
            get { return transform.position; }
        }

        internal virtual float Radius
        {
            get { return 0f; }
        }

        // Half size of the core's world box.
        internal virtual Vector3 Extents()
        {
            return Vector3.zero;
        }

        // Point of the core nearest to p.
        internal virtual Vector3 Core(Vector3 p)
        {
            return Center;
        }

        // Entry distance and normal of a ray starting outside the shape.
        internal virtual bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            Vector3 a, b;
            Segment(out a, out b);
            return RaySegment(o, d, a, b, Radius, out t, out n);
        }

        internal virtual void Segment(out Vector3 a, out Vector3 b)
        {
            a = b = Center;
        }

        internal static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), h = b * b - (Vector3.Dot(oc, oc) - r * r);
            t = h < 0f ? -1f : -b - Mathf.Sqrt(h);
            return t >= 0f;
        }

        internal static bool RaySegment(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 n)
        {
            t = float.MaxValue;
            n = Vector3.zero;
            if ((o - OnSegment(o, a, b)).sqrMagnitude <= r * r)
                return false;
            float ts;
            if (RaySphere(o, d, a, r, out ts))
                t = ts;
            if (RaySphere(o, d, b, r, out ts) && ts < t)
                t = ts;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float ka = baba - bard * bard;
            if (ka > 1e-9f)
            {
                float kb = baba * Vector3.Dot(oa, d) - baoa * bard;
                float kc = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float h = kb * kb - ka * kc;
                if (h >= 0f)
                {
                    float tc = (-kb - Mathf.Sqrt(h)) / ka, y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba && tc < t)
                        t = tc;
                }
            }
            if (t == float.MaxValue)
                return false;
            Vector3 p = o + d * t;
            n = (p - OnSegment(p, a, b)).normalized;
            return true;
        }

        static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        internal Vector3 AbsScale
        {
            get { return Abs(transform.lossyScale); }
        }

        internal static Vector3 BoxExtents(Quaternion q, Vector3 half)
        {
            return Abs(q * Vector3.right) * half.x + Abs(q * Vector3.up) * half.y + Abs(q * Vector3.forward) * half.z;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 Center
        {
            get { return transform.TransformPoint(center); }
        }

        Vector3 Half
        {
            get { return Vector3.Scale(size, AbsScale) * 0.5f; }
        }

        internal override Vector3 Extents()
        {
            return BoxExtents(transform.rotation, Half);
        }

        internal override Vector3 Core(Vector3 p)
        {
            Quaternion q = transform.rotation;
            Vector3 h = Half, l = Quaternion.Inverse(q) * (p - Center);
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return Center + q * l;
        }

        internal override bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            Quaternion q = transform.rotation, iq = Quaternion.Inverse(q);
            Vector3 h = Half, lo = iq * (o - Center), ld = iq * d;
            float near = float.MinValue, far = float.MaxValue;
            int axis = -1;
            t = 0f;
            n = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ld[i]) < 1e-9f)
                {
                    if (Mathf.Abs(lo[i]) > h[i])
                        return false;
                    continue;
                }
                float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                if (t1 > near)
                {
                    near = t1;
                    axis = i;
                }
                far = Mathf.Min(far, t2);
            }
            if (axis < 0 || near > far || near < 0f)
                return false;
            Vector3 ln = Vector3.zero;
            ln[axis] = ld[axis] > 0f ? -1f : 1f;
            t = near;
            n = q * ln;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 Center
        {
            get { return transform.TransformPoint(center); }
        }

        internal override float Radius
        {
            get
            {
                Vector3 s = AbsScale;
                return radius * Mathf.Max(s.x, s.y, s.z);
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override Vector3 Center
        {
            get { return transform.TransformPoint(center); }
        }

        internal override float Radius
        {
            get { return CapsuleRadius(this, direction, radius); }
        }

        internal override void Segment(out Vector3 a, out Vector3 b)
        {
            CapsuleSegment(this, direction, radius, height, out a, out b);
        }

        internal override Vector3 Core(Vector3 p)
        {
            Vector3 a, b;
            Segment(out a, out b);
            return OnSegment(p, a, b);
        }

        internal override Vector3 Extents()
        {
            Vector3 a, b;
            Segment(out a, out b);
            return Vector3.Max(a - b, b - a) * 0.5f;
        }

        internal static float CapsuleRadius(Collider c, int dir, float radius)
        {
            Vector3 s = c.AbsScale;
            s[dir] = 0f;
            return radius * Mathf.Max(s.x, s.y, s.z);
        }

        internal static void CapsuleSegment(Collider c, int dir, float radius, float height, out Vector3 a, out Vector3 b)
        {
            Vector3 axis = Vector3.zero;
            axis[dir] = 1f;
            float half = Mathf.Max(0f, height * c.AbsScale[dir] * 0.5f - CapsuleRadius(c, dir, radius));
            axis = c.transform.rotation * axis * half;
            a = c.Center - axis;
            b = c.Center + axis;
        }
    }
}
