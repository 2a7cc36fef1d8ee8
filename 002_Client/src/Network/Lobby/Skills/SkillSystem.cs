using System;
using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;

namespace Client.Network.Lobby.Skills {
    /// <summary>
    /// The skills the lobby offers, by code ("skill_" + item name). Init builds them from the
    /// game's item table (the settings' itemSettings): each passive skill item becomes a passive skill, and each
    /// consumable marked Skill an active one (in skills only); a skill's itemId is its index in the table. The lobby
    /// network fills in counts, costs and equipped flags each time it reads the profile.
    /// </summary>
    public static class SkillSystem {
        public const string CodePrefix = "skill_";

        public static readonly Dictionary<string, Skill> skills = new Dictionary<string, Skill>();
        public static readonly Dictionary<string, Skill> passiveSkills = new Dictionary<string, Skill>();

        public static void Init() {
            Init(Array.ConvertAll(Settings.Instance.itemSettings.Items, info => info.data));
        }

        public static void Init(ItemData[] items) {
            skills.Clear();
            passiveSkills.Clear();
            for (int i = 0; i < items.Length; i++) {
                if (items[i] is PassiveSkill) {
                    var skill = new Skill(CodePrefix + items[i].name, items[i].name, SkillType.Passive, i);
                    skills[skill.Code] = skill;
                    passiveSkills[skill.Code] = skill;
                }
                var consumable = items[i] as ConsumableItemData;
                if (consumable != null && consumable.Skill) {
                    var skill = new Skill(CodePrefix + items[i].name, items[i].name, SkillType.Active, i);
                    skills[skill.Code] = skill;
                }
            }
        }
    }
}
