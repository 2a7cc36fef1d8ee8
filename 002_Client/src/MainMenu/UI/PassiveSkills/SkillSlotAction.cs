/*
 * Callback delegate that receives a skill and the slot number it concerns.
 */
using Client.Network.Lobby.Skills;

namespace Client.MainMenu.UI.PassiveSkills {
    internal delegate void SkillSlotAction(Skill skill, int slotNum);
}
