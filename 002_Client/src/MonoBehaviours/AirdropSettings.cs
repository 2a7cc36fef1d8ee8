using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Airdrops: the waves (how many boxes, when they are announced and when they fall, in
    /// seconds of game time), the fall, and the opening of a landed box.
    /// </summary>
    [Serializable]
    public class AirdropSettings
    {
        [Serializable]
        public class AirdropWave
        {
            public int amount = 1;
            public float messageDelay;
            public float dropDelay;
        }

        public AirdropWave[] airdropWaves = new AirdropWave[0];
        public float dropDelay = 10f;
        public float height = 60f;
        public float landingSpeed = 5f;
        public float openDistance = 3f;
        public float openTime = 3f;
        public float maxMoveSpeedForOpen = 0.5f;
        public float openIndicatorTime = 5f;
        public float openIndicatorLoopDuration = 0.5f;
        public float vehicleCrashDistance = 9f;
        public float worldMarkerMaxTime = 60f;
    }
}
