using System;
using Client.Game;
using Client.Lobby;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;

namespace Client.Network {
    /// <summary>
    /// The local player's lobby profile as the lobby network keeps it: identity and linked
    /// accounts, currencies, level, skills, chest slots, characters, customization, rating and
    /// weekly events. A part that the server has not sent is empty, not null.
    /// </summary>
    public class Profile {
        public string id;
        public string displayName;
        public LinkedAccount[] linkedAccounts = new LinkedAccount[0];

        public uint gold;
        public uint silver;

        public CharacterType      curCharacterType;
        public ProfileLevelInfo   levelInfo = new ProfileLevelInfo { level = 1, availableLevelRewards = new ushort[0] };
        public SkillSet           activeSkillSet = new SkillSet();
        public SkillSet           passiveSkillSet = new SkillSet();
        public CharactersInfo     charactersInfo = new CharactersInfo(new _CharactersInfo { data = new CharacterInfo[0] });
        public CharCustomizationInfo customizationInfo = new CharCustomizationInfo(new _CharCustomizationInfo { characters = new _CharCustomizationElements[0] });
        public RatingSystemInfo   ratingSystemInfo = new RatingSystemInfo();
        public WeeklyEventInfo    curWeeklyEventInfo;
        public WeeklyEventInfo    lastWeeklyEventInfo;

        public ChestSlotsInfo ChestSlotsInfo { get; set; } = new ChestSlotsInfo();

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
