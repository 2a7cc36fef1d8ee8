using System;
using Client.Game;
using Client.Lobby;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.Network.Lobby.Skills;

namespace Client.Network {
    /// <summary>
    /// The local player's lobby profile as the lobby network keeps it: identity and linked
    /// accounts, currencies, level, skills, chest slots, characters, customization, rating and
    /// weekly events.
    /// </summary>
    public class Profile {
        public string id;
        public string displayName;
        public LinkedAccount[] linkedAccounts = new LinkedAccount[0];

        public uint gold;
        public uint silver;

        public CharacterType      curCharacterType;
        public ProfileLevelInfo   levelInfo = new ProfileLevelInfo();
        public SkillSet           activeSkillSet = new SkillSet();
        public SkillSet           passiveSkillSet = new SkillSet();
        public CharactersInfo     charactersInfo;
        public CharCustomizationInfo customizationInfo;
        public RatingSystemInfo   ratingSystemInfo;
        public WeeklyEventInfo    curWeeklyEventInfo;
        public WeeklyEventInfo    lastWeeklyEventInfo;

        public ChestSlotsInfo ChestSlotsInfo { get; } = new ChestSlotsInfo();

        /// <summary>
        /// An outside account (VK, Google Play) linked to this profile.
        /// </summary>
        [Serializable]
        public class LinkedAccount {
            public enum LinkedAccountType {
                Vk,
                GooglePlay
            }

            public LinkedAccountType linkedAccountType;
            public string id;
        }
    }
}
