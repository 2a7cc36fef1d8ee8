/*
 * Tests that drive the game's managers through the calls the running game makes, with no scene
 * loaded. Each test resets the engine loop, builds in code the named scene objects, prefabs and
 * HUD parts that the code under test looks up, then loads a single-player or multiplayer game
 * manager. After that it steps frames, calls request methods or invokes private methods by
 * reflection. The tests check zone timing, airdrop and trap choice across clients, loot, hits,
 * mines, bots, consumables, item slots and avatar spawning. Settings and engine state are shared,
 * so a test that changes settings restores them before it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Client.Game;
using Client.Game.Airdrop;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.Game.Zone;
using Client.MonoBehaviours;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby.Skills;
using Client.UI;
using UnityStandardAssets.CrossPlatformInput;
using GameSparks.Core;
using GameSparks.RT;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The game's managers as GameManager.Load makes them. The scene and its prefabs are not
    /// here: Load makes the world and the managers that need no scene object, then stops at the
    /// vehicles (no vehicle prefab), so each test builds the scene objects it needs in code.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Items are identified by their index in the item settings, so every item id in these
        /// tests is looked up by name rather than written as a number.
        /// </summary>
        private static int ItemId(string name)
        {
            return Settings.Instance.itemSettings.IndexOf(name);
        }

        /// <summary>
        /// Runs Load's steps that need no prefab: the world (from a "World" object when there is
        /// one) and the managers.
        /// </summary>
        private static T Loaded<T>(T game) where T : GameManager
        {
            // Load goes one stage further on each call. Two calls make the world and the managers,
            // a later call places the chests, and the one after that makes the scene's parts.
            // Other tests call Load again when they need those stages.
            game.Load();
            game.Load();
            Assert.NotNull(game.ZoneInfoProcessor);
            // After the two calls the game has its zone processor but is not yet marked as
            // initialised. The asserts fail the test early if the stages ever shift.
            Assert.False(game.InitComplete);
            return game;
        }

        private static GameSparksInitializer ConnectedNetworks(string matchId)
        {
            // GS is reset first so that an earlier test's connection state does not carry into the
            // new initializer.
            GS.Reset();
            var initializer = new GameObject("Networks").AddComponent<GameSparksInitializer>();
            // A frame runs between creating the component and connecting, and again after
            // connecting, so the initializer's per-frame code can bring both networks up. The
            // match id given here is the one the tests later compare across clients.
            EngineLoop.RunFrame();
            initializer.GameNetwork.Connect(new MatchInfo { matchId = matchId, host = "127.0.0.1", port = 1, accessToken = "token" });
            EngineLoop.RunFrame();
            return initializer;
        }

        private static MultiplayerGameManager Multiplayer(GameSparksInitializer networks, string matchId)
        {
            // Only the match id is filled in. The airdrop and chest tests depend on it, because
            // two managers built on the same id must make the same choices.
            return new MultiplayerGameManager(networks.LobbyNetwork, networks.GameNetwork, new MatchInfo { matchId = matchId });
        }

        /// <summary>
        /// An avatar in the match under the id, as AvatarManager.AddAvatar adds and initializes it
        /// (AddAvatar's constructor call needs the Character prefab).
        /// </summary>
        private static AvatarController InMatch(GameManager game, int id)
        {
            AvatarController avatar = Unbuilt.Avatar(game, Vector3.zero);
            // Id and peer id are both set to the given id, so the avatar counts as its own peer
            // unless a test sets the peer id again.
            Unbuilt.Set(avatar, "<id>k__BackingField", id, "<peerId>k__BackingField", id);
            // The avatar is registered in both the list and the id lookup. This is what lets
            // GetAvatar and request methods that take an avatar id find it.
            game.AvatarManager.avatars.Add(avatar);
            Unbuilt.Get<Dictionary<int, AvatarController>>(game.AvatarManager, "avatarsById")[id] = avatar;
            // As Initialize ends.
            avatar.CalculateAttributes();
            return avatar;
        }

        [Fact]
        public void TheZoneWaitsThenStandsAndShrinksStepByStepToItsLastCircle()
        {
            // Every test starts from a reset engine loop and builds its own objects after that.
            EngineLoop.Reset();
            try
            {
                // The zone's timing is replaced for this test only. The finally block reloads the
                // settings, so tests that run after this one get the original timing.
                Settings.Instance.zoneSettings = new ZoneSettings
                {
                    zoneFreezeTime = 10f,
                    zoneSteps = new[]
                    {
                        new ZoneSettings.ZoneStep { radius = 100f, staticTime = 20f, dynamicTime = 10f, damage = 1 },
                        new ZoneSettings.ZoneStep { radius = 40f, staticTime = 20f, dynamicTime = 10f, damage = 5 },
                        new ZoneSettings.ZoneStep { radius = 10f, staticTime = 20f, dynamicTime = 10f, damage = 20 }
                    }
                };
                // A 300 by 400 map centred at (1000, 2000): zone centres count from its left-bottom
                // corner, and the first circle, half its diagonal, covers it.
                var world = new GameObject("World");
                // The map's size is taken from the World object's scale, and its centre from the
                // object's position.
                world.transform.position = new Vector3(1000f, 0f, 2000f);
                world.transform.localScale = new Vector3(300f, 1f, 400f);
                var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
                // The map offset is the centre minus half the size: 1000 - 150 = 850 and 2000 -
                // 200 = 1800. The first circle's radius is half of the diagonal sqrt(300² + 400²)
                // = 500, which is 250.
                Assert.Equal(new Vector3(850f, 0f, 1800f), game.MapOffset);
                ZoneInfoProcessor zone = game.ZoneInfoProcessor;
                // The three centres are given in map coordinates. The circles shrink toward them
                // in order: first (150, 200), then (100, 200), then (100, 180).
                zone.SetupZone(new List<Vector2> { new Vector2(150f, 200f), new Vector2(100f, 200f), new Vector2(100f, 180f) });

                // At 5 s the 10 s freeze is still running, so nothing hurts and 5 s of it are
                // left.
                ZoneInfo info = zone.GetZoneInfo(5f);
                Assert.Equal(ZoneState.Blue, info.state);
                Assert.Equal(250f, info.curZone.radius, 3);
                Assert.Equal(5f, info.remainingTime, 3);
                Assert.Equal(0, info.damage);
                // While the zone is frozen, a point far outside the map is still not counted as in
                // the zone.
                Assert.False(zone.IsPointInZone(new Vector3(5000f, 0f, 5000f), info));

                // Freeze 10 + static 20: at 20 the first step stands with 10 s left.
                info = zone.GetZoneInfo(20f);
                Assert.Equal(ZoneState.BlueRedStatic, info.state);
                Assert.Equal(250f, info.curZone.radius, 3);
                Assert.Equal(40f, info.nextZone.radius, 3);
                Assert.Equal(10f, info.remainingTime, 3);
                Assert.Equal(1, info.damage);
                Assert.Equal(1, info.index);

                // Half way through its 10 s shrink: radius and centre half way to the next circle.
                info = zone.GetZoneInfo(35f);
                Assert.Equal(ZoneState.BlueRedDynamic, info.state);
                Assert.Equal(145f, info.curZone.radius, 3);
                Assert.Equal(new Vector2(125f, 200f), info.curZone.center);
                Assert.Equal(250f, info.prevZone.radius, 3);
                Assert.Equal(5f, info.remainingTime, 3);
                // The circle is in map coordinates: its centre is at 975, 2000 in the world.
                Assert.True(zone.IsPointInZone(new Vector3(975f, 0f, 2000f + 150f), info));
                Assert.False(zone.IsPointInZone(new Vector3(975f, 0f, 2000f + 140f), info));

                // The second step stands from 40 to 60 s and shrinks from 60 to 70 s. At 65 s the
                // radius is (40 + 10) / 2 = 25 and the centre is (100, (200 + 180) / 2) = (100,
                // 190).
                info = zone.GetZoneInfo(65f);
                Assert.Equal(ZoneState.BlueRedDynamic, info.state);
                Assert.Equal(25f, info.curZone.radius, 3);
                Assert.Equal(new Vector2(100f, 190f), info.curZone.center);
                Assert.Equal(5, info.damage);
                Assert.Equal(2, info.index);

                // After the last shrink the zone stays at the last step and its time counts up.
                info = zone.GetZoneInfo(100f);
                Assert.Equal(ZoneState.ZoneLimited, info.state);
                Assert.Equal(10f, info.curZone.radius, 3);
                Assert.Equal(10f, info.nextZone.radius, 3);
                Assert.Equal(20, info.damage);
                Assert.Equal(30f, info.remainingTime, 3);

                // The balance test turns the zone off: the map stays covered.
                zone.disableZones = true;
                Assert.Equal(ZoneState.Blue, zone.GetZoneInfo(1000f).state);
            }
            finally
            {
                // Reloading here undoes the replaced zone settings even when an assert above has
                // failed.
                Settings.Reload();
            }
        }

        [Fact]
        public void AirdropsOfOneMatchLandOnTheSamePointsOnEveryClientEachPointOnce()
        {
            EngineLoop.Reset();
            // The airdrop manager reads its spawn points from the children of an object with this
            // name. Five points along x at 0, 10, 20, 30 and 40 make every choice tell apart.
            var spawnPoints = new GameObject("AirdropSpawnPoints");
            for (int i = 0; i < 5; i++)
            {
                var point = new GameObject("Point" + i);
                point.transform.SetParent(spawnPoints.transform);
                point.transform.position = new Vector3(i * 10f, 0f, 0f);
            }

            GameSparksInitializer networks = ConnectedNetworks("match-7");
            // The choice method is private, so it is called through reflection, exactly as the
            // manager calls it itself.
            MethodInfo choose = typeof(AirdropManager).GetMethod("GetRandomSpawnPoint", BindingFlags.Instance | BindingFlags.NonPublic);
            // Each call builds a new manager for the given match and draws all five points. Two
            // managers stand in for two clients.
            Func<string, List<Vector3>> choices = matchId =>
            {
                // Made as GameManager.LoadSceneManagers makes it, on a game of that match.
                var airdrops = new AirdropManager(Multiplayer(networks, matchId));
                var points = new List<Vector3>();
                for (int i = 0; i < 5; i++)
                    points.Add((Vector3)choose.Invoke(airdrops, null));
                return points;
            };

            List<Vector3> first = choices("match-7");
            // The same match id yields the same order, so every client of a match drops at the
            // same points.
            Assert.Equal(first, choices("match-7"));
            // A different match id gives a different order, so the order depends on the match
            // rather than being fixed.
            Assert.NotEqual(first, choices("match-8"));
            // Five distinct points out of five means no point is chosen twice.
            Assert.Equal(5, new HashSet<Vector3>(first).Count);

            // Once every point is used the drop falls at the origin, with an error logged.
            var airdropsOut = new AirdropManager(Multiplayer(networks, "match-7"));
            // The first five draws use up every point, so the next draw has nothing left.
            for (int i = 0; i < 5; i++)
                choose.Invoke(airdropsOut, null);
            var errors = new List<string>();
            // Only error-level messages are collected. The handler is removed in the finally block
            // so that it does not outlive this test.
            Application.LogCallback log = (condition, stack, type) => { if (type == LogType.Error) errors.Add(condition); };
            Application.logMessageReceived += log;
            try
            {
                Assert.Equal(Vector3.zero, (Vector3)choose.Invoke(airdropsOut, null));
            }
            finally
            {
                Application.logMessageReceived -= log;
            }

            Assert.Contains("Could not get airdrop spawn point!", errors);
        }

        [Fact]
        public void ADroppedItemLiesAsTheLocalPlayersLootAndFliesToItsPlaceOnAnArc()
        {
            EngineLoop.Reset();
            // No World object is made here, so the world gets its defaults.
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            int pistol = ItemId("Pistol");
            int medkit = ItemId("Medkit");
            var where = new Vector3(10f, 0f, 10f);

            // This is a plain drop, then a thrown drop (the third argument), then a drop with item
            // id -1.
            game.RequestItemDrop(pistol, where);
            game.RequestItemDrop(medkit, where, true);
            game.RequestItemDrop(-1, where);

            // Instance ids are the local player's id times 500 plus a running number.
            Assert.Equal(2, game.LootManager.items.Count);
            LootManager.ItemInstance dropped = game.LootManager.GetLootInstance(500);
            Assert.Equal(pistol, dropped.itemId);
            Assert.Equal(where, dropped.position);
            // A plain drop's object starts and stays at the drop point.
            Assert.Equal(where, dropped.gameObject.transform.position);

            LootManager.ItemInstance thrown = game.LootManager.GetLootInstance(501);
            Assert.Equal(medkit, thrown.itemId);
            // A thrown item's resting place is 1.5 units from the drop point, but its object
            // starts at the drop point and then travels there.
            Assert.Equal(1.5f, Vector3.Distance(where, thrown.position), 3);
            Assert.Equal(where, thrown.gameObject.transform.position);
            // Each frame the loot manager moves the flying object. After 9 frames it is raised
            // above y = 1, so it travels on an arc rather than a straight line.
            for (int i = 0; i < 9; i++)
            {
                EngineLoop.RunFrame();
                game.LootManager.Update();
            }

            Assert.True(thrown.gameObject.transform.position.y > 1f);
            // Ten more frames are enough for the flight to end with the object exactly on its
            // resting place.
            for (int i = 0; i < 10; i++)
            {
                EngineLoop.RunFrame();
                game.LootManager.Update();
            }

            Assert.Equal(thrown.position, thrown.gameObject.transform.position);

            // Without a local avatar (it died) nothing is picked up and the loot stays.
            int count;
            // A failed pickup returns -1 and a count of 0, and it leaves the same loot instance in
            // place. An unknown loot id fails the same way.
            Assert.Equal(-1, game.RequestItemPickup(500, out count));
            Assert.Equal(0, count);
            Assert.Same(dropped, game.LootManager.GetLootInstance(500));
            Assert.Equal(-1, game.RequestItemPickup(777, out count));
        }

        [Fact]
        public void AHitTakesTheArmourFirstThenTheHealthAndAHitBelowZeroPutsThePlayerOnItsKnees()
        {
            EngineLoop.Reset();
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            // The player is set up as the local avatar, with the single-player local id.
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            game.AvatarManager.SetLocalAvatar(player);
            player.Health = 100;
            player.Armor = 20;
            // The attacker id is the first bot id, so the hit comes from a bot.
            int bot = BotManager.BotAvatarIdOffset;
            int pistol = ItemId("Pistol");

            // The 30 damage goes to the 20 armour first, which drops to 0, and the 10 left over
            // comes off health: 100 - 10 = 90.
            game.RequestHitPlayer(bot, player.id, pistol, 30, false);
            Assert.Equal(0, player.Armor);
            Assert.Equal(90, player.Health);

            // Knee health counts from the death threshold: the player kneels with all of it.
            var knee = Settings.Instance.kneeStateSettings;
            // 95 against 90 health with no armour goes below zero. Instead of dying, the player
            // kneels with its health reset.
            game.RequestHitPlayer(bot, player.id, pistol, 95, false);
            Assert.Equal(AvatarController.State.Knee, player.CurrentState);
            Assert.True(player.HasKneeStateBuff);
            Assert.Equal(Mathf.Abs(knee.deathHealth), player.Health);
            // Kneeling also starts the knee regeneration buff, with the number of ticks set in the
            // knee settings.
            Assert.Equal(knee.kneeStateTicks, player.GetBuffInfo(BuffType.KneeStateRegen).remainingTicks);

            // On its knees the armour no longer shields it.
            player.Armor = 10;
            // The 20 damage goes straight to health and the armour of 10 is left untouched. The
            // player keeps kneeling because its health is still above zero.
            game.RequestHitPlayer(bot, player.id, pistol, 20, false);
            Assert.Equal(10, player.Armor);
            Assert.Equal(Mathf.Abs(knee.deathHealth) - 20, player.Health);
            Assert.Equal(AvatarController.State.Knee, player.CurrentState);
        }

        [Fact]
        public void ThePickedUpLootLeavesTheGroundAndStacksInTheInventoryAVariantOfTheWeaponInHandAsOneClip()
        {
            EngineLoop.Reset();
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            int medkit = ItemId("Medkit");
            int pistol = ItemId("Pistol");
            int betterPistol = ItemId("Pistol_Uncommon");
            // The knife and then the pistol are equipped, so the pistol is the primary weapon that
            // the later pickup is compared against.
            player.Equipment.EquipItem(ItemId("Knife"), EquipmentSlotType.None);
            player.Equipment.EquipItem(pistol, EquipmentSlotType.None);
            player.Inventory[medkit] = 1;
            player.Inventory[pistol] = 10;
            game.AvatarManager.SetLocalAvatar(player);
            // Two loot entries are placed by id at the origin. Pickup here does not depend on
            // distance.
            game.LootManager.SetItem(700, medkit, Vector3.zero);
            game.LootManager.SetItem(701, betterPistol, Vector3.zero);

            int count;
            // Picking up a medkit on top of the one already held returns its item id and the new
            // total of 2. The loot entry is removed from the ground.
            Assert.Equal(medkit, game.RequestItemPickup(700, out count));
            Assert.Equal(2, count);
            Assert.Equal(2, player.Inventory[medkit]);
            Assert.Null(game.LootManager.GetLootInstance(700));

            // The better pistol is a pistol in hand: its clip goes to the pistol's reserve, the
            // pistol stays in hand.
            Assert.Equal(betterPistol, game.RequestItemPickup(701, out count));
            // A count of 0 means the uncommon pistol does not enter the inventory as an item of
            // its own.
            Assert.Equal(0, count);
            Assert.Null(game.LootManager.GetLootInstance(701));
            // The clip size comes from the uncommon pistol's weapon data. The assertion adds it to
            // the pistol's 10 rounds in reserve.
            int clip = ((WeaponItemData)Settings.Instance.itemSettings.GetItem(betterPistol)).GetAmmoInClip();
            Assert.Equal(10 + clip, player.Inventory[pistol]);
            Assert.Equal(pistol, player.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon));
        }

        [Fact]
        public void AnAvatarOnFootCarryingMoreThanItsStrengthIsSlowedByTheExcessInPercent()
        {
            EngineLoop.Reset();
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            // This is the character's base speed with nothing carried.
            Assert.Equal(5f, player.GetModifiedVelocityAttribute(), 3);

            // Its character has no strength: a weight of 60 takes 60% of its speed.
            player.attributes.AddBaseAttributeValue(Client.Game.Attributes.AttributeType.Weight, 60f);
            Assert.Equal(2f, player.GetModifiedVelocityAttribute(), 3);
        }

        [Fact]
        public void ShotsWearAMineDownAndAnExplosionSetsOffTheMinesInItsRadius()
        {
            EngineLoop.Reset();
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            MineManager mines = game.mineManager;
            // Both mines belong to the local player. Their ids pack the owner id into the upper 16
            // bits and a running number into the lower bits.
            MineManager.Mine near = mines.SetMine(new Vector3(0f, 0f, 0f), ItemId("Mine"), SinglePlayerGameManger.LocalPlayerId);
            MineManager.Mine far = mines.SetMine(new Vector3(20f, 0f, 0f), ItemId("Mine"), SinglePlayerGameManger.LocalPlayerId);
            // The second mine gets running number 1, so the first one got 0.
            Assert.Equal((SinglePlayerGameManger.LocalPlayerId << 16) | 1, far.id);

            // A shot at the mine's object is a hit through the game's rule.
            Assert.True(mines.ProcessHit(near.transform.gameObject, 5, 20f));
            Assert.False(mines.ProcessHit(new GameObject("Wall"), 5, 20f));
            Assert.Equal(MineManager.MineHealth - 20, near.health);

            // The explosion is centred at x = 1. The mine 1 unit away is set off and removed from
            // the list. The mine 19 units away keeps its full health and stays.
            game.RequestExplosion(5, ItemId("Grenade"), new Vector3(1f, 0f, 0f), 4f, 40, 5, false);
            Assert.Equal(MineManager.MineState.Exploded, near.state);
            Assert.DoesNotContain(near, mines.mines);
            Assert.Equal(MineManager.MineHealth, far.health);
            Assert.Contains(far, mines.mines);
        }

        [Fact]
        public void TheMultiplayerGameSendsAMineHitToTheServerAndSendsNoHitBeforeTheMatchStarts()
        {
            EngineLoop.Reset();
            // A connected multiplayer game is set up, so that the packets it sends can be counted
            // on the real-time component.
            GameSparksInitializer networks = ConnectedNetworks("match-1");
            var rt = networks.GetComponent<GameSparksRTUnity>();
            var game = Loaded(Multiplayer(networks, "match-1"));
            // The local client id is 1, so the mine placed with owner 1 is the local player's
            // mine.
            Assert.Equal(1, game.LocalClientId);
            MineManager.Mine mine = game.mineManager.SetMine(Vector3.zero, ItemId("Mine"), 1);

            // No hit on a player goes out before the match's init message.
            int sent = rt.PacketsSent;
            game.RequestHitPlayer(1, 2, ItemId("Pistol"), 30, false);
            Assert.Equal(sent, rt.PacketsSent);

            Assert.True(game.mineManager.ProcessHit(mine.transform.gameObject, 7, 20f));
            Assert.Equal(sent + 1, rt.PacketsSent);
            // The last packet sent is read back in the order it was written: its kind, then the
            // mine id, the shooter id 7 and the damage. The damage is 20f in the call but is read
            // back as the integer 20.
            var packet = new IncomingPacket(rt.LastSentData, rt.LastSentData.Length, 1);
            Assert.Equal(PacketKind.TurretHit, packet.Kind);
            Assert.Equal(mine.id, packet.ReadInt());
            Assert.Equal(7, packet.ReadInt());
            Assert.Equal(20, packet.ReadInt());

            // The server decides: the mine keeps its health here.
            Assert.Equal(MineManager.MineHealth, mine.health);
        }

        [Fact]
        public void BotsHitHarderAsPlayersDieOutAndNoneSpawnWithoutALocalPlayer()
        {
            EngineLoop.Reset();
            // The bot manager needs these named scene objects, even though they are left empty
            // here.
            new GameObject("BotWayPoints");
            new GameObject("ChestSpawnPoints");
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            // Made as GameManager.LoadSceneManagers makes it.
            var bots = new BotManager(game);
            int total = Settings.Instance.totalPlayerCount;
            float min = Settings.Instance.botSettings.botDamageMultiplierMin;
            float max = Settings.Instance.botSettings.botDamageMultiplierMax;

            // With every player alive the bots deal their minimum damage multiplier.
            game.alivePlayersCount = total;
            Assert.Equal(min, bots.BotPowerMultiplier, 4);
            // Half gone: a quarter of the way from the minimum to the maximum.
            game.alivePlayersCount = total / 2;
            // The multiplier rises with the square of the fraction of players gone. For half gone,
            // 0.5² = 0.25 of the way from the minimum to the maximum. With none alive the fraction
            // is 1 and the multiplier reaches the maximum.
            float gone = 1f - (float)game.alivePlayersCount / total;
            Assert.Equal(min + (max - min) * gone * gone, bots.BotPowerMultiplier, 4);
            game.alivePlayersCount = 0;
            Assert.Equal(max, bots.BotPowerMultiplier, 4);

            // The bot count is set to the tutorial's number of bots, then many frames are run.
            bots.BotCount = SinglePlayerGameManger.TutorialBotCount;
            for (int i = 0; i < 450; i++)
            {
                EngineLoop.RunFrame();
                bots.Update();
            }

            // No local avatar was ever set, so even after 450 updates no bot has spawned.
            Assert.Empty(bots.bots);
        }

        [Fact]
        public void TheKnifeSwingsAnimationEventHurtsTheAvatarTheSwingGathered()
        {
            EngineLoop.Reset();
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            game.AvatarManager.SetLocalAvatar(player);
            // The character's centre is pointed at its own transform, so that the melee code can
            // read a position from it.
            player.character.center = player.character.transform;
            player.character.transform.position = new Vector3(0f, 0f, 1f);
            player.Health = 100;
            AvatarController bot = InMatch(game, BotManager.BotAvatarIdOffset);
            bot.character.center = bot.character.transform;
            // The bot gets a knife, and its attributes are recalculated so that the knife's damage
            // is counted.
            bot.Equipment.EquipItem(ItemId("Knife"), EquipmentSlotType.None);
            bot.CalculateAttributes();
            // The player's hit collider in front, as the swing's sphere query would have gathered it
            // (the physics stand-in finds nothing).
            var hitCollider = new GameObject("HitCollider").AddComponent<Collider>();
            // The collider is a child of the player's character, so the melee hit can trace it
            // back to the player's avatar.
            hitCollider.transform.SetParent(player.character.transform, false);
            // Setting the saved colliders directly gives MeleeHit the list that the swing would
            // otherwise have collected.
            Unbuilt.Set(bot, "savedMeleeHitColliders", new List<Collider> { hitCollider });

            // The swing's animation event, as the engine calls it on the animated character.
            typeof(Character).GetMethod("MeleeHit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bot.character, null);

            // The knife's 35, or 150% of it on a critical hit.
            Assert.Contains(player.Health, new[] { 100 - 35, 100 - 52 });
        }

        /// <summary>The scene's chest spawn points and a chest prefab for each rarity given.</summary>
        private static void ChestScene(int points, params Rarity[] rarities)
        {
            // Loading places chests at the children of an object with this name. The points are
            // left at the origin.
            var spawnPoints = new GameObject("ChestSpawnPoints");
            for (int i = 0; i < points; i++)
                new GameObject("Point" + i).transform.SetParent(spawnPoints.transform, false);
            foreach (Rarity rarity in rarities)
            {
                var prefab = new GameObject(rarity.ToString());
                // Each chest prefab gets a child named Progress with a renderer and a Standard
                // material. The prefab is registered under Prefabs/Chest/ followed by the rarity's
                // name.
                var progress = new GameObject("Progress").AddComponent<MeshRenderer>();
                progress.material = new Material(Shader.Find("Standard"));
                progress.transform.SetParent(prefab.transform, false);
                Resources.AddAssetForTest("Prefabs/Chest/" + rarity, prefab);
            }
        }

        [Fact]
        public void LoadingPlacesAChestOnEachSpawnPointOfTheEasyGame()
        {
            EngineLoop.Reset();
            // There are four spawn points, and prefabs only for the three lowest rarities.
            ChestScene(4, Rarity.Common, Rarity.Uncommon, Rarity.Rare);

            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            // The two loading stages in Loaded do not place chests. The next Load does, one chest
            // on each of the four points.
            Assert.Empty(game.ChestManager.chests);
            game.Load();
            Assert.Equal(4, game.ChestManager.chests.Count);
        }

        [Fact]
        public void ClientsOfOneMatchAgreeWhichChestsAreTraps()
        {
            EngineLoop.Reset();
            // Forty points and all five rarities give enough chests for some of them to be traps.
            ChestScene(40, Rarity.Common, Rarity.Uncommon, Rarity.Rare, Rarity.Epic, Rarity.Legendary);
            GameSparksInitializer networks = ConnectedNetworks("match-42");
            // Each client's engine generator has its own state.
            Func<int, List<int>> traps = engineSeed =>
            {
                // Each client seeds the engine's random generator differently. If the traps still
                // match, their choice cannot come from that generator.
                UnityEngine.Random.InitState(engineSeed);
                var game = Loaded(Multiplayer(networks, "match-42"));
                game.Load();
                // Trap ids are sorted, so that the comparison does not depend on the order of the
                // dictionary.
                return game.ChestManager.chests.Values.Where(chest => chest.isBad).Select(chest => chest.id).OrderBy(id => id).ToList();
            };

            List<int> first = traps(1);
            Assert.NotEmpty(first);
            // A different engine seed in the same match gives the same traps.
            Assert.Equal(first, traps(2));
        }

        [Fact]
        public void AMedkitHealsOnceWhenTheLocalPlayersOwnUseOfItIsComplete()
        {
            EngineLoop.Reset();
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            game.AvatarManager.SetLocalAvatar(player);
            // The character's head is pointed at its own transform, for the consume code to read.
            player.character.head = player.character.transform;
            int medkit = ItemId("Medkit");
            player.Inventory[medkit] = 1;
            // The medkit is the chosen consumable, with one held.
            player.chosenConsumable = medkit;
            player.Health = 40;
            // The HUD's use progress bar, hidden (the HUD's prefab is not here).
            var bar = new GameObject("ConsumeProgress");
            bar.SetActive(false);
            // The progress bar is built around a hidden object, so that the test can check that
            // starting a use makes it visible.
            var progress = Unbuilt.Make<Client.Game.HUD.ConsumeProgress>("gameObject", bar, "progress", bar.transform);
            Unbuilt.Set(game, "<HUD>k__BackingField", Unbuilt.Make<Client.Game.HUD.HUDView>("consumeProgress", progress));

            // The use starts: no heal yet, its progress bar shows.
            game.consumablesManger.Consume(player);
            Assert.Equal(AvatarController.State.UsingConsumable, player.CurrentState);
            Assert.Equal(40, player.Health);
            // The bar's own update is what shows it.
            progress.Update();
            Assert.True(bar.activeSelf);

            // The avatar reports its use complete, once: the medkit's 50.
            game.SendAnalyticsUseConsumable((ConsumableItemData)Settings.Instance.itemSettings.GetItem(medkit));
            Assert.Equal(90, player.Health);
            // A report for a grenade, which is not a healing item, leaves health unchanged.
            game.SendAnalyticsUseConsumable((ConsumableItemData)Settings.Instance.itemSettings.GetItem(ItemId("Grenade")));
            Assert.Equal(90, player.Health);
        }

        [Fact]
        public void PickedUpArmourGivesTheItemsAmountUpToTheMaximum()
        {
            EngineLoop.Reset();
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            game.AvatarManager.SetLocalAvatar(player);
            int armor = ItemId("Armor");
            // Three armour pieces are laid down under ids 700, 701 and 702.
            for (int i = 0; i < 3; i++)
                game.LootManager.SetItem(700 + i, armor, Vector3.zero);

            int count;
            Assert.Equal(armor, game.RequestItemPickup(700, out count));
            // One piece gives 25 armour.
            Assert.Equal(25, player.Armor);
            game.RequestItemPickup(701, out count);
            game.RequestItemPickup(702, out count);
            // The next two pieces would give 75 in total, but armour stops at the avatar's
            // maximum.
            Assert.Equal(player.MaxArmor, player.Armor);
        }

        [Fact]
        public void TheSinglePlayerGameShowsTheWinWhenTheLastBotDies()
        {
            EngineLoop.Reset();
            new GameObject("BotWayPoints");
            new GameObject("ChestSpawnPoints");
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            // The finished-match screen starts hidden. The test checks that it turns active only
            // when the last bot dies.
            var screenRoot = new GameObject("MatchFinishedScreen", typeof(CanvasGroup));
            screenRoot.SetActive(false);
            Func<ITextMeshProUGUIAdapter> label = () =>
                new GameObject("Label", typeof(TMPro.TextMeshProUGUI), typeof(TextMeshProUGUIAdapter)).GetComponent<ITextMeshProUGUIAdapter>();
            ITextMeshProUGUIAdapter message = label();
            var screen = Unbuilt.Make<Client.Game.HUD.MatchFinished.MatchFinishedScreen>("root", screenRoot,
                "canvasGroup", screenRoot.GetComponent<CanvasGroup>(), "messageLabel", message, "placeLabel", label());
            // The bots' manager and the HUD as LoadSceneManagers makes them (the HUD's prefab is not here).
            Unbuilt.Set(game, "<BotManager>k__BackingField", new BotManager(game),
                "<HUD>k__BackingField", Unbuilt.Make<Client.Game.HUD.HUDView>("matchFinishedScreen", screen));
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            game.AvatarManager.SetLocalAvatar(player);
            // Three alive means the local player and the two bots below.
            game.alivePlayersCount = 3;

            // Two bots are made in turn, with the bot id offset and the next id after it.
            for (int id = BotManager.BotAvatarIdOffset; id < BotManager.BotAvatarIdOffset + 2; id++)
            {
                Assert.False(screenRoot.activeSelf);
                AvatarController bot = InMatch(game, id);
                bot.IsBot = true;
                // Each bot's peer id is set to the player's id, and it gets a character
                // controller. It also gets the two hit-collider children that its death code looks
                // for.
                Unbuilt.Set(bot, "<peerId>k__BackingField", player.id,
                    "characterController", bot.character.gameObject.AddComponent<CharacterController>());
                new GameObject("HitCollider").transform.SetParent(bot.character.transform, false);
                new GameObject("HitColliderKnee").transform.SetParent(bot.character.transform, false);
                // The player's finishing blow on the bot (a finished bot leaves no ragdoll, which is not here).
                bot.PlayFinishingDeath(CharacterType.BigGuy, FinishingAnimWeapon.Unique, 1f);
                game.RequestFinishingHit(player.id, bot.id);
                Assert.Equal(AvatarController.State.Dead, bot.CurrentState);
            }

            // Each death lowers the count by one, 3 to 1. When only the player is left, the win
            // screen is shown with the localized win message.
            Assert.Equal(1, game.alivePlayersCount);
            Assert.True(screenRoot.activeSelf);
            Assert.Equal(LocalizationManager.GetLocalizedValue("matchFinishedWin"), message.Text);
        }

        [Fact]
        public void ThePressOfTheRollButtonStartsARollInThatFrame()
        {
            EngineLoop.Reset();
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            game.AvatarManager.SetLocalAvatar(player);
            player.character.center = player.character.transform;
            // The HUD parts that the input reads, built in code (the HUD's prefab is not here).
            Func<Type, Component> part = type => new GameObject(type.Name, typeof(RectTransform), type).GetComponent(type);
            var moveJoystick = (Joystick)part(typeof(Joystick));
            var hud = Unbuilt.Make<Client.Game.HUD.HUDView>("moveJoystick", moveJoystick, "shootJoystick", part(typeof(Joystick)),
                "sprintButton", part(typeof(Client.Game.HUD.SprintButton)), "knifeButton", part(typeof(PressableButton)),
                "dialogAnimation", part(typeof(Animation)), "settings", Unbuilt.Make<Client.Game.HUD.SettingsWindow>("window", new GameObject()),
                "shotProgressIndicator", Unbuilt.Make<Client.Game.HUD.ShotProgressIndicator>("canvasGroup", part(typeof(CanvasGroup))),
                "autoShotProgressImage", part(typeof(UnityEngine.UI.Image)), "consumables", Unbuilt.Make<Client.Game.HUD.Consumables>());
            // The vehicle manager is given an empty list of vehicles, so the input's vehicle
            // checks find none.
            Unbuilt.Set(game, "<HUD>k__BackingField", hud, "<VehicleManager>k__BackingField",
                Unbuilt.Make<Client.Game.Vehicle.VehicleManager>("vehicles", Unbuilt.Fresh));
            var input = Unbuilt.Make<InputManager>("gameManager", game, "moveJoystick", moveJoystick, "consumables", hud.consumables,
                "sprintButtonGroup", part(typeof(CanvasGroup)), "vehicleButtonObject", new GameObject(), "cameraTransform", new GameObject().transform);
            // This button is found by its name, Roll, so the name must match.
            var roll = new GameObject("Roll").AddComponent<ButtonHandler>();
            roll.Name = "Roll";

            // A frame with no button pressed leaves the player on foot.
            input.Update();
            Assert.Equal(AvatarController.State.Foot, player.CurrentState);

            // The pointer's press on the button, then the game's frame.
            roll.SetDownState();
            input.Update();
            Assert.Equal(AvatarController.State.UsingConsumable, player.CurrentState);
            Assert.Equal(game.ItemManager.RollItemId, player.chosenConsumable);
        }

        [Fact]
        public void TheItemSlotsShowTheLocalPlayersItemsAndThePressOfOneAimsItAndItsDisposeDropsIt()
        {
            EngineLoop.Reset();
            new GameObject("BotWayPoints");
            new GameObject("ChestSpawnPoints");
            // The main camera is tagged so that the code that looks for it finds it.
            new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
            int grenade = ItemId("Grenade");
            int medkit = ItemId("Medkit");
            var grenadeIcon = new Sprite();
            // The grenade's icon is registered under the path the slot loads it from, so the test
            // can check the slot shows this exact sprite.
            Resources.AddAssetForTest("Sprites/Items/Consumables/Grenade", grenadeIcon);
            // The prefabs that the HUD's item slots and the input load, with the parts they read.
            Func<string, Transform, Type[], GameObject> part = (name, parent, types) =>
            {
                var obj = new GameObject(name, types);
                obj.transform.SetParent(parent, false);
                return obj;
            };
            Type[] text = { typeof(TMPro.TextMeshProUGUI), typeof(TextMeshProUGUIAdapter) };
            // A slot has an icon, a top icon, circles, a cooldown image and two text labels, one
            // under the cooldown. It also has both the drag handler and the button handler.
            Func<Transform, GameObject> slot = parent =>
            {
                GameObject obj = part("Slot", parent, new[] { typeof(RectTransform), typeof(Client.Game.HUD.Handler), typeof(ButtonHandler) });
                foreach (string image in new[] { "Icon", "IconTop", "SkillCircle", "Circle", "Cooldown" })
                    part(image, obj.transform, new[] { typeof(UnityEngine.UI.Image) });
                part("Text", obj.transform, text);
                part("Text", obj.transform.Find("Cooldown"), text);
                return obj;
            };
            var slots = new GameObject("Consumables");
            foreach (string name in new[] { "AllSlotsTakenObj", "Consumables", "Skills", "Cancel", "Dispose" })
                part(name, slots.transform, Type.EmptyTypes);
            // Two consumable slots are made, then the roll button sits directly under the prefab's
            // root.
            slot(slots.transform.Find("Consumables"));
            slot(slots.transform.Find("Consumables"));
            slot(slots.transform).name = "RollButton";
            // The dispose area sits at x = 100. A slot dragged there and released drops its item.
            slots.transform.Find("Dispose").position = new Vector3(100f, 0f, 0f);
            Resources.AddAssetForTest("Prefabs/UI/HUD/Consumables", slots.transform);
            // These are the zone, rocket zone and circle prefabs, each with a child named model
            // with its own renderer, along with the trajectory line that aiming loads.
            foreach (string name in new[] { "Zone", "RocketZone", "Circle" })
            {
                var prefab = new GameObject(name, typeof(MeshRenderer));
                part("model", prefab.transform, new[] { typeof(MeshRenderer) });
                Resources.AddAssetForTest("Prefabs/" + name, prefab.transform);
            }
            Resources.AddAssetForTest("Prefabs/Trajectory", new GameObject("Trajectory").AddComponent<LineRenderer>());
            var canvas = new GameObject("GameCanvas").AddComponent<Canvas>();
            // The vehicle button and the sprint toggle under Buttons are the first two children of
            // the canvas. The slots' prefab is made as the third child, GetChild(2).
            part("VehicleButton", canvas.transform, new[] { typeof(UnityEngine.UI.Button) });
            part("SprintToggle", part("Buttons", canvas.transform, Type.EmptyTypes).transform, new[] { typeof(CanvasGroup) });

            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            var hud = Unbuilt.Make<Client.Game.HUD.HUDView>("gameManager", game, "canvas", canvas,
                "description", new GameObject().AddComponent<Client.Game.HUD.Description>());
            Unbuilt.Set(hud, "consumables", new Client.Game.HUD.Consumables(hud));
            Unbuilt.Set(game, "<HUD>k__BackingField", hud, "<VehicleManager>k__BackingField",
                Unbuilt.Make<Client.Game.Vehicle.VehicleManager>("vehicles", Unbuilt.Fresh));
            // The chests, then the scene's parts: the HUD given above, the input made with its aim.
            game.Load();
            game.Load();
            Assert.NotNull(game.inputManager);
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            game.AvatarManager.SetLocalAvatar(player);
            // A frame's refresh of the slots, as GameManager.Update runs it before the HUD's update
            // (the rest of the frame needs the scene and the HUD's prefab).
            MethodInfo refresh = typeof(GameManager).GetMethod("UpdateConsumableSlots", BindingFlags.Instance | BindingFlags.NonPublic);
            Action frame = () =>
            {
                refresh.Invoke(game, null);
                hud.consumables.Update();
            };
            // The grenade slot is the first consumable slot and the medkit slot the second. Slots
            // fill in the order the items are picked up.
            Transform grenadeSlot = canvas.transform.GetChild(2).Find("Consumables").GetChild(0);
            Transform medkitSlot = canvas.transform.GetChild(2).Find("Consumables").GetChild(1);

            int count;
            game.LootManager.SetItem(700, grenade, Vector3.zero);
            game.LootManager.SetItem(701, medkit, Vector3.zero);
            // Picking up only the grenade fills just the first slot, with its icon and a count of
            // 1. The second slot stays hidden until the medkit is picked up.
            game.RequestItemPickup(700, out count);
            frame();
            Assert.True(grenadeSlot.gameObject.activeSelf);
            Assert.Same(grenadeIcon, grenadeSlot.Find("Icon").GetComponent<UnityEngine.UI.Image>().sprite);
            Assert.Equal("1", grenadeSlot.Find("Text").GetComponent<TextMeshProUGUIAdapter>().Text);
            Assert.False(medkitSlot.gameObject.activeSelf);
            game.RequestItemPickup(701, out count);
            frame();
            Assert.True(medkitSlot.gameObject.activeSelf);
            Assert.Equal("1", medkitSlot.Find("Text").GetComponent<TextMeshProUGUIAdapter>().Text);

            // The press of the grenade's slot aims the grenade; dragged onto the dispose area and
            // released, it is dropped.
            Func<float, UnityEngine.EventSystems.PointerEventData> pointer = x =>
                new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(x, 0f) };
            var handler = grenadeSlot.GetComponent<Client.Game.HUD.Handler>();
            // Pressing the slot makes the grenade the chosen consumable and switches the weapon
            // type to consumable, which is the aiming state.
            handler.OnPointerDown(pointer(0f));
            Assert.Equal(grenade, player.chosenConsumable);
            Assert.Equal(AvatarController.WeaponType.Consumable, player.CurWeaponType);
            // Dragging to x = 100 and releasing there, over the dispose area, drops the grenade.
            // It leaves the inventory and lands as the first loot of the local client, at id
            // client × 500.
            handler.OnDrag(pointer(100f));
            handler.OnPointerUp(pointer(100f));
            Assert.False(player.Inventory.ContainsKey(grenade));
            Assert.Equal(grenade, game.LootManager.GetLootInstance(game.LocalClientId * 500).itemId);
            // After the refresh the grenade's slot hides. The medkit's slot is still shown.
            frame();
            Assert.False(grenadeSlot.gameObject.activeSelf);
            Assert.True(medkitSlot.gameObject.activeSelf);
        }

        [Fact]
        public void APassiveItemShowsInItsSkillSlotWhileTheLocalPlayerHasItAndAgainOnceItIsBack()
        {
            EngineLoop.Reset();
            // The prefab of the HUD's item slots with one skill slot and the roll button.
            var slots = new GameObject("Consumables");
            foreach (string name in new[] { "AllSlotsTakenObj", "Consumables", "Skills", "Cancel", "Dispose" })
                new GameObject(name).transform.SetParent(slots.transform, false);
            // One slot goes under Skills and a second, named RollButton, goes directly under the
            // root.
            foreach (Transform parent in new[] { slots.transform.Find("Skills"), slots.transform })
            {
                var slot = new GameObject(parent == slots.transform ? "RollButton" : "Slot",
                    typeof(RectTransform), typeof(Client.Game.HUD.Handler), typeof(ButtonHandler));
                slot.transform.SetParent(parent, false);
                foreach (string image in new[] { "Icon", "SkillCircle", "Circle", "Cooldown" })
                    new GameObject(image, typeof(UnityEngine.UI.Image)).transform.SetParent(slot.transform, false);
                foreach (Transform textParent in new[] { slot.transform, slot.transform.Find("Cooldown") })
                    new GameObject("Text", typeof(TMPro.TextMeshProUGUI), typeof(TextMeshProUGUIAdapter)).transform.SetParent(textParent, false);
            }
            Resources.AddAssetForTest("Prefabs/UI/HUD/Consumables", slots.transform);
            var canvas = new GameObject("GameCanvas").AddComponent<Canvas>();
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            var hud = Unbuilt.Make<Client.Game.HUD.HUDView>("gameManager", game, "canvas", canvas);
            Unbuilt.Set(hud, "consumables", new Client.Game.HUD.Consumables(hud));
            Unbuilt.Set(game, "<HUD>k__BackingField", hud);
            AvatarController player = InMatch(game, SinglePlayerGameManger.LocalPlayerId);
            game.AvatarManager.SetLocalAvatar(player);
            MethodInfo refresh = typeof(GameManager).GetMethod("UpdateConsumableSlots", BindingFlags.Instance | BindingFlags.NonPublic);
            // The slots' prefab is made as the canvas's only child, so GetChild(0) reaches it.
            Transform skillSlot = canvas.transform.GetChild(0).Find("Skills").GetChild(0);
            int medic = ItemId("Medic");

            // The passive item is given, taken away and given back. The slot's visibility and its
            // icon follow the inventory on each refresh.
            foreach (bool has in new[] { true, false, true })
            {
                if (has)
                    player.Inventory[medic] = 1;
                else
                    player.Inventory.Remove(medic);
                // A frame's refresh of the slots, then the HUD's update of them.
                refresh.Invoke(game, null);
                hud.consumables.Update();
                Assert.Equal(has, skillSlot.gameObject.activeSelf);
                Assert.Equal(has, skillSlot.Find("Icon").GetComponent<UnityEngine.UI.Image>().enabled);
            }
        }

        [Fact]
        public void AnAvatarWhoseActiveSetHasEmptySlotsSpawnsWithTheSkillItHolds()
        {
            EngineLoop.Reset();
            // A blank Scout prefab with the parts that the avatar's constructor finds, and the
            // prefabs that it makes beside it.
            var prefab = new GameObject("Scout", typeof(UnityEngine.AI.NavMeshAgent), typeof(CharacterAnimatorFacade)).AddComponent<Character>();
            foreach (string name in new[] { "HitCollider", "HitColliderKnee", "LaserHitCollider" })
                new GameObject(name).transform.SetParent(prefab.transform, false);
            // This one chained assignment points all three attachment points at the prefab's root.
            prefab.weapon = prefab.weaponBagOnBackLeft = prefab.weaponBagOnBackRight = prefab.transform;
            Resources.AddAssetForTest("Prefabs/Characters/Scout", prefab);
            // The visibility checker and the stealth-zone sounds are registered because the
            // avatar's constructor makes them beside the character.
            Resources.AddAssetForTest("Prefabs/CharacterVisibilityChecker", new GameObject("Checker").AddComponent<VisibleBehaviour>());
            foreach (string sound in new[] { "Invisible/Enter", "Invisible/Exit", "NonInvisible/Enter" })
                Resources.AddAssetForTest("Prefabs/Audio/Game/Environment/StealthZone/" + sound, new GameObject(sound, typeof(AudioSource)));
            var game = Loaded(new SinglePlayerGameManger(GameManager.GameMode.Tutorial));
            int turret = ItemId("Turret");
            var activeSkills = new SkillSet();
            // Only set slot 1 holds a skill, the turret. The other slots of the active set stay
            // empty.
            activeSkills.SetSkill(1, new Skill("skill_Turret", "Turret", SkillType.Active, turret));

            // The avatar is added under id 7 with the local peer id, the Scout type, the active
            // set and an empty passive set.
            AvatarController avatar = game.AvatarManager.AddAvatar(7, SinglePlayerGameManger.LocalPlayerId, CharacterType.Scout,
                activeSkills, new SkillSet());
            Assert.Same(avatar, game.AvatarManager.GetAvatar(7));
            // The skill in slot 1 becomes one turret in the inventory, so the empty slots do not
            // stop the held skill from being granted.
            Assert.Equal(1, avatar.Inventory[turret]);
        }
    }
}
