/*
 * Builds each main-menu view on a small scene made in code and checks what it shows for given
 * data. Node and Add create the child objects a view looks up by path, reusing parents, and Text
 * reads a label back through the text adapter. Private serialized fields are filled with
 * Unbuilt.Set, usually while the root is inactive so Unity does not wake the components before
 * their references are in place. Tests that rely on frames reset the engine loop first and then
 * advance it with RunFrame or RunFrames.
 */
using System;
using System.Threading.Tasks;
using Client.Game;
using Client.Game.Items;
using Client.Lobby;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.MainMenu.UI;
using Client.MainMenu.UI.CharacterCustomization;
using Client.MainMenu.UI.Level;
using Client.MainMenu.UI.MatchResultView;
using Client.MainMenu.UI.PassiveSkills;
using Client.Network.Lobby.Skills;
using Client.MonoBehaviours;
using Client.UI;
using Client.UI.AnimatedProgressbar;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Client.Tests
{
    /// <summary>The menu views on scenes built in code: the league bar, the head's level block, the match result's experience bar, the levels map and its cards, the news feed's special offer time, the match search screen's skin, the passive skill slots and the background.</summary>
    public class MainMenuViewsTests
    {
        /// <summary>
        /// Walks the slash-separated path, creating any missing child and reusing existing ones, so
        /// "Texts/PointsMin" and "Texts/PointsMax" share one Texts node. SetParent with false keeps
        /// each new child's local transform unchanged.
        /// </summary>
        private static Transform Node(Transform parent, string path)
        {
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

        /// <summary>
        /// Reads through the adapter interface, so the text is found whichever component implements
        /// it at that path.
        /// </summary>
        private static string Text(Transform root, string path)
        {
            return root.Find(path).GetComponent<ITextMeshProUGUIAdapter>().Text;
        }

        private static RatingSystemInfo Rating(float score)
        {
            // Three leagues over two ranks: 0–400 and 401–800 in the first rank, then 801 with a
            // maxPoints of -1, which the top-league test treats as open-ended.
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
            // Each league icon pairs an image with its background image; only the next league's
            // main image is returned so tests can check whether it is shown.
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
            // 700 lies in the 401–800 league, so the bar is (700 − 401) / (800 − 401) = 299 / 399
            // ≈ 0.7494, checked to four decimals.
            Assert.Equal((700f - 401f) / (800f - 401f), root.Find("Scrollbar").GetComponent<Scrollbar>().size, 4);
            Assert.True(next.gameObject.activeSelf);
        }

        [Fact]
        public void LeaguesBarAtTheOpenTopLeagueIsFullWithNoMaximumAndNoNextLeague()
        {
            var (bar, root, next) = LeaguesBarOnScene();

            // 5000 is past every bound, so the bar lands in the open 801 league: a minimum of 801,
            // an empty maximum, a full bar and the next-league icon hidden.
            bar.Init(Rating(5000f));

            Assert.Equal("801", Text(root, "Texts/PointsMin"));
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
            // The button and the labels are placed on the root before the block is added, so the
            // block can find them when it is created.
            return root.gameObject.AddComponent<PlayerLevelBlock>();
        }

        /// <summary>
        /// The thresholds are cumulative experience: level 2 needs 100 and level 3 needs 300.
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

            // Level 2 runs from 100 to 300 experience, so 250 gives (250 − 100) / (300 − 100) =
            // 0.75, and the label shows 250 against the next requirement of 300.
            block.Set(Levels, new ProfileLevelInfo { level = 2, experience = 250 });
            root.GetComponent<Button>().onClick.Invoke();

            Assert.Equal("2", Text(root, "LevelText"));
            Assert.Equal("250 / 300", Text(root, "ExpText"));
            Assert.Equal(0.75f, root.Find("ExpSlider").GetComponent<Slider>().value, 4);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void LevelBlockAtTheLastLevelIsFull()
        {
            var block = LevelBlockOnScene(out var root);

            // Level 3 is the last level, so there is no next requirement: the label shows only the
            // 420 experience and the slider is full.
            block.Set(Levels, new ProfileLevelInfo { level = 3, experience = 420 });

            Assert.Equal("420", Text(root, "ExpText"));
            Assert.Equal(1f, root.Find("ExpSlider").GetComponent<Slider>().value);
        }

        private static LevelObject LevelObjectOnScene(Transform root, string path)
        {
            var levelObject = Add<LevelObject>(root, path);
            // A level object needs its background icon under "Bg"; both the overlay and the level
            // cards reuse this helper.
            Unbuilt.Set(levelObject, "bgIcon", Add<SpriteIcon>(root, path + "/Bg"));
            return levelObject;
        }

        [Fact]
        public async Task SkippingExperienceThatRunsPastTheLastLevelStopsThereAndShowsTheMaxLevelText()
        {
            EngineLoop.Reset();
            LocalizationManager.Init();
            var root = new GameObject("LevelObjects", typeof(RectTransform)).transform;
            // The root stays inactive while the many private references are assigned, so the
            // components do not wake with their fields unset.
            root.gameObject.SetActive(false);
            var bar = Add<AnimatedProgressbar>(root, "Bar");
            Unbuilt.Set(bar, "fillZone", Add<RectTransform>(root, "Bar/Zone"), "fillRectTransform", Add<RectTransform>(root, "Bar/Zone/Fill"),
                "fillDiffImg", Add<RectTransform>(root, "Bar/Zone/Diff"));
            var levelObjects = root.gameObject.AddComponent<LevelObjects>();
            Unbuilt.Set(levelObjects, "progressbar", bar, "levelObjLeft", LevelObjectOnScene(root, "Left"), "levelObjRight", LevelObjectOnScene(root, "Right"),
                "animInfo", new AnimationInfo { animation = root.gameObject.AddComponent<Animation>(), showAnimName = "Show", hideAnimName = "Hide" },
                "expImageObj", Node(root, "ExpImage").gameObject, "progressParticlesParent", Add<RectTransform>(root, "Particles"),
                "expLabelObj", Add<TextMeshProUGUIAdapter>(root, "ExpText").gameObject,
                "expToApplyLabelObj", Add<TextMeshProUGUIAdapter>(root, "ExpToApplyText").gameObject);
            root.gameObject.SetActive(true);
            // The player is already at the last level with 420 experience, and 200 more is to be
            // applied, which would run past the end of the level table.
            levelObjects.Set(CharacterType.Scout, new ProfileLevelInfo { level = 3, experience = 420 }, Levels, 200);

            // Skip runs off the test thread and is given three seconds; if it never stops at the
            // last level, the task is still running and the status assertion fails.
            var skip = Task.Run(levelObjects.Skip);

            await Task.WhenAny(skip, Task.Delay(TimeSpan.FromSeconds(3)));
            Assert.Equal(TaskStatus.RanToCompletion, skip.Status);
            Assert.True(levelObjects.AllExpApplied);
            Assert.Equal("Maximum level reached", Text(root, "ExpText"));
        }

        private static LevelInfo Level(int level, int expRequirement)
        {
            // Empty reward arrays, unlike those in Levels, give the cards reward lists to lay out
            // without null entries.
            return new LevelInfo { level = level, expRequirement = expRequirement, currenciesReward = new RewardInfo.VirtualGood[0], vGoodsReward = new RewardInfo.VirtualGood[0] };
        }

        private static readonly LevelsInfo LevelsWithRewardLists = new LevelsInfo { levels = new[] { Level(1, 0), Level(2, 100), Level(3, 300) } };

        /// <summary>A level card prefab with the parts that Set and Start use.</summary>
        private static LevelCard LevelCardPrefab()
        {
            var root = new GameObject("LevelCard", typeof(RectTransform)).transform;
            Add<BlickAnimationPlayer>(root, "Blick");
            Add<TextMeshProUGUIAdapter>(root, "Button/Text");
            var card = root.gameObject.AddComponent<LevelCard>();
            var scaleAnim = root.gameObject.AddComponent<Animation>();
            // The clip is named "Scale" so the card's scale animation has a clip to play.
            scaleAnim.clip = new AnimationClip { name = "Scale" };
            Unbuilt.Set(card, "levelObj", LevelObjectOnScene(root, "LevelObject"),
                "expLabelObj", Add<TextMeshProUGUIAdapter>(root, "ExpText").gameObject, "levelLabelObj", Add<TextMeshProUGUIAdapter>(root, "LevelText").gameObject,
                "button", Add<Button>(root, "Button"), "rewardAvailableObj", Node(root, "RewardAvailable").gameObject,
                "progressSliderDefault", Add<Slider>(root, "SliderDefault"), "progressSliderFirst", Add<Slider>(root, "SliderFirst"),
                "progressSliderLast", Add<Slider>(root, "SliderLast"), "scaleAnim", scaleAnim, "rewardLayout", Add<HorizontalLayout>(root, "Rewards"),
                "objectSize", root, "curExpLabelObjects", new GameObject[0],
                "receivedObj", Node(root, "Received").gameObject, "nextLevelRewardObj", Node(root, "NextLevelReward").gameObject);
            return card;
        }

        [Fact]
        public void ALevelCardFilledBeforeItsFirstFrameShowsTheRewardButtonText()
        {
            EngineLoop.Reset();
            LocalizationManager.Init();
            var content = new GameObject("Content", typeof(RectTransform)).transform;
            // The card is copied into a content object and filled at once, before any frame runs
            // its Start, which is the order this test checks.
            var card = UnityEngine.Object.Instantiate(LevelCardPrefab(), content, false);

            // Level 2 with reward 2 listed as available should show the "Get reward" text on an
            // interactable button.
            card.Set(LevelsWithRewardLists, new ProfileLevelInfo { level = 2, experience = 150, availableLevelRewards = new ushort[] { 2 } }, new VirtualGoodsInfo(), 2);

            Assert.Equal("Get reward", Text(card.transform, "Button/Text"));
            Assert.True(card.transform.Find("Button").GetComponent<Button>().interactable);
        }

        [Fact]
        public void TheLevelsMapOfALevelTwoPlayerWithoutARewardListScrolls()
        {
            EngineLoop.Reset();
            var prefab = new GameObject("LevelsMapWindow", typeof(RectTransform), typeof(Animation)).transform;
            var scroll = Add<ScrollRectExtention>(prefab, "LevelsMap/Scroll");
            scroll.viewport = Add<RectTransform>(prefab, "LevelsMap/Scroll/Viewport");
            scroll.content = Add<RectTransform>(prefab, "LevelsMap/Scroll/Viewport/Content");
            Unbuilt.Set(Add<LevelsMap>(prefab, "LevelsMap"), "scrollRect", scroll, "levelCardPrefab", LevelCardPrefab());
            // The window is registered under this resource path, from which the LevelsMapWindow
            // constructor builds it under the canvas.
            Resources.AddAssetForTest("Prefabs/UI/MainMenu/LevelsMapWindow", prefab);
            var canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
            var window = new LevelsMapWindow(canvas);
            // Two frames let the window and its map finish their start-up before Init fills them.
            EngineLoop.RunFrames(2);

            // availableLevelRewards is left null, and the scroll must still end up enabled.
            window.Init(LevelsWithRewardLists, new ProfileLevelInfo { level = 2, experience = 150 }, new VirtualGoodsInfo());

            Assert.True(canvas.Find("LevelsMapWindow/LevelsMap/Scroll").GetComponent<ScrollRectExtention>().enabled);
        }

        [Fact]
        public void NewsfeedShowsTheSpecialOfferTimeOnTheItemThatOpensTheOffer()
        {
            EngineLoop.Reset();
            LocalizationManager.Init();
            var root = new GameObject("Newsfeed").transform;
            // Only the item whose click opens the special offer has a Time label; the "Group" item
            // is there to be skipped.
            Add<NewsItem>(root, "Offer").clickAction = NewsItem.ClickAction.OpenSpecialOffer;
            Add<TextMeshProUGUIAdapter>(root, "Offer/Time");
            Add<NewsItem>(root, "Group");

            // A span of 2 days, 5 hours and 30 minutes must format as "2 d 5 h 30 min".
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
            var skin = new SkinItemData { name = "BaseScoutSkin", skills = new[] { new ConsumableItemData { name = "Roll" } } };

            // The names shown are the raw localization keys "charNameScout" and
            // "classNameBaseScoutSkin".
            root.gameObject.AddComponent<SkinInfo>().SetSkinData(skin, CharacterType.Scout);

            // The skin gives one skill, so the first skill image is shown and the second is
            // hidden.
            Assert.Equal("charNameScout", Text(root, "CharacterName"));
            Assert.Equal("classNameBaseScoutSkin", Text(root, "SkinName"));
            Assert.True(root.Find("Skills/Skill1").gameObject.activeSelf);
            Assert.False(root.Find("Skills/Skill2").gameObject.activeSelf);
        }

        private static SkillSlot SkillSlotOn(Transform slot)
        {
            Add<TextMeshProUGUIAdapter>(slot, "CountText");
            var skillSlot = slot.gameObject.AddComponent<SkillSlot>();
            // Each slot needs a count label, an icon and a button; the same helper builds the
            // inventory item prefab and the three set slots.
            Unbuilt.Set(skillSlot, "icon", Add<DownloadableIcon>(slot, "Icon"), "button", slot.gameObject.AddComponent<Button>());
            return skillSlot;
        }

        [Fact]
        public void RefreshingAnEmptySkillSetAgainKeepsASuggestedSkillInEverySlot()
        {
            EngineLoop.Reset();
            // SkillSystem starts with no items, and the skill set below is empty.
            SkillSystem.Init();
            var item = new GameObject("InventorySkillSlot").transform;
            SkillSlotOn(item);
            Add<TextMeshProUGUIAdapter>(item, "NameText");
            Add<TextMeshProUGUIAdapter>(item, "DescriptionText");
            var root = new GameObject("PassiveSkillSet").transform;
            var inventory = Add<PassiveSkillsInventory>(root, "Inventory");
            Add<TextMeshProUGUIAdapter>(root, "Inventory/Background/EquippedCountText");
            Unbuilt.Set(inventory, "skillSlotPrefab", item.gameObject.AddComponent<InventorySkillSlot>(),
                "slotsGrid", Add<VerticalLayout>(root, "Inventory/Grid"), "closeButton", Add<Button>(root, "Inventory/Close"));
            var slots = new[] { SkillSlotOn(Node(root, "Slot1")), SkillSlotOn(Node(root, "Slot2")), SkillSlotOn(Node(root, "Slot3")) };
            var view = root.gameObject.AddComponent<PassiveSkillSetView>();
            Unbuilt.Set(view, "shopButton", Add<Button>(root, "ShopButton"), "skillSlots", slots, "inventoryView", inventory);
            EngineLoop.RunFrame();
            var skillSet = new SkillSet();

            // Setting the same empty set twice, with 1 and then 2 as the second argument, must
            // still leave a suggested skill in every slot, not only after the first call.
            view.SetSkillSet(skillSet, 1, false);
            view.SetSkillSet(skillSet, 2, false);

            Assert.All(slots, slot => Assert.NotNull(slot.CurrentSkill));
        }

        [Fact]
        public void TheBackgroundOfTheChosenTypeFadesInToFullyOpaqueAndTheOtherIsTurnedOff()
        {
            EngineLoop.Reset();
            var root = new GameObject("BackCanvas").transform;
            var character = Add<Image>(root, "Character");
            var noCharacter = Add<Image>(root, "NoCharacter");
            var background = root.gameObject.AddComponent<Background>();
            Unbuilt.Set(background, "blackRect", Add<Image>(root, "BlackRect"), "settings", new[]
            {
                new BackSetting { type = BackType.Character, image = character },
                new BackSetting { type = BackType.NoCharacter, image = noCharacter }
            });
            // One frame runs the background's start-up before its type is changed.
            EngineLoop.RunFrame();

            background.SetType(BackType.NoCharacter);
            // Three hundred frames give the fade time to reach full opacity, after which the image
            // of the other type must be switched off.
            EngineLoop.RunFrames(300);

            Assert.Equal(1f, noCharacter.color.a);
            Assert.False(character.gameObject.activeSelf);
        }
    }
}
