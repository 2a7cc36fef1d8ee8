namespace Client.Network.Responses.Lobby {
    /// <summary>
    /// Answer to a skill slot request; a handler of SetSkillSlotResponse takes it too.
    /// </summary>
    public class SkillResponse : SetSkillSlotResponse {
    }
}
