/*
 * Two skill kinds, active and passive, numbered 0 and 1.
 */
namespace Client.Network.Lobby.Skills {
    public enum SkillType {
        Active,
        Passive
    }
}
