// Stand-in for UnityEngine.Random: seeded pseudo-random numbers.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static int seed
        {
            set { rng = new System.Random(value); }
        }

        /// <summary>
        /// NextDouble stays below 1, so value and the float Range never return their upper bound
        /// here; Unity includes it in both.
        /// </summary>
        public static float value
        {
            get { return (float)rng.NextDouble(); }
        }

        public static float Range(float min, float max)
        {
            return min + (float)rng.NextDouble() * (max - min);
        }

        public static int Range(int min, int max)
        {
            return max <= min ? min : rng.Next(min, max);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Color ColorHSV()
        {
            float h = value * 6f, v = value, sat = value;
            int sector = (int)h % 6;
            float f = h - (int)h;
            float p = v * (1f - sat), q = v * (1f - sat * f), t = v * (1f - sat * (1f - f));
            switch (sector)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }
    }
}
