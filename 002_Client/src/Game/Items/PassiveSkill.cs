namespace Client.Game.Items
{
    /// <summary>
    /// A passive skill item: what triggers it (condition), what it does beyond its buff (action)
    /// and how long it waits before it can trigger again (Cooldown, seconds).
    /// </summary>
    public partial class PassiveSkill : ItemData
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
    }
}
