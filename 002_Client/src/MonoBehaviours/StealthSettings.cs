/*
 * Tuning values for stealth, read as plain serializable fields. Settings keeps one instance in
 * stealthSettings, which JsonUtility fills from the settings file. When no file can be read, these
 * defaults are what the game runs with.
 */
using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Stealth points, bush effects and detection in stealth mode.
    /// </summary>
    [Serializable]
    public class StealthSettings
    {
        public float maxStealthPoints = 100f;
        public float stealthPointIncreaseSpeed = 10f;
        public float decreaseStealthPointsCountByDamage = 20f;
        public float minDistanceToDetect = 4f;
        public float minRotationDiffForNoise = 45f;
        public float minRandomBushEffectTime = 3f;
        public float maxRandomBushEffectTime = 8f;
        public float stealthEnemyDirectCheckTime = 0.5f;
        public float maxStealthEnemyDirectCheckDistance = 15f;
        public float decreaseStealthPointsCountPerSecByMove = 5f;
        public float decreaseStealthPointsCountPerSecByEnemyDirect = 20f;
        public float maxAutoAimAngleMultiplierInStealthMode = 0.5f;
        public float autoAimDensityMultiplierInStealthMode = 0.5f;
    }
}
