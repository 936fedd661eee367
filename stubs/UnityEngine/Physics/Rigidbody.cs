// Stand-in for UnityEngine.Rigidbody, ForceMode and Joint: bodies moved each fixed step by velocity, forces and gravity; joints break past breakForce.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public class Rigidbody : Component
    {
        Vector3 v, w;
        internal Vector3 pushV, pushW, rateV, rateW;
        internal float lastForce, lastTorque;
        internal bool sleeping;

        public float mass = 1f;
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;

        public Rigidbody()
        {
            Physics.Hook();
        }

        public Vector3 velocity
        {
            get { return v; }
            set
            {
                v = value;
                sleeping = false;
            }
        }

        public Vector3 angularVelocity
        {
            get { return w; }
            set
            {
                w = value;
                sleeping = false;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
                return;
            sleeping = false;
            float m = mode == ForceMode.Force || mode == ForceMode.Impulse ? Mathf.Max(mass, 1e-7f) : 1f;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
                rateV += force / m;
            else
                pushV += force / m;
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
                return;
            sleeping = false;
            // Unity divides torque by the inertia tensor. Here torque is divided by mass, so the
            // body's shape and colliders play no part in how fast it turns.
            float m = mode == ForceMode.Force || mode == ForceMode.Impulse ? Mathf.Max(mass, 1e-7f) : 1f;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
                rateW += torque / m;
            else
                pushW += torque / m;
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 at = transform.position, d = at - (explosionPosition - Vector3.up * upwardsModifier);
            float dist = Vector3.Distance(at, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius)
                return;
            float k = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((d.sqrMagnitude > 0f ? d.normalized : Vector3.up) * explosionForce * k, mode);
        }

        /// <summary>
        /// Does nothing here, since this stub keeps no inertia tensor; Unity recomputes the tensor
        /// from the attached colliders.
        /// </summary>
        public void ResetInertiaTensor()
        {
        }

        public void Sleep()
        {
            v = w = pushV = pushW = rateV = rateW = Vector3.zero;
            sleeping = true;
        }

        internal void Step(float dt)
        {
            Vector3 dv = pushV + rateV * dt, dw = pushW + rateW * dt;
            pushV = pushW = rateV = rateW = Vector3.zero;
            lastForce = lastTorque = 0f;
            if (isKinematic || sleeping || destroyed || !gameObject.activeInHierarchy)
                return;
            lastForce = dv.magnitude * mass / dt;
            lastTorque = dw.magnitude * mass / dt;
            v += dv;
            w += dw;
            if (useGravity)
                v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - drag * dt);
            Collider own = GetComponent<Collider>();
            Vector3 move = v * dt;
            if (own != null && own.Live && !own.isTrigger)
            {
                CollisionFlags flags = CollisionFlags.None;
                Vector3 done = Physics.Sweep(own, move, ref flags);
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(done[i] - move[i]) > 1e-6f)
                        v[i] = 0f;
                }
                move = done;
            }
            transform.position += move;
            float angle = w.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0f)
                transform.rotation = Quaternion.AngleAxis(angle, w.normalized) * transform.rotation;
        }
    }

    public class Joint : Component
    {
        public float breakForce = Mathf.Infinity;
        public float breakTorque = Mathf.Infinity;
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        public bool enablePreprocessing = true;
        bool broken;

        /// <summary>
        /// Unlike a Unity joint, this never holds the body to connectedBody, and anchor is unused.
        /// It breaks only when the force or torque that the body itself received in the last step
        /// (lastForce, lastTorque, from AddForce and AddTorque) passes the limits. Unity compares
        /// the limits with the force the joint carries.
        /// </summary>
        internal void Check()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body == null || broken || destroyed || !gameObject.activeInHierarchy)
                return;
            if (body.lastForce > breakForce || body.lastTorque > breakTorque)
            {
                float force = Mathf.Max(body.lastForce, body.lastTorque);
                broken = true;
                Destroy(this);
                gameObject.SendMessage("OnJointBreak", force, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
