using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// How long an avatar stays seen after leaving sight (a random delay between the two).
    /// </summary>
    [Serializable]
    public class FogOfWarSettings
    {
        public float minInvisibleDelayTime = 0.3f;
        public float maxInvisibleDelayTime = 0.8f;
    }
}
