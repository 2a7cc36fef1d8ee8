using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// What the local player can see. A point is visible when it is within view distance of the
    /// local avatar's eyes and no wall stands between them. Each frame the other avatars are
    /// checked: a seen one is shown, counted among the avatars the local player has seen and
    /// marked on the map; one hidden in a bush is seen only from close by (the stealth
    /// settings' detect distance) or when marked. An avatar out of sight greys and fades over
    /// its own delay, then is hidden. Without a local avatar nothing is hidden.
    /// </summary>
    internal class FogOfWarManager
    {
        internal const float ViewDistance = 30f;
        private const float EyeHeight = 1.6f;

        private readonly GameManager gameManager;
        private readonly int obstacleMask = LayerMask.GetMask("Default");

        internal FogOfWarManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal bool PointIsVisible(Vector3 point)
        {
            AvatarController avatar = gameManager.AvatarManager.LocalAvatar;
            if (avatar == null)
            {
                return true;
            }

            Vector3 eye = avatar.character.transform.position + Vector3.up * EyeHeight;
            if ((point - eye).sqrMagnitude > ViewDistance * ViewDistance)
            {
                return false;
            }

            return !Physics.Linecast(eye, point, obstacleMask);
        }

        internal void Update()
        {
            AvatarController local = gameManager.AvatarManager.LocalAvatar;
            foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
            {
                if (avatar == local || avatar.CurrentState == AvatarController.State.Dead)
                {
                    continue;
                }

                if (local == null || IsSeen(local, avatar))
                {
                    avatar.LastVisibleTime = Time.time;
                    avatar.SetInvisibleFlag(AvatarController.InvisibleFlags.FogOfWar, false);
                    avatar.UpdateInvisibleEffect(0f);
                    avatar.VisibleOnMap = true;
                    if (local != null && !local.seenAvatars.Contains(avatar.id))
                    {
                        local.seenAvatars.Add(avatar.id);
                    }

                    continue;
                }

                float elapsed = Time.time - avatar.LastVisibleTime;
                if (elapsed < avatar.calculatedInvisibleDelayTime)
                {
                    avatar.UpdateInvisibleEffect(elapsed);
                }
                else
                {
                    avatar.SetInvisibleFlag(AvatarController.InvisibleFlags.FogOfWar, true);
                    avatar.VisibleOnMap = false;
                }
            }
        }

        private bool IsSeen(AvatarController local, AvatarController avatar)
        {
            if (local.markedAvatars.Contains(avatar.id))
            {
                return true;
            }

            Vector3 position = avatar.character.transform.position;
            if (avatar.Hidden)
            {
                float detect = Settings.Instance.stealthSettings.minDistanceToDetect;
                return (position - local.character.transform.position).sqrMagnitude <= detect * detect;
            }

            return PointIsVisible(position + Vector3.up * EyeHeight);
        }
    }
}
