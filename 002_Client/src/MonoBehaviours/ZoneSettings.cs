using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The shrinking zone: the time before it appears, then each step's circle radius, how long
    /// it stands (staticTime) and shrinks to the next (dynamicTime), and the damage a second
    /// outside it.
    /// </summary>
    [Serializable]
    public class ZoneSettings
    {
        [Serializable]
        public class ZoneStep
        {
            public float radius;
            public float staticTime;
            public float dynamicTime;
            public int damage;
        }

        public float zoneFreezeTime = 60f;
        public ZoneStep[] zoneSteps = new ZoneStep[0];
    }
}
