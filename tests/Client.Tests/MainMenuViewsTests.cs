using System;
using Client.Game;
using Client.Game.Items;
using Client.Lobby;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.MainMenu.UI;
using Client.MainMenu.UI.CharacterCustomization;
using Client.MainMenu.UI.Level;
using Client.MonoBehaviours;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Client.Tests
{
    /// <summary>The menu views that run without their prefabs: the league bar, the head's level block, the news feed's special offer time and the match search screen's skin.</summary>
    public class MainMenuViewsTests
    {
        private static Transform Node(Transform parent, string path)
        {
            // Each segment is found or created, so paths such as "Texts/PointsMin" and
            // "Texts/PointsMax" share one Texts parent.
            foreach (var name in path.Split('/'))
            {
                var child = parent.Find(name);
                if (child == null)
                {
                    child = new GameObject(name).transform;
                    child.SetParent(parent, false);
                }
                parent = child;
            }
            return parent;
        }

        private static T Add<T>(Transform root, string path) where T : Component
        {
            return Node(root, path).gameObject.AddComponent<T>();
        }

        private static string Text(Transform root, string path)
        {
            // Find returns null for a path that was not built, and the test then fails with a
            // NullReferenceException.
            return root.Find(path).GetComponent<ITextMeshProUGUIAdapter>().Text;
        }

        /// <summary>
        /// The leagues run 0–400, 401–800 and 801 upward. A maxPoints of -1 marks the open top
        /// league.
        /// </summary>
        private static RatingSystemInfo Rating(float score)
        {
            return new RatingSystemInfo
            {
                score = score,
                ranksInfo = new[]
                {
                    new RankInfo { leagues = new[] { new LeagueInfo { minPoints = 0, maxPoints = 400 }, new LeagueInfo { minPoints = 401, maxPoints = 800 } } },
                    new RankInfo { leagues = new[] { new LeagueInfo { minPoints = 801, maxPoints = -1 } } }
                }
            };
        }

        private static (LeaguesBar bar, Transform root, DownloadableIcon next) LeaguesBarOnScene()
        {
            EngineLoop.Reset();
            var root = new GameObject("LeaguesBar").transform;
            Add<TextMeshProUGUIAdapter>(root, "Texts/PointsMin");
            Add<TextMeshProUGUIAdapter>(root, "Texts/PointsMax");
            Add<Scrollbar>(root, "Scrollbar");
            var cur = new LeagueIcon(Add<DownloadableIcon>(root, "Cur/Image"), Add<DownloadableIcon>(root, "CurBg/Image"));
            var nextIcon = Add<DownloadableIcon>(root, "Next/Image");
            var next = new LeagueIcon(nextIcon, Add<DownloadableIcon>(root, "NextBg/Image"));
            return (new LeaguesBar(root, cur, next), root, nextIcon);
        }

        [Fact]
        public void LeaguesBarFillsWithTheScoreShareOfItsLeagueAndShowsTheNextLeague()
        {
            var (bar, root, next) = LeaguesBarOnScene();

            bar.Init(Rating(700f));

            Assert.Equal("401", Text(root, "Texts/PointsMin"));
            Assert.Equal("800", Text(root, "Texts/PointsMax"));
            // A score of 700 in the 401–800 league gives (700-401)/(800-401) = 299/399 ≈ 0.749.
            Assert.Equal((700f - 401f) / (800f - 401f), root.Find("Scrollbar").GetComponent<Scrollbar>().size, 4);
            Assert.True(next.gameObject.activeSelf);
        }

        [Fact]
        public void LeaguesBarAtTheOpenTopLeagueIsFullWithNoMaximumAndNoNextLeague()
        {
            var (bar, root, next) = LeaguesBarOnScene();

            bar.Init(Rating(5000f));

            Assert.Equal("801", Text(root, "Texts/PointsMin"));
            // The open league has no maximum to show, so its bar is full.
            Assert.Equal(string.Empty, Text(root, "Texts/PointsMax"));
            Assert.Equal(1f, root.Find("Scrollbar").GetComponent<Scrollbar>().size);
            Assert.False(next.gameObject.activeSelf);
        }

        private static PlayerLevelBlock LevelBlockOnScene(out Transform root)
        {
            EngineLoop.Reset();
            root = new GameObject("LevelBlock").transform;
            root.gameObject.AddComponent<Button>();
            Add<TextMeshProUGUIAdapter>(root, "LevelText");
            Add<TextMeshProUGUIAdapter>(root, "ExpText");
            Add<Slider>(root, "ExpSlider");
            return root.gameObject.AddComponent<PlayerLevelBlock>();
        }

        /// <summary>
        /// Level 2 needs 100 experience and level 3 needs 300. Level 3 is the last.
        /// </summary>
        private static readonly LevelsInfo Levels = new LevelsInfo
        {
            levels = new[] { new LevelInfo { level = 1, expRequirement = 0 }, new LevelInfo { level = 2, expRequirement = 100 }, new LevelInfo { level = 3, expRequirement = 300 } }
        };

        [Fact]
        public void LevelBlockShowsTheProgressFromThisLevelsRequirementToTheNextAndReportsClicks()
        {
            var block = LevelBlockOnScene(out var root);
            int clicks = 0;
            block.OnClick += () => clicks++;

            block.Set(Levels, new ProfileLevelInfo { level = 2, experience = 250 });
            root.GetComponent<Button>().onClick.Invoke();

            Assert.Equal("2", Text(root, "LevelText"));
            // The text shows total experience over the next level's requirement.
            Assert.Equal("250 / 300", Text(root, "ExpText"));
            // The bar measures from this level's requirement: (250-100)/(300-100) = 0.75.
            Assert.Equal(0.75f, root.Find("ExpSlider").GetComponent<Slider>().value, 4);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void LevelBlockAtTheLastLevelIsFull()
        {
            var block = LevelBlockOnScene(out var root);

            block.Set(Levels, new ProfileLevelInfo { level = 3, experience = 420 });

            // With no next level there is no requirement to show, so the text holds the experience
            // alone.
            Assert.Equal("420", Text(root, "ExpText"));
            Assert.Equal(1f, root.Find("ExpSlider").GetComponent<Slider>().value);
        }

        [Fact]
        public void NewsfeedShowsTheSpecialOfferTimeOnTheItemThatOpensTheOffer()
        {
            EngineLoop.Reset();
            LocalizationManager.Init();
            var root = new GameObject("Newsfeed").transform;
            // Only the item whose action opens the offer gets the time. "Group" has no Time child.
            Add<NewsItem>(root, "Offer").clickAction = NewsItem.ClickAction.OpenSpecialOffer;
            Add<TextMeshProUGUIAdapter>(root, "Offer/Time");
            Add<NewsItem>(root, "Group");

            // A TimeSpan of 2 days, 5 hours, 30 minutes and 0 seconds.
            root.gameObject.AddComponent<Newsfeed>().SetSpecialOfferTime(new TimeSpan(2, 5, 30, 0));

            Assert.Equal("2 d 5 h 30 min", Text(root, "Offer/Time"));
        }

        [Fact]
        public void SkinInfoShowsTheCharacterTheSkinAndAnIconForEachSkillItGives()
        {
            EngineLoop.Reset();
            LocalizationManager.Init();
            var root = new GameObject("SkinInfo").transform;
            Add<TextMeshProUGUIAdapter>(root, "CharacterName");
            Add<TextMeshProUGUIAdapter>(root, "SkinName");
            Add<Image>(root, "Skills/Skill1");
            Add<Image>(root, "Skills/Skill2");
            // One skill for two slots, so only the first slot is shown.
            var skin = new SkinItemData { name = "BaseScoutSkin", skills = new[] { new ConsumableItemData { name = "Roll" } } };

            root.gameObject.AddComponent<SkinInfo>().SetSkinData(skin, CharacterType.Scout);

            // The texts are the prefixes joined to the names given: charName + Scout, className +
            // BaseScoutSkin.
            Assert.Equal("charNameScout", Text(root, "CharacterName"));
            Assert.Equal("classNameBaseScoutSkin", Text(root, "SkinName"));
            Assert.True(root.Find("Skills/Skill1").gameObject.activeSelf);
            Assert.False(root.Find("Skills/Skill2").gameObject.activeSelf);
        }
    }
}
