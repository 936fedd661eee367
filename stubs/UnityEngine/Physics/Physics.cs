// Stand-in for UnityEngine.Physics, RaycastHit and Ray: queries against the live colliders, and the fixed step (bodies, joints, trigger messages).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }

        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                return body != null ? body.transform : collider != null ? collider.transform : null;
            }
        }
    }

    public static class Physics
    {
        const int DefaultLayers = ~(1 << 2);
        internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly Dictionary<long, Collider[]> touching = new Dictionary<long, Collider[]>();
        static bool hooked;

        internal static void Hook()
        {
            if (hooked)
                return;
            hooked = true;
            EngineLoop.FixedStep += Step;
            EngineLoop.OnReset += touching.Clear;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultLayers)
        {
            return Cast(origin, direction, maxDistance, layerMask).Count > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultLayers)
        {
            return Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        }

        /// <summary>
        /// Hits come back sorted nearest first here, while Unity leaves the order of RaycastAll
        /// results undefined.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultLayers)
        {
            return Cast(origin, direction, maxDistance, layerMask).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && Vector3.Distance(position, c.Core(position)) <= radius + c.Radius)
                    found.Add(c);
            }
            return found.ToArray();
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-12f)
                return hits;
            Vector3 d = direction / len;
            foreach (Collider c in Colliders())
            {
                float t;
                Vector3 n;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Ray(origin, d, out t, out n) && t <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        internal static List<Collider> Colliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled)
                        list.Add(col);
                }
            }
            return list;
        }

        // Distance between the surfaces of a (moved by shiftA) and b; negative when they overlap.
        internal static float Gap(Collider a, Collider b, Vector3 shiftA)
        {
            Vector3 ca = a.Center + shiftA, cb = b.Center, ea = a.Extents(), eb = b.Extents();
            float r = a.Radius + b.Radius;
            for (int i = 0; i < 3; i++)
            {
                float g = Mathf.Abs(ca[i] - cb[i]) - ea[i] - eb[i] - r;
                if (g > 0f)
                    return g;
            }
            Vector3 pa = ca, pb = cb;
            for (int i = 0; i < 32; i++)
            {
                pb = b.Core(pa);
                Vector3 next = a.Core(pb - shiftA) + shiftA;
                bool done = (next - pa).sqrMagnitude < 1e-14f;
                pa = next;
                if (done)
                    break;
            }
            return Vector3.Distance(pa, b.Core(pa)) - r;
        }

        // Motion of self along x, z, then y, each cut short where a solid collider would be entered.
        internal static Vector3 Sweep(Collider self, Vector3 motion, ref CollisionFlags flags)
        {
            Rigidbody body = self.attachedRigidbody;
            List<Collider> solid = new List<Collider>();
            foreach (Collider c in Colliders())
            {
                if (c != self && !c.isTrigger && (body == null || c.attachedRigidbody != body) && Gap(self, c, Vector3.zero) >= 0f)
                    solid.Add(c);
            }
            Vector3 moved = Vector3.zero;
            foreach (int i in new[] { 0, 2, 1 })
            {
                Vector3 step = Vector3.zero;
                step[i] = motion[i];
                if (step[i] == 0f)
                    continue;
                if (Blocked(self, solid, moved + step))
                {
                    float lo = 0f, hi = 1f;
                    for (int k = 0; k < 12; k++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (Blocked(self, solid, moved + step * mid))
                            hi = mid;
                        else
                            lo = mid;
                    }
                    step *= lo;
                    flags |= i != 1 ? CollisionFlags.Sides : motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                }
                moved += step;
            }
            return moved;
        }

        static bool Blocked(Collider self, List<Collider> solid, Vector3 shift)
        {
            foreach (Collider c in solid)
            {
                if (Gap(self, c, shift) < 0f)
                    return true;
            }
            return false;
        }

        static void Step()
        {
            List<Rigidbody> bodies = new List<Rigidbody>();
            List<Joint> joints = new List<Joint>();
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                foreach (Component c in go.components)
                {
                    if (c is Rigidbody rb)
                        bodies.Add(rb);
                    else if (c is Joint j)
                        joints.Add(j);
                }
            }
            foreach (Rigidbody rb in bodies)
                rb.Step(Time.fixedDeltaTime);
            foreach (Joint j in joints)
                j.Check();
            Triggers();
        }

        /// <summary>
        /// Unity sends trigger messages only when one collider of the pair has a Rigidbody, and
        /// also sends OnTriggerStay each step and OnCollision messages for solid contacts. Here any
        /// overlapping pair with a trigger counts, with or without a Rigidbody, and only
        /// OnTriggerEnter and OnTriggerExit are ever sent.
        /// </summary>
        static void Triggers()
        {
            List<Collider> all = Colliders();
            Dictionary<long, Collider[]> now = new Dictionary<long, Collider[]>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Gap(a, b, Vector3.zero) <= 0f)
                        now[Key(a, b)] = new[] { a, b };
                }
            }
            List<Collider[]> exits = new List<Collider[]>(), enters = new List<Collider[]>();
            foreach (KeyValuePair<long, Collider[]> p in touching)
            {
                if (!now.ContainsKey(p.Key) && p.Value[0].Live && p.Value[1].Live)
                    exits.Add(p.Value);
            }
            foreach (KeyValuePair<long, Collider[]> p in now)
            {
                if (!touching.ContainsKey(p.Key))
                    enters.Add(p.Value);
            }
            touching.Clear();
            foreach (KeyValuePair<long, Collider[]> p in now)
                touching[p.Key] = p.Value;
            Send(exits, "OnTriggerExit");
            Send(enters, "OnTriggerEnter");
        }

        static long Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        static void Send(List<Collider[]> pairs, string message)
        {
            foreach (Collider[] p in pairs)
            {
                for (int k = 0; k < 2; k++)
                {
                    if (p[k].Live && p[1 - k].Live)
                        p[k].gameObject.SendMessage(message, p[1 - k], SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
