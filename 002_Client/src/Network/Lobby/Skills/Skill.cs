namespace Client.Network.Lobby.Skills {
    /// <summary>
    /// A skill the player can buy and put into a slot: its short code, item name and game item
    /// id, how many the player holds, its price in silver and whether it is in a slot.
    /// </summary>
    public class Skill {
        public string Code { get; private set; }
        public string Name { get; private set; }
        public SkillType type;
        /// <summary>
        /// Index of the skill's item in the game's item table; -1 when there is none.
        /// </summary>
        public int itemId;
        public int count;
        public int cost;
        public bool isEquipped;

        public Skill(string code, string name, SkillType type, int itemId) {
            Code = code;
            Name = name;
            this.type = type;
            this.itemId = itemId;
        }
    }
}
