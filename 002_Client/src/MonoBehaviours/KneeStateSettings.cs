using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The knee state: a knocked-down avatar starts at the absolute value of deathHealth and
    /// regenerates kneeStateRegenDoT a tick up to that plus kneeStateMaxHealth, when it rises;
    /// at zero it dies. Also the finishing blow and the killer's adrenaline.
    /// </summary>
    [Serializable]
    public class KneeStateSettings
    {
        public bool enabled = true;
        public int kneeStateMaxHealth = 50;
        public int deathHealth = -50;
        public int kneeStateTicks = 20;
        public int kneeStateRegenDoT = 2;
        public float kneeStateMovementSpeed = 0.3f;
        public float setKneeStateTime = 0.5f;
        public float riseFromKneeTime = 0.8f;
        public float maxFinishingDistance = 2f;
        public float dangerCheckRadius = 10f;
        public float finishingSpeedOnDanger = 2f;
        public float adrenalineBuffTime = 5f;
        public float adrenalineBuffAmount = 10f;
    }
}
