using Client.Network.Lobby.Skills;
using GameClient.UI.MainMenu;
using UnityEngine;

namespace Client.MainMenu.UI.PassiveSkills
{
    /// <summary>
    /// Slots of the equipped set: the skill is already in the slot, so only whether the slot can be
    /// pressed counts: white when it can, gray when it cannot.
    /// </summary>
    class SkillSetIconColorStrategy : IconColorStrategy
    {
        public override void SetIconColor(DownloadableIcon icon, Skill skill, bool interactable)
        {
            if (skill == null)
                return;

            icon.Color = interactable ? Color.white : Color.gray;
        }
    }
}
