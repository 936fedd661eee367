// Easing curves over progress p in 0..1.
namespace DalriVex.FlatArmy
{
    public static class Easings
    {
        public static float CircularEaseIn(float p)
        {
            // Gives 0 at p 0 and 1 at p 1; p 0.5 gives about 0.134, so motion starts slowly.
            return 1f - (float)System.Math.Sqrt(1f - p * p);
        }

        public static float CubicEaseIn(float p)
        {
            return p * p * p;
        }

        public static float QuarticEaseOut(float p)
        {
            var f = p - 1f;
            // With f = p - 1, this equals 1 minus f to the fourth; p 0.5 gives 0.9375.
            return f * f * f * (1f - p) + 1f;
        }
    }
}
