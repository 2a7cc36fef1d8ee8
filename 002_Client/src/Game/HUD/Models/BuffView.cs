using System.Collections.Generic;
using Client.Game.Buffs;
using UnityEngine;

namespace Client.Game.HUD.Models
{
    /// <summary>
    /// Row of buff icons over the HUD: one child object per buff type, named after the type
    /// (e.g. "Stun"), shown while the local avatar has that buff active. Types without a child
    /// have no icon.
    /// </summary>
    internal class BuffView : MonoBehaviour
    {
        /// <summary>
        /// Set by HUDView after the view is found; nothing is shown before.
        /// </summary>
        public GameManager gameManager;

        private readonly Dictionary<BuffType, GameObject> icons = new Dictionary<BuffType, GameObject>();

        private void Awake()
        {
            for (int i = 0; i < (int)BuffType.Count; i++)
            {
                var type = (BuffType)i;
                var icon = transform.Find(type.ToString());
                if (icon != null)
                {
                    icons[type] = icon.gameObject;
                    icon.gameObject.SetActive(false);
                }
            }
        }

        private void Update()
        {
            if (gameManager == null)
                return;

            var localAvatar = gameManager.AvatarManager.LocalAvatar;
            foreach (var icon in icons)
            {
                bool active = localAvatar != null && IsActive(localAvatar, icon.Key);
                if (icon.Value.activeSelf != active)
                    icon.Value.SetActive(active);
            }
        }

        private static bool IsActive(AvatarController avatar, BuffType type)
        {
            foreach (var buff in avatar.buffs)
            {
                if (buff.buffType == type)
                    return buff.isActive;
            }
            return false;
        }
    }
}
