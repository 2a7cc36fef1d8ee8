using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The noise of steps and the noise markers.
    /// </summary>
    [Serializable]
    public class AudibilitySettings
    {
        public float runNoiseChance = 0.5f;
        public float crouchNoiseChance = 0.1f;
        public float runNoiseRecheckTime = 1f;
        public float crouchNoiseRecheckTime = 2f;
        public float minArcLength = 10f;
        public float maxArcLength = 60f;
        public float noiseMarkerHideTime = 1f;
    }
}
