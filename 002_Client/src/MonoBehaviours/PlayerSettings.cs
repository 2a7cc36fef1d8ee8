/*
 * Holds plain values for the avatar's turning, pickup, knife, stealth zone, auto-aim, mouse
 * acceleration and death impulse, with no logic of its own. The initializers are the values a new
 * instance starts with.
 */
using System;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The avatar's movement, aim and pickup settings.
    /// </summary>
    [Serializable]
    public class PlayerSettings
    {
        public float turnSpeed = 720f;
        public bool showDebugCircles;
        public float timeForItemPickUp = 0.5f;
        public float maxKnifeDistance = 2.5f;
        public float maxKnifeAngle = 60f;
        public float transparencyInStealthZone = 0.5f;
        public float stealMovementSpeedAdd = -1f;
        public float stealthZoneVelocityApplySpeed = 2f;
        /// <summary>
        /// Each auto-aim angle has a separate ForKnee value for targets in the knee state, smaller
        /// by default: 15 against 30, and 5 against 10.
        /// </summary>
        public float autoAimSpeed = 5f;
        public float newAutoAimMaxAngle = 30f;
        public float newAutoAimMinAngle = 5f;
        public float newAutoAimMaxAngleForKnee = 15f;
        public float newAutoAimShootAngle = 10f;
        public float newAutoAimShootAngleForKnee = 5f;
        public float newAutoAimCriticalRadius = 0.3f;
        public float newAutoAimInsideDensity = 0.2f;
        public float newAutoAimPower = 1f;
        /// <summary>
        /// Two groups of mouse acceleration values follow, the linear ones and the
        /// newMouseAcceleration ones. The newMouseAcceleration group has bounds of 1 to 3 by
        /// default.
        /// </summary>
        public bool useLinearMouseAcceleration;
        public float linearMouseAccelerationMultiplier = 1f;
        public float minLinearMouseAccelerationSpeed = 1f;
        public float newMouseAccelerationDivider = 10f;
        public float newMouseAccelerationMin = 1f;
        public float newMouseAccelerationMax = 3f;
        public float newMouseAccelerationMultiplier = 1f;
        public float deathImpulsePerDamage = 0.5f;
    }
}
