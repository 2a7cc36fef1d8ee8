using Client.Network.Lobby.Skills;
using GameClient.UI.MainMenu;
using UnityEngine;

namespace Client.MainMenu.UI.PassiveSkills
{
    /// <summary>
    /// Inventory slots: the icon is white while the slot can be pressed and the player holds the
    /// skill, gray otherwise. An empty slot keeps the clear colour SetSkill gave it.
    /// </summary>
    class DefaultIconColorStrategy : IconColorStrategy
    {
        public override void SetIconColor(DownloadableIcon icon, Skill skill, bool interactable)
        {
            if (skill == null)
                return;

            icon.Color = interactable && skill.count > 0 ? Color.white : Color.gray;
        }
    }
}
