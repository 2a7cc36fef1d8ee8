using Client.Game.Buffs;

namespace Client.Game.Items
{
    /// <summary>
    /// A passive skill item: what triggers it (condition), what it does beyond its buff (action),
    /// how long it waits before it can trigger again (Cooldown, seconds) and the local
    /// buff it keeps on its holder (localBuffType).
    /// </summary>
    public class PassiveSkill : ItemData
    {
        public enum Condition
        {
            Always,
            Kill,
            RifleEquip,
            HealthDecreasedBy10Percent,
            HealthDecreasedBy70Percent,
            AbilityHit
        }

        public enum Action
        {
            None,
            DeathMark
        }

        public Condition condition;
        public Action action;
        public float Cooldown;
        public LocalBuffType localBuffType;
    }
}
