using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Vehicle health and the crush damage of a moving vehicle.
    /// </summary>
    [Serializable]
    public class VehicleSettings
    {
        public int maxHealth = 500;
        public float crushInterval = 0.5f;
        public float crushMinSpeedSq = 25f;
        public float crushRadius = 2f;
        public float crushDamageFactor = 1f;
    }
}
