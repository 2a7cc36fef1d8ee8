/*
 * Runs the client-side chest lifecycle. It builds cumulative item-drop tables per rarity from the
 * item settings, and it spawns chests either at random scene spawn points (ResetChests) or as
 * player drops that carry weapons (AddChest). Each Update fades every chest by fog-of-war
 * visibility and advances opening progress on one chest within reach of the local avatar while the
 * avatar stays still. When progress reaches 1, it requests the open, drops the items, raises
 * OnLocalPlayerOpenChest and moves the chest from chests to openChests, where it keeps fading but
 * can no longer be opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Chest
{
    class ChestManager
    {
        private class ChestDropInfo
        {
            /// <summary>
            /// Cumulative upper bound within one rarity's list, not this item's own chance.
            /// </summary>
            public float probability;
            public int itemId;
        }

        /// <summary>
        /// Weapon ids released by a player-dropped chest; a negative id means no weapon.
        /// </summary>
        private class PlayerChestDropInfo
        {
            public int weapon1;
            public int weapon2;
        }

        /// <summary>
        /// Unopened chests keyed by id; only these are candidates for opening.
        /// </summary>
        internal readonly Dictionary<int, Chest> chests = new Dictionary<int, Chest>();

        /// <summary>
        /// Opened chests stay here so their fade keeps running; no code here removes them.
        /// </summary>
        internal readonly List<Chest> openChests = new List<Chest>();

        internal readonly GameManager gameManager;

        /// <summary>
        /// Chest whose progress advances this frame; cleared at the start of each Update and reset
        /// to zero progress when it is replaced.
        /// </summary>
        private Chest nearestAvailableForOpenChest;

        private Dictionary<Rarity, List<ChestDropInfo>> chestDropInfo = new Dictionary<Rarity, List<ChestDropInfo>>();
        private Dictionary<int, PlayerChestDropInfo> playerChestInfo = new Dictionary<int, PlayerChestDropInfo>();
        /// <summary>
        /// Avatar position from the last frame in which a chest was in reach, used to judge whether
        /// the player stood still.
        /// </summary>
        private Vector3 lastPlayerPos;
        private int chestDropInstanceIndex;

        internal event OpenChestAction OnLocalPlayerOpenChest;

        /// <summary>
        /// For each item index i, every drop setting appends an entry to its rarity's list with the
        /// running total of chances. For example, chances 0.2, 0.5 and 0.3 for one rarity give
        /// bounds 0.2, 0.7 and 1.0.
        /// </summary>
        internal ChestManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
            for (var i = 0; i < Settings.Instance.itemSettings.Items.Length; i++)
            {
                var itemInfo = Settings.Instance.itemSettings.Items[i];
                foreach (var settings in itemInfo.chestDropSettings)
                {
                    if (!this.chestDropInfo.ContainsKey(settings.rarity))
                        this.chestDropInfo[settings.rarity] = new List<ChestDropInfo>(32);
                    var dropInfo = new ChestDropInfo
                    {
                        itemId = i,
                        probability = settings.chance
                    };
                    if (this.chestDropInfo[settings.rarity].Count > 0)
                        dropInfo.probability += this.chestDropInfo[settings.rarity].Last().probability;
                    this.chestDropInfo[settings.rarity].Add(dropInfo);
                }
            }
        }

        internal void OpenChest(int id)
        {
            RemoveChest(id);
        }

        /// <summary>
        /// With a negative id, the id is LocalAvatarId * 100 plus a local counter, so the third
        /// drop of avatar 3 gets 302. An explicit id that already exists returns -1 and creates
        /// nothing.
        /// </summary>
        internal int AddChest(Rarity rarity, Vector3 pos, int weapon1, int weapon2, int id = -1)
        {
            if (id < 0)
                id = gameManager.AvatarManager.LocalAvatarId * 100 + chestDropInstanceIndex++;
            else if (chests.ContainsKey(id))
                return -1;
            CreateChest(id, rarity, pos, Quaternion.identity);
            playerChestInfo[id] = new PlayerChestDropInfo
            {
                weapon1 = weapon1,
                weapon2 = weapon2
            };
            return id;
        }

        internal void Update()
        {
            // Neither fading nor opening happens outside Normal and SoundTest modes.
            if (gameManager.gameMode != GameManager.GameMode.Normal
                && gameManager.gameMode != GameManager.GameMode.SoundTest) return;
            var localAvatar = gameManager.AvatarManager.LocalAvatar;
            var oldNearestChest = nearestAvailableForOpenChest;
            nearestAvailableForOpenChest = null;
            // Opened chests only fade; they are never opening candidates.
            for (var i = openChests.Count - 1; i >= 0; i--)
            {
                var chest = openChests[i];
                if (!chest.visibleBehaviour.IsVisible) continue;
                // Fog is sampled 0.4 above the chest once every 10 frames. Staggering by index
                // spreads these checks so about a tenth of the chests are tested each frame.
                if (Time.frameCount % 10 == i % 10)
                    chest.lastVisible = gameManager.FogOfWarManager.PointIsVisible(chest.chestBox.transform.position +
                        new Vector3(0, 0.4f, 0));

                // Moves at most 3 units per second toward 1 (visible) or 0 (hidden), so a full
                // fade takes about a third of a second; at 60 fps each step is 0.05.
                var newTransparencyValue = Mathf.MoveTowards(chest.transparency, chest.lastVisible ? 1 : 0,
                    Time.deltaTime * 3);

                // An unchanged value skips all material work.
                if (newTransparencyValue == chest.transparency) continue;
                // Reaching 1 restores opaque mode. Reaching exactly 0 makes no material call, so
                // the materials keep the last opacity written on the way down.
                if (newTransparencyValue == 1)
                {
                    foreach (var material in chest.materials)
                        TransparencyManager.MakeOpaque(material);
                }
                else if (newTransparencyValue != 0)
                {
                    // Leaving either end of the range switches the materials to transparent mode
                    // before opacity is set.
                    if (chest.transparency == 0)
                        foreach (var material in chest.materials)
                            TransparencyManager.MakeTransparent(material);
                    else
                    {
                        if (chest.transparency == 1)
                            foreach (var material in chest.materials)
                                TransparencyManager.MakeTransparent(material);
                    }

                    foreach (var material in chest.materials)
                        TransparencyManager.SetOpacity(material, newTransparencyValue);
                }

                chest.transparency = newTransparencyValue;
            }

            // Same fade for unopened chests, staggered by chest id instead of list index, followed
            // by the reach test.
            foreach (var chest in chests.Values)
            {
                if (chest.visibleBehaviour.IsVisible)
                {
                    if (Time.frameCount % 10 == chest.id % 10)
                        chest.lastVisible = gameManager.FogOfWarManager.PointIsVisible(chest.chestBox.transform.position +
                            new Vector3(0, 0.4f, 0));

                    var newTransparencyValue = Mathf.MoveTowards(chest.transparency, chest.lastVisible ? 1 : 0,
                        Time.deltaTime * 3);

                    if (newTransparencyValue != chest.transparency)
                    {
                        if (newTransparencyValue == 1)
                            foreach (var material in chest.materials)
                                TransparencyManager.MakeOpaque(material);
                        else if (newTransparencyValue != 0)
                        {
                            if (chest.transparency == 0)
                                foreach (var material in chest.materials)
                                    TransparencyManager.MakeTransparent(material);
                            else if (chest.transparency == 1)
                            {
                                foreach (var material in chest.materials)
                                    TransparencyManager.MakeTransparent(material);
                            }

                            foreach (var material in chest.materials)
                                TransparencyManager.SetOpacity(material, newTransparencyValue);
                        }

                        chest.transparency = newTransparencyValue;
                    }
                }

                if (localAvatar != null)
                {
                    // Squared distances avoid a square root. The candidate becomes the last chest
                    // within openDistance in dictionary order, not necessarily the closest; an
                    // earlier pick from this frame has its progress reset.
                    if ((localAvatar.character.transform.position - chest.chestBox.transform.position).sqrMagnitude <
                        Settings.Instance.chestLootSettings.openDistance *
                        Settings.Instance.chestLootSettings.openDistance)
                    {
                        if (nearestAvailableForOpenChest != null && nearestAvailableForOpenChest != chest)
                            nearestAvailableForOpenChest.OpenProgress = 0;
                        nearestAvailableForOpenChest = chest;
                    }
                }
                else
                    nearestAvailableForOpenChest = null;
            }

            // Walking away from, or switching, the candidate discards its progress.
            if (oldNearestChest != null && oldNearestChest != nearestAvailableForOpenChest) oldNearestChest.OpenProgress = 0;
            
            if (localAvatar != null && nearestAvailableForOpenChest != null)
            {
                var pos = localAvatar.character.transform.position;
                // Compares the distance moved since the previous sampled frame, not scaled by
                // deltaTime, against maxMoveSpeedForOpen. Moving too far resets progress to zero.
                if ((pos - lastPlayerPos).sqrMagnitude <
                    Settings.Instance.chestLootSettings.maxMoveSpeedForOpen *
                    Settings.Instance.chestLootSettings.maxMoveSpeedForOpen)
                {
                    // Standing still fills progress in about openTime seconds; openTime 2 at 60
                    // fps takes 120 frames.
                    nearestAvailableForOpenChest.OpenProgress += Time.deltaTime /
                                                                 Settings.Instance.chestLootSettings.openTime;
                    if (nearestAvailableForOpenChest.OpenProgress >= 1)
                    {
                        // Items must be dropped before RemoveChest. DropChestItems reads
                        // playerChestInfo and the chest's isBad flag from chests, and RemoveChest
                        // clears both.
                        gameManager.RequestChestOpen(nearestAvailableForOpenChest.id);
                        DropChestItems(nearestAvailableForOpenChest.id, nearestAvailableForOpenChest.rarity,
                            nearestAvailableForOpenChest.chestBox.transform.position);
                        OnLocalPlayerOpenChest?.Invoke(nearestAvailableForOpenChest.rarity, nearestAvailableForOpenChest.isBad);
                        RemoveChest(nearestAvailableForOpenChest.id);

                        nearestAvailableForOpenChest = null;
                    }
                }
                else
                    nearestAvailableForOpenChest.OpenProgress = 0;

                lastPlayerPos = pos;
            }
        }

        /// <summary>
        /// Same open sequence without progress or the event. The Dictionary indexer throws
        /// KeyNotFoundException if the id is not among the unopened chests.
        /// </summary>
        internal void UnpackChest(int id)
        {
            var chest = chests[id];
            gameManager.RequestChestOpen(id);
            DropChestItems(id, chest.rarity, chest.chestBox.transform.position);
            RemoveChest(id);
        }

        internal void ResetChests()
        {
            // Spawn points are the children of the scene object named ChestSpawnPoints.
            var spawnPoints = GameObject.Find("ChestSpawnPoints").transform;
            var pointsLength = spawnPoints.childCount;
            var spawnPointsTrans = new List<Transform>(pointsLength);
            for (var i = 0; i < pointsLength; i++)
            {
                spawnPointsTrans.Add(spawnPoints.GetChild(i));
            }

            // Easy mode fills every point; otherwise the count is floor(pointAmount * points). For
            // example, 40 points with pointAmount 0.25 give 10 chests, and badChestAmount 0.2 then
            // allows at most 2 bad chests.
            var amount = Mathf.FloorToInt((gameManager.IsEasyMode ? 1f : Settings.Instance.chestLootSettings.pointAmount) * pointsLength);
            amount = Mathf.Clamp(amount, 0, pointsLength);
            var badChestAmount = Mathf.FloorToInt(amount * Settings.Instance.chestLootSettings.badChestAmount);

            var chestsProbabilities = new List<float>(50);
            var probability = 0f;

            // Easy mode uses a fixed cumulative table giving rarities 0, 1 and 2 chances of 45%,
            // 35% and 20%, with no bad chests.
            if (gameManager.IsEasyMode)
            {
                badChestAmount = 0;
                probability = 1;
                chestsProbabilities.Add(45 / 100f);
                chestsProbabilities.Add(80 / 100f);
                chestsProbabilities.Add(100 / 100f);
            }
            else
            {
                // The running total is kept in probability, so the settings need not sum to 1. The
                // list position is later cast to Rarity, so the order of chestSettings decides
                // each rarity.
                for (var i = 0; i < Settings.Instance.chestLootSettings.chestSettings.Length; i++)
                {
                    var chestType = Settings.Instance.chestLootSettings.chestSettings[i];
                    probability += chestType.probability;
                    chestsProbabilities.Add(probability);
                }
            }
            
            var chestIndex = 1;
            while (amount-- > 0)
            {
                var index = gameManager.random.NextInt(0, spawnPointsTrans.Count);
                var spawnPoint = spawnPointsTrans[index];
                // Removing the chosen point ensures no two chests share a spawn point.
                spawnPointsTrans.RemoveAt(index);
                var currentProbability = gameManager.random.NextFloat() * probability;
                var chestType = -1;
                for (var ii = 0; ii < chestsProbabilities.Count; ii++)
                {
                    // The first bound above the scaled draw picks the type; if none exceeds it,
                    // chestType stays -1 and is cast as is.
                    if (currentProbability < chestsProbabilities[ii])
                    {
                        chestType = ii;
                        break;
                    }
                }

                // Each chest is bad with chance badChestAmount while the quota lasts, so there may
                // be fewer bad chests than the quota.
                var isBad = badChestAmount > 0 &&
                      gameManager.random.NextFloat() <= Settings.Instance.chestLootSettings.badChestAmount;
                if (isBad)
                    badChestAmount--;

                // Scene chests get sequential ids starting at 1.
                CreateChest(chestIndex++,
                    (Rarity)chestType, spawnPoint.position, spawnPoint.rotation, isBad);
            }
        }

        private void CreateChest(int id, Rarity rarity, Vector3 pos, Quaternion rot, bool isBad = false)
        {
            chests[id] = new Chest(id, rarity, pos, rot, isBad);
        }

        /// <summary>
        /// The opened chest's GameObject stays in the scene with its open animation playing. Player
        /// weapon info is removed even when the id is not in chests.
        /// </summary>
        private void RemoveChest(int id)
        {
            if (chests.ContainsKey(id))
            {
                var chest = chests[id];
                chests[id].Open();
                chests.Remove(id);
                openChests.Add(chest);
            }

            if (playerChestInfo.ContainsKey(id)) playerChestInfo.Remove(id);

        }

        /// <summary>
        /// Everything drops 0.1 above the given point, in this order: the player weapons, a mine if
        /// the chest is still unopened and bad, then a random number of table items.
        /// </summary>
        internal void DropChestItems(int id, Rarity rarity, Vector3 pos)
        {
            pos.y += 0.1f;
            if (playerChestInfo.ContainsKey(id))
            {
                var info = playerChestInfo[id];
                if (info.weapon1 >= 0) gameManager.RequestItemDrop(info.weapon1, pos, true);
                if (info.weapon2 >= 0) gameManager.RequestItemDrop(info.weapon2, pos, true);
            }

            if (chests.ContainsKey(id) && chests[id].isBad)
                gameManager.mineManager.SetMine(pos, gameManager.ItemManager.ChestMineItemId, -4);

            // An unknown rarity logs an error and returns, after any weapons and mine were already
            // dropped.
            if (!chestDropInfo.ContainsKey(rarity))
            {
                Debug.LogError("No items can drop from " + rarity + " chest!");
                return;
            }

            var dropInfo = chestDropInfo[rarity];
            var chestSettings = Settings.Instance.chestLootSettings.chestSettings.FirstOrDefault(c => c.rarity == rarity);
            // The integer Random.Range excludes its maximum, hence the +1 to make maxAmount
            // reachable.
            var itemCount = UnityEngine.Random.Range(chestSettings.minAmount, chestSettings.maxAmount + 1);
            while (itemCount-- > 0)
            {
                // The float Random.Range includes both ends. With bounds 0.2, 0.7 and 1.0, a draw
                // of 0.65 picks the second item; a draw equal to the total matches no bound and
                // leaves itemId at -1.
                var probability = UnityEngine.Random.Range(0, dropInfo.Last().probability);

                var itemId = -1;
                for (var i = 0; i < dropInfo.Count; i++)
                {
                    if (probability < dropInfo[i].probability)
                    {
                        itemId = dropInfo[i].itemId;
                        break;
                    }
                }

                gameManager.RequestItemDrop(itemId, pos, true);
            }
        }
    }
}
