// Stand-in for UnityEngine.Screen (Unity engine): there is no display here; the screen is 1280 x 720 and
// keeps its sleep timeout.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Resolution currentResolution => new Resolution { width = width };

        internal static void ResetState()
        {
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
}
