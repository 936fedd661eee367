// Stand-in for UnityEngine.CharacterController: an upright capsule moved by Move, stopped by solid colliders.
namespace UnityEngine
{
    /// <summary>
    /// Unity's controller also has stepOffset, slopeLimit and skinWidth settings, and this one has
    /// none of them.
    /// </summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        public bool isGrounded { get; private set; }

        public Vector3 velocity { get; private set; }

        internal override Vector3 Center
        {
            get { return transform.TransformPoint(center); }
        }

        internal override float Radius
        {
            get { return CapsuleCollider.CapsuleRadius(this, 1, radius); }
        }

        internal override void Segment(out Vector3 a, out Vector3 b)
        {
            CapsuleCollider.CapsuleSegment(this, 1, radius, height, out a, out b);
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

        public CollisionFlags Move(Vector3 motion)
        {
            CollisionFlags flags = CollisionFlags.None;
            Vector3 moved = Physics.Sweep(this, motion, ref flags);
            transform.position += moved;
            velocity = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }

    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }
}
