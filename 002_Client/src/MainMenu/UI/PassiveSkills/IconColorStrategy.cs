using Client.Network.Lobby.Skills;
using GameClient.UI.MainMenu;

namespace Client.MainMenu.UI.PassiveSkills
{
    /// <summary>
    /// Chooses the tint of a skill slot's icon from its skill and whether the slot can be pressed.
    /// </summary>
    abstract class IconColorStrategy
    {
        public abstract void SetIconColor(DownloadableIcon icon, Skill skill, bool interactable);
    }
}
