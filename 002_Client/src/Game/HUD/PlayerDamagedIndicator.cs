/*
 * Flashes a damage overlay on the HUD canvas. Update(AvatarController) raises the overlay's alpha
 * in proportion to health lost since the last call. Update() fades it out over time.
 */
using Client.UI;
using UnityEngine;

namespace Client.Game.HUD
{
    internal class PlayerDamagedIndicator
    {
        private readonly CanvasGroup effectCanvasGroup;

        /// <summary>
        /// Starts at 0, so the first call with non-negative health only records a baseline.
        /// </summary>
        private int lastHealthAmount = 0;

        public float maxAlpha = 0.35f;
        public float fadingSpeed = 1.0f;
        public float alphaPointsPerHpOnHit = 0.125f;

        public PlayerDamagedIndicator(HUDView hud)
        {
            var prefab = Resources.Load<CanvasGroup>(ResourcesInfo.playerDamagedImgPrefabPath);
            effectCanvasGroup = UnityEngine.Object.Instantiate(prefab, hud.canvas.transform, false);
            effectCanvasGroup.name = prefab.name;
        }

        public void Update(AvatarController localAvatar)
        {
            int localAvatarHealth = localAvatar.Health;
            if (lastHealthAmount > localAvatarHealth)
            {
                int damage = lastHealthAmount - localAvatar.Health;
                // Each lost HP adds alphaPointsPerHpOnHit, capped at maxAlpha. Example: losing 2
                // HP from alpha 0 gives 0.25; losing 4 HP gives 0.5, which is capped to 0.35.
                float newAlpha = effectCanvasGroup.alpha + damage * alphaPointsPerHpOnHit;
                if (newAlpha > maxAlpha)
                {
                    newAlpha = maxAlpha;
                }
                effectCanvasGroup.alpha = newAlpha;
            }

            // Stored on healing too, so later damage is measured from the new value.
            lastHealthAmount = localAvatarHealth;
        }

        public void Update()
        {
            if (effectCanvasGroup.alpha > 0)
            {
                effectCanvasGroup.alpha -= Time.deltaTime * fadingSpeed;
            }
        }
    }
}
