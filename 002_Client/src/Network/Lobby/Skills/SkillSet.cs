namespace Client.Network.Lobby.Skills {
    /// <summary>
    /// Skill slots of one kind (active or passive). Version goes up with every change so that
    /// views can tell when to redraw.
    /// </summary>
    public class SkillSet {
        public const int DefaultSlotsCount = 3;

        private readonly Skill[] slots = new Skill[DefaultSlotsCount];

        public int Version { get; private set; }

        public int SlotsCount {
            get { return slots.Length; }
        }

        public int EmptySlotsCount {
            get {
                int count = 0;
                foreach (var skill in slots) {
                    if (skill == null)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// The skill in the slot, or null for an empty slot or a slot outside the set.
        /// </summary>
        public Skill GetSkill(int slot) {
            if (slot < 0 || slot >= slots.Length)
                return null;
            return slots[slot];
        }

        /// <summary>
        /// Puts a skill (or null to empty it) into a slot.
        /// </summary>
        public void SetSkill(int slot, Skill skill) {
            slots[slot] = skill;
            Version++;
        }

        public bool HasSkill(Skill skill) {
            if (skill == null)
                return false;
            foreach (var s in slots) {
                if (s != null && s.Code == skill.Code)
                    return true;
            }
            return false;
        }
    }
}
