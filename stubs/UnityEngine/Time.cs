// Stand-in for UnityEngine.Time: frame clock advanced by EngineLoop.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        static float delta;
        static bool inFixed;
        static float levelStart;

        /// <summary>
        /// Inside the fixed step this still gives the frame's time. Unity returns Time.fixedTime
        /// when it is read from FixedUpdate.
        /// </summary>
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime = 0.02f;

        public static float deltaTime
        {
            get { return inFixed ? fixedDeltaTime : delta; }
        }

        public static float timeSinceLevelLoad
        {
            get { return time - levelStart; }
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            delta = dt;
            time += delta;
        }

        internal static void SetFixed(bool value)
        {
            inFixed = value;
        }

        internal static void LevelLoaded()
        {
            levelStart = time;
        }

        internal static void Reset()
        {
            time = levelStart = delta = 0f;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            inFixed = false;
        }
    }
}
