/*
 * Checks lobby data helpers on small hand-built tables and on the client's shipped data. It covers
 * localization lookup and formatting, the rank and league a rating score falls in, the level for
 * an experience total, level rewards, skill slots, virtual goods, worn customization items and the
 * gold cost of the time left on a chest slot. The localization, skill and item tests read the
 * shipped files, so their expected values are tied to that data.
 */
using System;
using System.IO;
using Client.Game;
using Client.Lobby;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Xunit;

namespace Client.Tests
{
    public class LobbyDataTests
    {
        private static string ShippedLocalizationFile()
        {
            // Walks up from the test binaries' folder to the first folder holding
            // 002_Client/data/Localization.json. If no folder up to the root has it, dir ends as
            // null and the return line throws, which fails the test.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "002_Client", "data", "Localization.json")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "002_Client", "data", "Localization.json");
        }

        private static void InitLocalization()
        {
            // The file path goes in through the variable named by FileVariable. The finally block
            // clears that variable even if Init throws, so later tests do not pick it up.
            Environment.SetEnvironmentVariable(LocalizationManager.FileVariable, ShippedLocalizationFile());
            try { LocalizationManager.Init(); }
            finally { Environment.SetEnvironmentVariable(LocalizationManager.FileVariable, null); }
        }

        [Fact]
        public void LocalizationFindsShippedKeysAndShowsMissingKeysAsThemselves()
        {
            InitLocalization();

            Assert.Equal("Back", LocalizationManager.GetLocalizedValue("goBack"));
            // Keys found in the file give their text, filled in with the arguments for GetFormat;
            // an unknown key comes back as the key itself.
            Assert.Equal("Level 5", LocalizationManager.GetFormat("levelCardLevelNum", 5));
            Assert.Equal("noSuchKey", LocalizationManager.GetLocalizedValue("noSuchKey"));
        }

        [Fact]
        public void LocalizationFormatWithTooFewArgumentsKeepsTheValue()
        {
            InitLocalization();

            // With one argument for a value that needs two, GetFormat returns the value
            // unformatted instead of throwing.
            Assert.Equal("Players: {0}/{1}", LocalizationManager.GetFormat("matchmakingPlayersCounter", 3));
        }

        /// <summary>
        /// There are two ranks. The first has leagues 50–400 and 401–800, and the second has a
        /// single league from 801 whose maxPoints of -1 leaves it without an upper bound.
        /// </summary>
        private static RatingSystemInfo Rating()
        {
            return new RatingSystemInfo
            {
                ranksInfo = new[]
                {
                    new RankInfo { leagues = new[] { new LeagueInfo { minPoints = 50, maxPoints = 400 }, new LeagueInfo { minPoints = 401, maxPoints = 800 } } },
                    new RankInfo { leagues = new[] { new LeagueInfo { minPoints = 801, maxPoints = -1 } } }
                }
            };
        }

        [Theory]
        [InlineData(0, 0, 0, 0, 1)]     // below the first league: first league
        [InlineData(500, 0, 1, 1, 0)]   // last league of a rank: next is the next rank's first
        [InlineData(5000, 1, 0, 1, 0)]  // open-ended top league: next is itself
        public void RatingDetailsPlaceTheScore(int score, int rank, int league, int nextRank, int nextLeague)
        {
            // For example, a score of 500 lands in 401–800, the first rank's second and last
            // league, so the next league is the second rank's first, which gives 0, 1, 1, 0.
            var details = Rating().GetUserRatingDetails(score);

            Assert.Equal(new[] { rank, league, nextRank, nextLeague },
                new[] { details.currentRankNum, details.currentLeagueNum, details.nextRankNum, details.nextLeagueNum });
        }

        /// <summary>
        /// The three levels need 0, 100 and 300 experience.
        /// </summary>
        private static LevelsInfo Levels()
        {
            return new LevelsInfo
            {
                levels = new[]
                {
                    new LevelInfo { level = 1, expRequirement = 0 },
                    new LevelInfo { level = 2, expRequirement = 100 },
                    new LevelInfo { level = 3, expRequirement = 300 }
                }
            };
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(299, 2)]
        [InlineData(300, 3)]
        public void LevelByExperienceIsTheHighestReached(int exp, int level)
        {
            // The level is the last one whose requirement has been reached. 299 is past 100 but
            // short of 300, which gives level 2, and 300 reaches level 3.
            Assert.Equal(level, Levels().GetLevelByExp(exp).level);
        }

        [Fact]
        public void LevelOutsideTheTableIsRefused()
        {
            var levels = Levels();

            // GetLevelInfo takes a level number, not an index: 2 gives the entry needing 100,
            // which sits at index 1, and 4, past level 3, throws.
            Assert.Equal(100, levels.GetLevelInfo(2).expRequirement);
            Assert.Throws<ArgumentOutOfRangeException>(() => levels.GetLevelInfo(4));
        }

        [Fact]
        public void LevelRewardIsAvailableOnlyForListedLevels()
        {
            var info = new ProfileLevelInfo { availableLevelRewards = new ushort[] { 2, 4 } };

            // Only levels listed in availableLevelRewards have a reward, and a null list gives
            // false rather than throwing.
            Assert.True(info.IsRewardAvailable(4));
            Assert.False(info.IsRewardAvailable(3));
            Assert.False(new ProfileLevelInfo { availableLevelRewards = null }.IsRewardAvailable(2));
        }

        [Fact]
        public void SkillSetCountsEmptySlotsAndFindsSkillsByCode()
        {
            var set = new SkillSet();
            var medic = new Skill("skill_Medic", "Medic", SkillType.Passive, 5);
            int version = set.Version;

            // One filled slot leaves two empty, and the change bumps Version.
            set.SetSkill(1, medic);

            Assert.Equal(2, set.EmptySlotsCount);
            Assert.NotEqual(version, set.Version);
            Assert.Same(medic, set.GetSkill(1));
            Assert.Null(set.GetSkill(3));
            // HasSkill finds a separately built Skill with the same values, so it does not compare
            // by reference.
            Assert.True(set.HasSkill(new Skill("skill_Medic", "Medic", SkillType.Passive, 5)));
            Assert.False(set.HasSkill(new Skill("skill_ExtraHealth", "ExtraHealth", SkillType.Passive, 6)));
        }

        [Fact]
        public void SkillsAndCustomizationItemsComeFromTheShippedSettings()
        {
            // Settings are reloaded before both Init calls. The item ids are then checked against
            // the positions of the item names in its itemSettings list.
            Client.MonoBehaviours.Settings.Reload();

            SkillSystem.Init();
            CustomizationItemsInfo.Init();

            var items = Client.MonoBehaviours.Settings.Instance.itemSettings;
            Assert.Equal(items.IndexOf("Medic"), SkillSystem.passiveSkills["skill_Medic"].itemId);
            Assert.Equal(items.IndexOf("ExtraHealth"), SkillSystem.passiveSkills["skill_ExtraHealth"].itemId);
            // The knife is not a skill at all, and the turret is an active skill kept out of
            // passiveSkills.
            Assert.False(SkillSystem.skills.ContainsKey("skill_Knife"));
            Assert.Equal(SkillType.Active, SkillSystem.skills["skill_Turret"].type);
            Assert.Equal(items.IndexOf("Turret"), SkillSystem.skills["skill_Turret"].itemId);
            Assert.False(SkillSystem.passiveSkills.ContainsKey("skill_Turret"));
            Assert.Equal("BaseScoutSkin", CustomizationItemsInfo.GetBaseSkinItem(CharacterType.Scout).name);
        }

        [Fact]
        public void VirtualGoodsAnswerUnheldGoodsUninitialized()
        {
            var goods = new VirtualGoodsInfo();
            goods.Set(new[] { new VirtualGoodInfo { name = "special_offer_1", possessionAmount = 1 } });

            // A held good comes back initialized. A good not in the list comes back as an
            // uninitialized entry carrying the requested name, not as null.
            Assert.True(goods.GetVirtualGoodInfo("special_offer_1").initialized);
            var missing = goods.GetVirtualGoodInfo("special_offer_2");
            Assert.False(missing.initialized);
            Assert.Equal("special_offer_2", missing.name);
        }

        [Fact]
        public void CustomizationGivesTheWornItemOfTheType()
        {
            // Entries are indexed by CharacterType, and only the special force gets worn items: a
            // parachute and a skin.
            var elements = new _CharCustomizationElements[2];
            elements[(int)CharacterType.SpecialForce].items = new[] { "forceRedParachute", "forceDesertSkin" };
            var info = new CharCustomizationInfo(new _CharCustomizationInfo { characters = elements });

            // GetItem picks the worn item of the requested type. A type with none worn, or a
            // character with no items, gives an uninitialized item.
            Assert.Equal("forceDesertSkin", info.GetItem(CharacterType.SpecialForce, ItemType.Skin).name);
            Assert.False(info.GetItem(CharacterType.SpecialForce, ItemType.Knife).initialized);
            Assert.False(info.GetItem(CharacterType.Bandit, ItemType.Skin).initialized);
        }

        [Fact]
        public void ChestSlotCostsGoldForTheTimeLeft()
        {
            // A cracking time of 7200 s is two hours, which at 10 gold an hour costs 20 gold while
            // no end time is set. With 30 minutes left it is half an hour, or 5 gold, and past the
            // end it costs 0.
            var slot = new ChestSlotInfo { chest = new ChestInfo { name = "common", crackingTime = 7200 }, goldPerHour = 10 };

            Assert.Equal(20, slot.GetCrackingCost());
            slot.endTime = DateTime.UtcNow.AddMinutes(30);
            Assert.Equal(5, slot.GetCrackingCost());
            slot.endTime = DateTime.UtcNow.AddMinutes(-1);
            Assert.Equal(0, slot.GetCrackingCost());
        }
    }
}
