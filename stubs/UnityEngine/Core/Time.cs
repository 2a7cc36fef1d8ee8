// Stand-in for UnityEngine.Time (Unity engine): the game clock, advanced by the frame loop (EngineLoop)
// one FrameStep per frame. Nothing scales time here, so the unscaled clock is the same clock.
namespace UnityEngine
{
    public static class Time
    {
        private static float levelLoadTime;

        private static double clock;

        public static float time => (float)clock;
        public static float unscaledTime => (float)clock;
        public static float deltaTime => EngineLoop.FrameStep;
        public static float unscaledDeltaTime => EngineLoop.FrameStep;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;

        internal static void Advance(float step)
        {
            clock += step;
            frameCount++;
        }

        internal static void MarkLevelLoaded() => levelLoadTime = time;

        internal static void ResetClock()
        {
            clock = 0d;
            frameCount = 0;
            levelLoadTime = 0f;
        }
    }
}
