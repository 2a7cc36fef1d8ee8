/*
 * Fades a set of UI graphics in while the local avatar has a ready ranged weapon, a locked target
 * and no ammo, and out otherwise. The caller must call Update(AvatarController) each frame, since
 * Unity's parameterless Update is empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    public class HaveNoAmmoIndicator : MonoBehaviour
    {
        [SerializeField]
        private Graphic[] graphicsToShow = new Graphic[0];
        [SerializeField]
        private float transitionTime;
        [SerializeField]
        private float targetLockedDelay;

        private float targetNotLockedTimer;
        private bool visible = false;

        private void Update()
        {

        }

        public void Update(AvatarController localAvatar)
        {
            var needShow = false;
            if (localAvatar != null)
            {
                // Counts the seconds since the target was last locked.
                targetNotLockedTimer = localAvatar.TargetLocked ? 0f : targetNotLockedTimer + Time.deltaTime;
                needShow = localAvatar.CurWeaponState == AvatarController.WeaponState.Ready && localAvatar.TargetLocked 
                    && localAvatar.HasRangeWeapon && !localAvatar.HasAmmo;

                // After the lock is lost, the indicator stays shown for up to targetLockedDelay
                // seconds.
                if (!needShow && visible && !localAvatar.TargetLocked && targetNotLockedTimer < targetLockedDelay)
                {
                    needShow = true;
                }
            }

            // Fades start only on a state change, so a running cross-fade is not restarted every
            // frame.
            if (visible == needShow) return;
            SetEnabled(needShow);
        }

        private void SetEnabled(bool enabled)
        {
            visible = enabled;
            var alpha = enabled ? 1f : 0f;
            foreach (var graphic in graphicsToShow)
            {
                if (graphic == null) continue;
                graphic.CrossFadeAlpha(alpha, transitionTime, false);
            }
        }

        /// <summary>
        /// Hides the graphics instantly to match the initial visible = false.
        /// </summary>
        private void Awake()
        {
            foreach (var graphic in graphicsToShow)
            {
                if (graphic == null) continue;
                graphic.CrossFadeAlpha(0, 0f, true);
                
            }
        }
    }
}
