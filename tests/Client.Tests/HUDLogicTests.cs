using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Client.Game;
using Client.Game.Attributes;
using Client.Game.HUD;
using Client.Game.HUD.MatchFinished;
using Client.Game.HUD.ReloadingIndicator;
using Client.Game.HUD.WeaponSlots;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The HUD's logic over frames. The HUD views and the avatar load their prefabs in their
    /// constructors and no prefab ships here, so those objects are made without their constructor
    /// and given, by field name, the objects the constructor would have found in the prefab, built
    /// in code (<see cref="Unbuilt"/>).
    /// </summary>
    public class HUDLogicTests
    {
        /// <summary>Ticks the observers and then the HUD parts each frame, in HUDView.Update's order.</summary>
        private class HudFrames : MonoBehaviour, Client.UI.IObservable<IUpdatable>
        {
            private readonly List<IUpdatable> observers = new List<IUpdatable>();
            internal Action parts;

            public void AddObserver(IUpdatable observer)
            {
                if (!observers.Contains(observer)) observers.Add(observer);
            }

            public void RemoveObserver(IUpdatable observer) => observers.Remove(observer);

            private void Update()
            {
                foreach (var observer in observers.ToArray()) observer.Update();
                parts?.Invoke();
            }
        }

        private static HudFrames Setup()
        {
            EngineLoop.Reset();
            return new GameObject("HUD").AddComponent<HudFrames>();
        }

        /// <summary>A game loaded up to its managers (the HUD step needs the prefabs).</summary>
        private static GameManager LoadedGame()
        {
            var game = new SinglePlayerGameManger(GameManager.GameMode.Normal);
            game.Load();
            game.Load();
            Assert.NotNull(game.AvatarManager);
            return game;
        }

        private static int Item(string name) => Settings.Instance.itemSettings.IndexOf(name);

        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name, components);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static string TextOf(Transform t) => t.GetComponent<ITextMeshProUGUIAdapter>().Text;

        [Fact]
        public void PickupListPutsTheRarerItemFirstAndAtEqualRarityTheOneNearerTheLocalAvatar()
        {
            EngineLoop.Reset();
            var game = LoadedGame();
            var loot = game.LootManager;
            var farRare = loot.SetItem(1, Item("Uzi_Rare"), new Vector3(8f, 0f, 0f));
            var farCommon = loot.SetItem(2, Item("Pistol"), new Vector3(0f, 0f, 3f));
            var nearCommon = loot.SetItem(3, Item("AssaultRifle"), new Vector3(1f, 0f, 0f));
            var uncommon = loot.SetItem(4, Item("Shotgun_Uncommon"), new Vector3(20f, 0f, 0f));
            game.AvatarManager.SetLocalAvatar(Unbuilt.Avatar(game, new Vector3(0f, 0f, 0.5f)));
            // The comparer is made from the game, as PickUpLootViewManager makes it from the HUD's.
            var comparer = new LocalAvatarItemsComparer(game);

            var list = new List<LootManager.ItemInstance> { farCommon, nearCommon, farRare, uncommon };
            list.Sort(comparer);
            Assert.Equal(new[] { farRare, uncommon, nearCommon, farCommon }, list);

            // Without a local avatar (it died) items of equal rarity tie.
            game.AvatarManager.SetLocalAvatar(null);
            Assert.Equal(0, comparer.Compare(farCommon, nearCommon));
            Assert.True(comparer.Compare(farCommon, uncommon) > 0);
        }

        [Fact]
        public void RespawnTimerCountsWholeSecondsDownOverFramesAndHidesAtZero()
        {
            var hud = Setup();
            var root = new GameObject("RespawnTimer", typeof(RectTransform));
            var killedBy = Child(root, "KilledBy", typeof(Text)).GetComponent<Text>();
            var timeLeft = Child(root, "RespawnTimer", typeof(Text)).GetComponent<Text>();
            var concealer = new AlphaScaleConcealer(root, isVisibleAtStart: false);
            concealer.SetUpdater(hud);
            var timer = Unbuilt.Make<RespawnTimer>("youKilledByLabel", killedBy, "timeLeftLabel", timeLeft, "concealer", concealer);
            hud.parts = timer.Update;

            timer.ShowKilledByPlayer("Bob", 2.5f);
            Assert.Equal("ВАС УБИЛ ИГРОК\n<color=red>Bob</color>", killedBy.text);
            Assert.True(root.activeSelf);

            EngineLoop.RunFrame();
            Assert.Equal("Возрождение через: 2", timeLeft.text);
            EngineLoop.RunFrames(15);                       // 16/30 s gone, 1.97 s left
            Assert.Equal("Возрождение через: 1", timeLeft.text);
            Assert.True(concealer.IsVisible);

            EngineLoop.RunFrames(70);                       // past the 2.5 s, and faded out
            Assert.Equal("Возрождение через: 0", timeLeft.text);
            Assert.False(concealer.IsVisible);
            Assert.False(root.activeSelf);
        }

        [Fact]
        public void ReloadIndicatorOfTheCurrentSlotFollowsTheLocalAvatarsReloadOverFrames()
        {
            var hud = Setup();
            var game = LoadedGame();
            // A variant of a weapon: its clip is kept under its base item.
            int pistol = Item("Pistol_Uncommon");
            var avatar = Unbuilt.Avatar(game, Vector3.zero, Item("Knife"), pistol);
            avatar.Clips[Settings.Instance.itemSettings.Items[pistol].baseItem] = 0;
            // The weapon's attributes as the avatar works them out: no reload amount means the whole clip at once.
            avatar.attributes.AddModifiers(Settings.Instance.itemSettings.GetItem(pistol));
            avatar.attributes.AddBaseAttributeValue(AttributeType.ReloadAmmoAmount,
                avatar.attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip));
            Unbuilt.Set(avatar, "weaponState", AvatarController.WeaponState.Reloading, "weaponStateProgress", 0f);
            game.AvatarManager.SetLocalAvatar(avatar);

            // The two slot indicators the HUD gives the manager, one for each weapon slot.
            var images = new[] { new GameObject("ReloadingProgress0").AddComponent<Image>(), new GameObject("ReloadingProgress1").AddComponent<Image>() };
            var objs = new[] { new GameObject("ReloadingObj0"), new GameObject("ReloadingObj1") };
            var manager = new ReloadingIndicatorsManager(game.AvatarManager)
                .AddImplementor(new SlotReloadingIndicator(0, images[0], objs[0]))
                .AddImplementor(new SlotReloadingIndicator(1, images[1], objs[1]));
            hud.parts = manager.Update;

            // The avatar's weapon timer (set here between frames) is the reload's progress, the clip loading in one step.
            foreach (float progress in new[] { 0.25f, 0.5f, 0.75f })
            {
                Unbuilt.Set(avatar, "weaponStateProgress", progress);
                EngineLoop.RunFrame();
                Assert.True(objs[0].activeSelf);
                Assert.Equal(1f - progress, images[0].fillAmount, 3);
            }
            Assert.False(objs[1].activeSelf);

            Unbuilt.Set(avatar, "weaponState", AvatarController.WeaponState.Ready);
            EngineLoop.RunFrame();
            Assert.False(objs[0].activeSelf);

            // With the secondary weapon in hand, the other slot shows the reload.
            avatar.character.isPrimaryOnLeft = false;
            Unbuilt.Set(avatar, "weaponState", AvatarController.WeaponState.Reloading);
            EngineLoop.RunFrame();
            Assert.True(objs[1].activeSelf);
            Assert.False(objs[0].activeSelf);
        }

        [Fact]
        public void MessengerShowsNoticesInTurnNewestOnTopAndHidesEachAfterItsTime()
        {
            var hud = Setup();
            var canvas = new GameObject("Canvas", typeof(Canvas)).GetComponent<Canvas>();
            var prefab = new GameObject("Messenger", typeof(RectTransform));
            var content = Child(prefab, "Content", typeof(RectTransform));
            Child(content, "Message", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(TextMeshProUGUIAdapter));
            // What the constructor does with the prefab, the prefab built above.
            var root = UnityEngine.Object.Instantiate(prefab.transform, canvas.transform, false);
            var messenger = Unbuilt.Make<Messenger>("notePrefab", prefab.transform.Find("Content/Message"), "transform", root,
                "contentTransform", root.Find("Content"), "concealerBuilder", new AlphaScaleConcealerBuilder(hud),
                "updater", hud, "notes", Unbuilt.Fresh);
            var notes = root.Find("Content");

            messenger.ShowMessage("one", 1f);
            EngineLoop.RunFrames(15);
            messenger.ShowMessage("two", 1f);
            messenger.ShowMessage("three");
            Assert.Equal(3, notes.childCount);
            Assert.Equal("three", TextOf(notes.GetChild(2)));
            var one = Enumerable.Range(0, 3).Select(notes.GetChild).Single(n => TextOf(n) == "one");
            var two = Enumerable.Range(0, 3).Select(notes.GetChild).Single(n => TextOf(n) == "two");

            EngineLoop.RunFrames(25);                       // "one" is past its second and faded out
            Assert.False(one.gameObject.activeSelf);
            Assert.True(two.gameObject.activeSelf);

            // The pool of three is reused in turn: the fourth notice takes the first one's note.
            messenger.ShowMessage("four");
            Assert.Equal("four", TextOf(one));
            Assert.True(one.gameObject.activeSelf);
            Assert.Same(one, notes.GetChild(2));
            Assert.Equal(3, notes.childCount);
        }

        [Fact]
        public void WeaponSlotsShowTheEquippedWeaponWithItsClipAndReserveAndTheReloadHint()
        {
            var hud = Setup();
            var game = LoadedGame();
            int knife = Item("Knife");
            int uzi = Item("Uzi_Rare");
            int uziAmmo = Settings.Instance.itemSettings.Items[uzi].baseItem;
            int clipSize = ((WeaponItemData)Settings.Instance.itemSettings.GetItem(uzi)).GetAmmoInClip();
            var avatar = Unbuilt.Avatar(game, Vector3.zero, knife, uzi);
            avatar.Clips[uziAmmo] = 5;
            avatar.Inventory[uziAmmo] = 60;
            game.AvatarManager.SetLocalAvatar(avatar);

            var slotObjectsType = typeof(WeaponSlots).GetNestedType("SlotObjects", BindingFlags.NonPublic);
            var view = new GameObject("WeaponSlots", typeof(RectTransform));
            Func<string, object> slot = prefix =>
            {
                var button = Child(view, prefix + "WeaponButton", typeof(RectTransform), typeof(Button));
                button.SetActive(false);                    // the constructor hides the slots at first
                var label = Child(button, "AmmoLabel", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(TextMeshProUGUIAdapter));
                Func<string, Image> image = name => Child(button, name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                return Unbuilt.Make(slotObjectsType,
                    "slotTransform", button.transform, "slotButton", button.GetComponent<Button>(),
                    "ammoLabel", label.GetComponent<ITextMeshProUGUIAdapter>(), "reloadLabel", Child(button, "ReloadLabel"),
                    "slotImage", image("WeaponImage"), "slotSelectImage", image("SelectedImage"),
                    "titleImage", image("TitleBack"), "titleFakeImage", image("Title"),
                    "buttonEquipAnimator", Child(button, "Epic_Weapon_equip", typeof(Animator)).GetComponent<Animator>(),
                    "buttonAnimationImage", image("Image"), "buttonAnimationImage2", image("Rectangle_glow_v2"),
                    "buttonAnimationMask", Child(button, "Rectangle_glow_v1", typeof(RectTransform)).transform,
                    "buttonParticles", new ParticleSystem[0],
                    "reloadingProgressImage", image("ReloadingProgress"), "reloadingObjs", Child(button, "ReloadingObj"),
                    "slotDisabledIcon", Child(view, prefix + "WeaponDisabledIcon"),
                    "swapWeaponButtonObject", Child(view, "Swap" + prefix + "WeaponButton", typeof(Button)));
            };
            var hudView = Unbuilt.Make<HUDView>("gameManager", game, "pickUpView", Unbuilt.Make<PickUpLootViewManager>());
            var slots = Unbuilt.Make<WeaponSlots>("hud", hudView, "primarySlotObjs", slot("Primary"), "secondarySlotObjs", slot("Secondary"),
                "primaryItemId", knife, "secondaryItemId", knife, "visible", true);
            Func<string, GameObject> find = path => view.transform.Find(path).gameObject;
            var ammoLabel = find("PrimaryWeaponButton/AmmoLabel").GetComponent<ITextMeshProUGUIAdapter>();
            hud.parts = () => slots.Update(game.AvatarManager.LocalAvatar);

            EngineLoop.RunFrame();
            // The weapon in hand fills the first slot in its rarity's colour; the empty one is shown disabled.
            Assert.True(find("PrimaryWeaponButton").activeSelf);
            Assert.False(find("PrimaryWeaponDisabledIcon").activeSelf);
            Assert.Equal(RarityColor.Get(Rarity.Rare), (Color32)find("PrimaryWeaponButton/TitleBack").GetComponent<Image>().color);
            Assert.True(find("PrimaryWeaponButton/SelectedImage").GetComponent<Image>().enabled);
            Assert.False(find("SecondaryWeaponButton").activeSelf);
            Assert.Equal("5/60", ammoLabel.Text);
            Assert.True(find("PrimaryWeaponButton/ReloadLabel").activeSelf);

            // A full clip takes the reload hint away; an empty reserve too.
            avatar.Clips[uziAmmo] = clipSize;
            avatar.Inventory[uziAmmo] = 60 - (clipSize - 5);
            EngineLoop.RunFrame();
            Assert.Equal(clipSize + "/" + (60 - (clipSize - 5)), ammoLabel.Text);
            Assert.False(find("PrimaryWeaponButton/ReloadLabel").activeSelf);

            avatar.Clips[uziAmmo] = 1;
            avatar.Inventory.Remove(uziAmmo);
            EngineLoop.RunFrame();
            Assert.Equal("1/0", ammoLabel.Text);
            Assert.False(find("PrimaryWeaponButton/ReloadLabel").activeSelf);
        }

        /// <summary>An HP bar as its prefab holds it: 300 wide, its blocks made from a bar in a layout, started.</summary>
        private static (HPBar bar, Transform blocks) StartedHPBar()
        {
            var (block, _, _) = AnimatedProgressbarTests.CreateBar(Client.UI.AnimatedProgressbar.Mode.DiffDecrease);
            var root = new GameObject("HPBar", typeof(RectTransform));
            ((RectTransform)root.transform).sizeDelta = new Vector2(300f, 20f);
            root.SetActive(false);
            var blocks = Child(root, "Blocks", typeof(RectTransform), typeof(HorizontalLayout));
            var bar = root.AddComponent<HPBar>();
            Unbuilt.Set(bar, "blockPrefab", block, "blocksLayout", blocks.GetComponent<HorizontalLayout>());
            root.SetActive(true);
            EngineLoop.RunFrame();
            return (bar, blocks.transform);
        }

        [Fact]
        public void HPBarMergesAMaximumOfMoreThanTenBlocksIntoTen()
        {
            var (bar, blocks) = StartedHPBar();

            bar.SetHealth(505, 505);                        // 10.1 blocks of 50

            Assert.Equal(10, blocks.childCount);
        }

        [Fact]
        public void HPBarGivesEachFullBlockItsShareOfTheDrainTimeAndThePartBlockTheRest()
        {
            var (bar, blocks) = StartedHPBar();

            bar.SetHealth(130, 130);                        // 2.6 blocks of 50, 3 s for the whole bar

            Func<int, float> time = i => blocks.GetChild(i).GetComponent<Client.UI.AnimatedProgressbar.AnimatedProgressbar>().maxAnimTime;
            Assert.Equal(3, blocks.childCount);
            Assert.Equal(3f * 50 / 130, time(0), 3);
            Assert.Equal(3f * 50 / 130, time(1), 3);
            Assert.Equal(3f * 30 / 130, time(2), 3);
        }

        [Fact]
        public void MatchFinishedScreenTestLoadsTheTextsAndFadesTheShownScreenInEachFrame()
        {
            EngineLoop.Reset();
            var logged = new List<string>();
            Application.LogCallback log = (condition, stack, type) => { if (type == LogType.Exception) logged.Add(condition); };
            Application.logMessageReceived += log;
            MatchFinishedScreenTest test;
            try
            {
                test = new GameObject("MatchFinishedScreenTest").AddComponent<MatchFinishedScreenTest>();
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
            // Awake loads the texts, then cannot make the screen: its prefab is not here.
            Assert.Single(logged);
            Assert.True(LocalizationManager.TryGetLocalizedValue("matchmakingTimerLabel", out _));

            // The screen its Awake makes, its prefab's objects built in code.
            var root = new GameObject("MatchFinishedScreen", typeof(CanvasGroup));
            var message = Child(root, "Message", typeof(TextMeshProUGUI), typeof(TextMeshProUGUIAdapter));
            var place = Child(root, "Place", typeof(TextMeshProUGUI), typeof(TextMeshProUGUIAdapter));
            var results = Child(root, "Results");
            root.SetActive(false);
            results.SetActive(false);
            var screen = Unbuilt.Make<MatchFinishedScreen>("root", root, "canvasGroup", root.GetComponent<CanvasGroup>(),
                "messageLabel", message.GetComponent<ITextMeshProUGUIAdapter>(), "placeLabel", place.GetComponent<ITextMeshProUGUIAdapter>(),
                "resultsObject", results);
            Unbuilt.Set(test, "screen", screen);

            // What its show key does with the default message type (Win); the stand-in has no keyboard.
            screen.ShowWinMessage();
            Assert.True(root.activeSelf);
            Assert.Equal(0f, root.GetComponent<CanvasGroup>().alpha);

            EngineLoop.RunFrames(6);                        // 0.2 s at 2 a second
            Assert.Equal(0.4f, root.GetComponent<CanvasGroup>().alpha, 3);
            EngineLoop.RunFrames(10);
            Assert.Equal(1f, root.GetComponent<CanvasGroup>().alpha, 3);
            // No key pressed: no result was sent.
            Assert.False(results.activeSelf);
        }
    }
}
