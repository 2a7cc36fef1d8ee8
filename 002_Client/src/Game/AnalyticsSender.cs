/*
 * Collects the local player's match statistics and turns them into named analytics events sent
 * through the game network. Most events carry the lobby's played match count. The Add methods bump
 * counters, which are reported in bulk. Each Update call checks zone crossings and, once game time
 * passes the next 15-second mark, sends three game-state events, while SendMatchFinished reports
 * the totals once. Kills are paired from two calls, SetLastHitWeaponId and AddKill, which may
 * arrive in either order, through a dictionary keyed by victim id. Match end likewise waits for
 * both a place and a killer weapon id, unless the reason is Top1 or ExitMenu.
 */
using Client.Analytics;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.Network.Game;
using Client.Network.Lobby;
using System.Collections.Generic;
using UnityEngine;
using Client.Game.Zone;

namespace Client.Game
{
    /// <summary>
    /// Holds per-match state; nothing in this class resets the totals or the sent flag, so one
    /// instance covers one match.
    /// </summary>
    class AnalyticsSender
    {
        /// <summary>
        /// Seconds of game time between game-state batches, and also the bucket size for the
        /// reported gameTime, so a GameTime of 31 reports 2.
        /// </summary>
        private const float sendInterval = 15;
        private float takenDamage;
        private float inflictedDamage;
        /// <summary>
        /// Unlike the other totals, Update zeroes this after each batch, so it holds the damage
        /// dealt since the previous batch.
        /// </summary>
        private float lastInflictedDamage;
        private float pickedUpItems;
        private float restoredHealth;
        private float pickedUpWeapons;
        private float pickedUpConsumables;
        private float disconnectTime;

        private int localPlayerKnee;
        private int localPlayerStandup;
        private int botKneeByLocalPlayer;
        /// <summary>
        /// Starts at 0, and playerZoneOnLastFrame starts at Safe; together they are the baseline,
        /// so the first ZoneCrossed is sent only when the type or index differs from Safe and 0.
        /// </summary>
        private int lastCrossedZoneIndex;
        /// <summary>
        /// Public and not updated inside this class; it is only read into the game-state and
        /// match-finished reports.
        /// </summary>
        public float distanceTraveled;
        /// <summary>
        /// Copied from LocalClient.kills in SetMatchFinished, whereas playerKills counts only the
        /// non-bot kills passed through SendPlayerKill.
        /// </summary>
        private int kills;
        private int playerKills;
        /// <summary>
        /// The first batch goes out once GameTime exceeds 15.
        /// </summary>
        private float nextSendTime = sendInterval;

        private ZoneType playerZoneOnLastFrame = ZoneType.Safe;

        /// <summary>
        /// -1 means SetMatchFinished has not run yet; for killerWeaponId, -1 means no killer weapon
        /// is known yet.
        /// </summary>
        private int place = -1;
        private int killerWeaponId = -1;
        /// <summary>
        /// Per victim id, holds either the last-hit weapon id from SetLastHitWeaponId or a marker
        /// from AddKill: -100 for a bot kill, -200 for a player kill. The entry is removed once
        /// both halves have arrived and PlayersKill is sent.
        /// </summary>
        Dictionary<int, int> killedByLocalPlayer = new Dictionary<int, int>();

        private readonly MultiplayerGameManager multiplayerGameManager;
        private readonly ILobbyNetwork lobbyNetwork;
        private readonly IGameNetwork gameNetwork;

        public AnalyticsSender(
            MultiplayerGameManager multiplayerGameManager,
            ILobbyNetwork lobbyNetwork,
            IGameNetwork gameNetwork
        )
        {
            this.multiplayerGameManager = multiplayerGameManager;
            this.lobbyNetwork = lobbyNetwork;
            this.gameNetwork = gameNetwork;
        }

        public void KnifeButtonPressed()
        {
            var data = new AnalyticsData("KnifeButtonToggle")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount);
            gameNetwork.SendAnalyticsEvent(data);
        }

        /// <summary>
        /// Besides counting, sends one PlayersLooted event per call, naming the item through
        /// GetItemName.
        /// </summary>
        public void AddPickedUpLoot(int itemId)
        {
            pickedUpItems++;
            string itemName = GetItemName(itemId);

            var data = new AnalyticsData("PlayersLooted")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                .AddParam("item", itemName);
            gameNetwork.SendAnalyticsEvent(data);
        }

        public void AddPickedUpWeapon()
        {
            pickedUpWeapons++;
        }

        public void AddPickedUpConsumable()
        {
            pickedUpConsumables++;
        }

        /// <summary>
        /// Adds to both the match total and the per-batch figure that Update resets.
        /// </summary>
        public void AddInflictedDamage(float damage)
        {
            inflictedDamage += damage;
            lastInflictedDamage += damage;
        }

        public void AddRestoredDamage(float amount)
        {
            restoredHealth += amount;
        }

        public void AddTakenDamage(float damage)
        {
            takenDamage += damage;
        }

        public void AddLocalPlayerKnee()
        {
            localPlayerKnee++;
        }

        public void LocalPlayerStandup()
        {
            localPlayerStandup++;
        }

        public void AddDisconnectTime(float time)
        {
            disconnectTime += time;
        }

        /// <summary>
        /// Show and hide are separate events, and only the hide event carries totalTime as the
        /// duration.
        /// </summary>
        public void DisconnectWindowStateChange(bool isOpen, int windowIndex, float totalTime)
        {
            if (isOpen)
            {
                var data = new AnalyticsData("DisconnectWindowShow")
                    .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                    .AddParam("windowIndex", windowIndex);
                gameNetwork.SendAnalyticsEvent(data);
            }
            else
            {
                var data = new AnalyticsData("DisconnectWindowHide")
                    .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                    .AddParam("windowIndex", windowIndex)
                    .AddParam("disconnectDuration", totalTime);
                gameNetwork.SendAnalyticsEvent(data);
            }
        }

        /// <summary>
        /// gameTime is bucketed by sendInterval like the game-state events, so a GameTime of 44
        /// gives 2; isBot is always true here.
        /// </summary>
        public void AddBotKneeByLocalPlayer(int weaponId)
        {
            botKneeByLocalPlayer++;

            var data = new AnalyticsData("BotKneeByLocalPlayer")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                .AddParam("gameTime", (int) (multiplayerGameManager.GameTime / sendInterval))
                .AddParam("sessionNum", lobbyNetwork.SessionNum)
                .AddParam("isBot", true)
                .AddParam("weaponId", weaponId);
            gameNetwork.SendAnalyticsEvent(data);
        }

        /// <summary>
        /// If a weapon id is already stored (above -1, or the finishing weapon id), the kill is
        /// sent with it and the entry removed; otherwise a marker is stored until the weapon id
        /// arrives. Example: SetLastHitWeaponId(7, 12) then AddKill(7, true) sends a botKill with
        /// weapon 12.
        /// </summary>
        public void AddKill(int victimId, bool isBot)
        {
            if (killedByLocalPlayer.TryGetValue(victimId, out var weaponId) &&
                (weaponId > -1 || weaponId == GameManager.FinishingWeaponId))
            {
                SendPlayerKill(weaponId, isBot);
                killedByLocalPlayer.Remove(victimId);
            }
            else
            {
                // A second AddKill for the same victim before any weapon id arrives overwrites the
                // marker, so only the latest bot flag counts.
                killedByLocalPlayer[victimId] = isBot ? -100 : -200;
            }
        }

        /// <summary>
        /// Sends at once when AddKill already stored a marker, taking isBot from it: AddKill(7,
        /// false) then SetLastHitWeaponId(7, 12) sends a playerKill with weapon 12. Otherwise the
        /// new id replaces any earlier one, so the last hit before the kill wins.
        /// </summary>
        public void SetLastHitWeaponId(int victimId, int weaponId)
        {
            if (killedByLocalPlayer.TryGetValue(victimId, out var previousLastHitWeaponId) &&
                (previousLastHitWeaponId == -100 || previousLastHitWeaponId == -200))
            {
                SendPlayerKill(weaponId, previousLastHitWeaponId == -100);
                killedByLocalPlayer.Remove(victimId);
            }
            else
            {
                killedByLocalPlayer[victimId] = weaponId;
            }
        }

        public void SendUseConsumable(ConsumableItemData consumable)
        {
            // Consumables flagged as Skill are reported under a separate event name.
            var data = new AnalyticsData(consumable.Skill ? "PlayersUseSkill" : "PlayersUseLoot")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                .AddParam("name", consumable.name);
            gameNetwork.SendAnalyticsEvent(data);
        }

        /// <summary>
        /// The batch below runs at most once per call. If GameTime is several intervals ahead, each
        /// following call sends one more batch until nextSendTime catches up.
        /// </summary>
        public void Update()
        {
            CheckZoneCrossed();

            var time = multiplayerGameManager.GameTime;
            // The comparison is strictly greater, so at exactly 15.0 nothing is sent yet.
            if (time <= nextSendTime)
            {
                return;
            }

            if (gameNetwork == null)
            {
                Debug.LogWarning("gameNetwork == null!");
                return;
            }

            var localClient = multiplayerGameManager.LocalClient;
            if (localClient == null)
            {
                Debug.LogWarning("localClient == null");
                return;
            }

            // Advanced only after the null checks pass, so a missing network or client retries on
            // the next call instead of losing the batch.
            nextSendTime += sendInterval;

            var data = new AnalyticsData("PlayersGameState")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                .AddParam("kills", localClient.kills)
                .AddParam("characterType", localClient.characterType)
                .AddParam("gameTime", (int) (time / sendInterval))
                .AddParam("inflictedDamage", inflictedDamage)
                .AddParam("distanceTraveled", distanceTraveled)
                .AddParam("pickedUpWeapons", pickedUpWeapons)
                .AddParam("pickedUpConsumables", pickedUpConsumables);
            gameNetwork.SendAnalyticsEvent(data);

            // ping is Latency times 1000, truncated to an int, so 0.0837 gives 83.
            data = new AnalyticsData("PlayersGameState2")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                .AddParam("pickedUpItems", pickedUpItems)
                .AddParam("localPlayerKnee", localPlayerKnee)
                .AddParam("botKneeByLocalPlayer", botKneeByLocalPlayer)
                .AddParam("disconnectTime", disconnectTime)
                .AddParam("fps", multiplayerGameManager.AverageFpsInLast15Sec)
                .AddParam("ping", (int) (multiplayerGameManager.Latency * 1000))
                .AddParam("lastInflictedDamage", lastInflictedDamage);
            gameNetwork.SendAnalyticsEvent(data);

            var localAvatar = multiplayerGameManager.AvatarManager.LocalAvatar;
            // PlayersGameState3 carries no playedMatchCount.
            data = new AnalyticsData("PlayersGameState3")
                .AddParam("localPlayerStandup", localPlayerStandup);
            // Health and armor are reported as -1 when there is no local avatar.
            if (localAvatar == null)
            {
                data.AddParam("health", -1);
                data.AddParam("armor", -1);
            }
            else
            {
                data.AddParam("health", localAvatar.Health);
                data.AddParam("armor", localAvatar.Armor);
            }

            gameNetwork.SendAnalyticsEvent(data);

            lastInflictedDamage = 0;
        }

        private void SendZoneCrossed(ZoneType zoneType, int index)
        {
            // Unlike the batch events, gameTime here is the raw GameTime, not bucketed.
            var data = new AnalyticsData("ZoneCrossed")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                .AddParam("gameTime", multiplayerGameManager.GameTime)
                .AddParam("zoneIndex", index)
                .AddParam("zoneType", zoneType.ToString());
            gameNetwork.SendAnalyticsEvent(data);
        }

        /// <summary>
        /// Sends ZoneCrossed when the local player's zone type or the current zone index changes.
        /// Nothing is sent while dead or without an avatar, and the stored state is left unchanged
        /// then, so a change during that time is reported once the player is back.
        /// </summary>
        void CheckZoneCrossed()
        {
            var localAvatar = multiplayerGameManager.AvatarManager.LocalAvatar;
            if (localAvatar == null)
            {
                return;
            }

            ZoneType zoneType = multiplayerGameManager.ZoneInfoProcessor.GetLocalPlayerZoneType();
            // GetZoneInfo(0) is the zone info now (time offset 0); its index changing counts as a
            // crossing even if the player's zone type did not change.
            int zoneIndex = multiplayerGameManager.ZoneInfoProcessor.GetZoneInfo(0).index;

            // && binds tighter than ||, so this returns when nothing changed or whenever the
            // avatar is dead.
            if (playerZoneOnLastFrame == zoneType && lastCrossedZoneIndex == zoneIndex ||
                localAvatar.CurrentState == AvatarController.State.Dead)
            {
                return;
            }

            playerZoneOnLastFrame = zoneType;
            lastCrossedZoneIndex = zoneIndex;

            SendZoneCrossed(zoneType, zoneIndex);
        }

        /// <summary>
        /// Whichever of this and SetMatchFinished comes second sends MatchFinished, and
        /// matchFinishedSent prevents a repeat.
        /// </summary>
        public void SetKillerWeaponId(int id)
        {
            killerWeaponId = id;
            if (place != -1)
            {
                SendMatchFinished();
            }
        }

        /// <summary>
        /// Top1 and ExitMenu send immediately, so unless SetKillerWeaponId ran earlier, killedBy is
        /// GetItemName of -1. Reads LocalClient.kills, so LocalClient must be set.
        /// </summary>
        public void SetMatchFinished(int place, MatchFinishReason reason)
        {
            this.place = place;
            kills = multiplayerGameManager.LocalClient.kills;
            finishReason = reason;
            if (killerWeaponId != -1 || reason == MatchFinishReason.ExitMenu || reason == MatchFinishReason.Top1)
            {
                SendMatchFinished();
            }
        }

        /// <summary>
        /// Reported through ToString as gameEnd, so renaming a member changes the sent value.
        /// </summary>
        public enum MatchFinishReason
        {
            Top1,
            DeathByBot,
            DeathByPlayer,
            DeathByZone,
            DeathBySuicide,
            DeathByAirdrop,
            FellFromHeight,
            DeathByVehicle,
            DeathByVehicleExplosion,
            ExitMenu,
        }

        private MatchFinishReason finishReason;
        /// <summary>
        /// Set by the first SendMatchFinished and never cleared, so MatchFinished goes out at most
        /// once per instance.
        /// </summary>
        private bool matchFinishedSent;

        public void SendMapOpened()
        {
            var data = new AnalyticsData("GameMapOpened");
            gameNetwork.SendAnalyticsEvent(data);
        }

        public void SendChestOpened(Rarity rarity, bool isBad)
        {
            var data = new AnalyticsData("GameChestOpened")
                .AddParam("rarity", rarity.ToString())
                .AddParam("isBad", isBad);
            gameNetwork.SendAnalyticsEvent(data);
        }

        public void SendBuffReceived(Client.Game.Buffs.BuffType buffType)
        {
            var data = new AnalyticsData("BuffReceived")
                .AddParam("BuffType", buffType.ToString());
            gameNetwork.SendAnalyticsEvent(data);
        }

        /// <summary>
        /// Sends two events, then asks the game network to increment per-user totals.
        /// </summary>
        void SendMatchFinished()
        {
            if (matchFinishedSent)
            {
                return;
            }

            matchFinishedSent = true;

            string itemName = GetItemName(killerWeaponId);

            var data = new AnalyticsData("MatchFinished")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                .AddParam("kills", kills)
                .AddParam("playerKills", playerKills)
                .AddParam("gameTime", multiplayerGameManager.GameTime)
                .AddParam("gameEnd", finishReason.ToString())
                .AddParam("killedBy", itemName)
                .AddParam("place", place);
            gameNetwork.SendAnalyticsEvent(data);

            data = new AnalyticsData("MatchFinished2")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                .AddParam("inflictedDamage", inflictedDamage)
                .AddParam("takenDamage", takenDamage)
                .AddParam("restoredDamage", restoredHealth)
                .AddParam("distanceTraveled", distanceTraveled)
                .AddParam("disconnectTime", disconnectTime);
            gameNetwork.SendAnalyticsEvent(data);

            var userDataToAdd = new Dictionary<string, object>();
            userDataToAdd.Add("killNum", kills);
            // ExitMenu adds neither deathNum nor winNum; otherwise place 1 counts as a win and any
            // other place as a death.
            if (finishReason != MatchFinishReason.ExitMenu)
            {
                if (place != 1)
                {
                    userDataToAdd.Add("deathNum", 1);
                }
                else
                {
                    userDataToAdd.Add("winNum", 1);
                }
            }

            // topEnd is added whenever place equals the configured total player count, whatever
            // the finish reason.
            if (place == Settings.Instance.totalPlayerCount)
            {
                userDataToAdd.Add("topEnd", 1);
            }

            gameNetwork.IncAnalyticsUserData(userDataToAdd);
        }

        /// <summary>
        /// playerKills grows only here, so a kill paired after MatchFinished is sent is not
        /// included in it.
        /// </summary>
        private void SendPlayerKill(int weaponId, bool isBot)
        {
            var killType = isBot ? "botKill" : "playerKill";

            string weaponName = GetItemName(weaponId);

            var data = new AnalyticsData("PlayersKill")
                .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount)
                .AddParam("killType", killType)
                .AddParam("weapon", weaponName);
            gameNetwork.SendAnalyticsEvent(data);

            if (!isBot)
            {
                playerKills++;
            }
        }

        /// <summary>
        /// Resolves an id in three steps: an item from item settings, then a DamageSource member
        /// with that integer value, then the id's digits. Unity's bool test on weapon is false when
        /// no item is returned.
        /// </summary>
        private string GetItemName(int itemId)
        {
            var items = Settings.Instance.itemSettings.Items;
            ItemData weapon = Settings.Instance.itemSettings.GetItem(itemId);
            if (weapon)
            {
                return weapon.name;
            }

            // Walks every DamageSource value in order, so if several members share the id, the
            // first one's name is returned.
            foreach (var damageSource in System.Enum.GetValues(typeof(DamageSource)))
            {
                if ((int) damageSource == itemId)
                {
                    return damageSource.ToString();
                }
            }

            return itemId.ToString();
        }
    }
}
