// Stand-in for UnityEngine.WaitForSecondsRealtime (Unity engine): a coroutine waits this many seconds of
// unscaled time (the frame loop's unscaled clock, so that runs are repeatable).
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float waitUntil;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            waitUntil = Time.unscaledTime + time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting => Time.unscaledTime < waitUntil;
    }
}
