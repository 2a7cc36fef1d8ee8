using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The extra spread of a weapon while firing: each shot adds to it, up to the weapon's maximum
    /// error, and it returns to zero at the weapon's return speed (degrees a second).
    /// </summary>
    internal class RecoilController
    {
        private float returnSpeed;
        private float maxError = float.MaxValue;

        internal float Recoil { get; private set; }

        internal void SetRecoilParams(float returnSpeed, float maxError)
        {
            this.returnSpeed = returnSpeed;
            this.maxError = maxError;
            Recoil = Mathf.Min(Recoil, maxError);
        }

        internal void AddRecoil(float value)
        {
            Recoil = Mathf.Clamp(Recoil + value, 0f, maxError);
        }

        internal void Update()
        {
            Recoil = Mathf.Max(0f, Recoil - returnSpeed * Time.deltaTime);
        }

        internal void Reset()
        {
            Recoil = 0f;
        }
    }
}
