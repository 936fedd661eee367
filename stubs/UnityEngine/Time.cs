// Stand-in for UnityEngine.Time: frame clock advanced by EngineLoop.RunFrame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float delta;
        static float unscaledDelta;
        static bool inFixed;
        static float levelStart;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;

        public static float deltaTime
        {
            get { return inFixed ? fixedDeltaTime : delta; }
        }

        public static float smoothDeltaTime
        {
            get { return delta; }
        }

        public static float unscaledDeltaTime
        {
            get { return unscaledDelta; }
        }

        public static float fixedUnscaledDeltaTime
        {
            get { return fixedDeltaTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return time - levelStart; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        public static bool inFixedTimeStep
        {
            get { return inFixed; }
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDelta = dt;
            unscaledTime += dt;
            delta = dt * timeScale;
            time += delta;
        }

        internal static void BeginFixed()
        {
            inFixed = true;
            fixedTime += fixedDeltaTime;
        }

        internal static void EndFixed()
        {
            inFixed = false;
        }

        internal static void LevelLoaded()
        {
            levelStart = time;
        }

        internal static void Reset()
        {
            time = unscaledTime = fixedTime = levelStart = delta = unscaledDelta = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixed = false;
        }
    }
}
