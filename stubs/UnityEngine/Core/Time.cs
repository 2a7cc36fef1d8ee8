// Stand-in for UnityEngine.Time (Unity engine): the game clock, advanced by the frame loop (EngineLoop)
// one FrameStep per frame; deltaTime is scaled by timeScale, the unscaled clock is not.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static Stopwatch realClock = Stopwatch.StartNew();
        private static float scale = 1f;
        private static float levelLoadTime;

        private static double clock;
        private static double unscaledClock;

        public static float time => (float)clock;
        public static float unscaledTime => (float)unscaledClock;
        public static float deltaTime => EngineLoop.FrameStep * scale;
        public static float unscaledDeltaTime => EngineLoop.FrameStep;
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)realClock.Elapsed.TotalSeconds;
        public static float timeSinceLevelLoad => time - levelLoadTime;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float step)
        {
            clock += (double)step * scale;
            unscaledClock += step;
            frameCount++;
        }

        internal static void MarkLevelLoaded() => levelLoadTime = time;

        internal static void ResetClock()
        {
            clock = 0d;
            unscaledClock = 0d;
            frameCount = 0;
            scale = 1f;
            levelLoadTime = 0f;
            fixedDeltaTime = 0.02f;
            realClock = Stopwatch.StartNew();
        }
    }
}
