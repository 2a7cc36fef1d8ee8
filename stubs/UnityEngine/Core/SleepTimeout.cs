// Stand-in for UnityEngine.SleepTimeout (Unity engine): the special values of Screen.sleepTimeout.
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int SystemSetting = -2;
    }
}
