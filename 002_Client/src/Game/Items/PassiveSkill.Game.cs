using Client.Game.Buffs;

namespace Client.Game.Items
{
    /// <summary>
    /// The local buff a passive skill keeps on its holder (none for LocalBuffType.None).
    /// </summary>
    public partial class PassiveSkill
    {
        public LocalBuffType localBuffType;
    }
}
