// Stand-in for UnityEngine.AnimationCurve and Keyframe: cubic Hermite curve through keys, clamped at the ends.
namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [System.Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve() : this(new Keyframe[0])
        {
        }

        /// <summary>
        /// Keeps and sorts the caller's own array in place, so later edits to that array change
        /// this curve. Unity copies the keys.
        /// </summary>
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
            System.Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public float Evaluate(float time)
        {
            int n = keys.Length;
            if (n == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            if (time >= keys[n - 1].time)
                return keys[n - 1].value;
            int i = 1;
            while (keys[i].time < time)
                i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
