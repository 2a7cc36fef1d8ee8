/*
 * Runs a networked match on the client. It turns incoming packets into changes to avatars, bots,
 * vehicles, loot, chests, mines, grenades and the death log, and it sends the local avatar's
 * state, the state of locally simulated bots and queued events back out on fixed timers. The
 * packet handlers are registered by a queued loading step, and most of them do nothing until the
 * first Init reply sets IsReady. Sync replies set a server time offset that GameTime and Latency
 * read. Packets that must arrive are sent at once, kept in a list and resent every 0.15 s until
 * their send count runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.Evaluation;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.UI.Behaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Keeps the counters that link packets across frames: the lastReceived fields drop stale or
    /// already applied data, serverPacketNumber tags outgoing requests, and securePackets outlives
    /// single frames. Handlers read fields in exactly the order the matching writers in Update,
    /// SendBotsState and the Request methods write them, so changing a packet layout means changing
    /// both sides.
    /// </summary>
    internal class MultiplayerGameManager : GameManager
    {
        internal class GameInfo
        {
            public List<Vector3> zoneCenters = new List<Vector3>();
        }

        /// <summary>
        /// Pairs a packet that has already been sent once with its remaining resend count; Update
        /// decrements sendCount on every 0.15 s tick and sends the packet again until the count
        /// reaches zero.
        /// </summary>
        private class SecurePacket
        {
            public IOutgoingPacket packet;
            public int sendCount;
        }

        private PlayerNetworkPredictionManager playerNetworkPredictionManager;
        private VehicleNetworkSyncManager vehicleNetworkSyncManager;

        /// <summary>
        /// The network's local player id is the peerId that other packets carry, and SpawnAvatar
        /// also uses it as the avatar id for players.
        /// </summary>
        internal override int LocalClientId { get { return gameNetwork.LocalPlayer; } }
        internal override PlayerInfo[] Clients { get { return gameNetwork.MatchPlayers; } }
        /// <summary>
        /// Returns null when the network, its player list or a matching entry is missing; Update
        /// relies on this to hold back init requests until the local player is listed. The scan
        /// runs from the end, so if two entries share the local peer id the later one is returned.
        /// </summary>
        internal override PlayerInfo LocalClient
        {
            get
            {
                if (gameNetwork == null || gameNetwork.MatchPlayers == null || gameNetwork.MatchPlayers.Length == 0)
                {
                    return null;
                }

                for (int i = gameNetwork.MatchPlayers.Length - 1; i >= 0; i--)
                {
                    if (gameNetwork.MatchPlayers[i].peerId == gameNetwork.LocalPlayer)
                    {
                        return gameNetwork.MatchPlayers[i];
                    }
                }

                return null;
            }
        }

        internal bool InitMessageRecieved { get { return initMessageRecieved; } }
        internal readonly IGameNetwork gameNetwork;
        internal readonly MatchInfo matchInfo;
        /// <summary>
        /// True only when the given id equals the id of the match this manager was created for.
        /// </summary>
        internal bool CheckMatch(string matchId)
        {
            return matchInfo.matchId == matchId;
        }

        /// <summary>
        /// Averages the one-way latency samples stored by OnSync, at most the 16 newest. Example:
        /// after three syncs with 0.04, 0.06 and 0.05 it returns 0.05; after 20 syncs size is
        /// capped at 16 and every slot holds one of the last 16 samples. It returns 0 before the
        /// first sync.
        /// </summary>
        internal float Latency
        {
            get
            {
                int size = Mathf.Min(latencyBufferCounter, LatencyBufferSize);
                if (size == 0)
                {
                    return 0.0f;
                }

                float latency = 0.0f;
                for (int i = 0; i < size; i++)
                {
                    latency += latencyBuffer[i];
                }

                return latency / size;
            }
        }

        /// <summary>
        /// Shared tag written into loot pickup, armor, buff, mine and medkit requests; it starts at
        /// 1 and is post-incremented at each use, so no two tagged requests from this client carry
        /// the same number.
        /// </summary>
        private int serverPacketNumber = 1;
        /// <summary>
        /// Starts at -1 so the first ClientState packet, with an id of 0 or more, is accepted.
        /// </summary>
        private int lastReceivedPacketClient = -1;
        /// <summary>
        /// Doubles as the number of death log entries already handled: OnDeathLog skips that many
        /// entries and then stores the packet number here.
        /// </summary>
        private int lastReceivedPacketDeathLog = -1;
        /// <summary>
        /// Filled from the local player's ClientState record; it stays -1 until then, and
        /// SendBotDeathLog sends nothing while it is negative.
        /// </summary>
        private int lastAcknowledgedBotDeathLog = -1;
        private bool initMessageRecieved = false;
        /// <summary>
        /// Set once a win, loss or suicide screen has been shown, so later death log entries never
        /// show a second result.
        /// </summary>
        private bool localGameOver = false;
        internal bool IsReady { get; private set; }

        /// <summary>
        /// Must stay a power of two, because the write index in OnSync is taken with a bit mask
        /// rather than a modulo.
        /// </summary>
        private const int LatencyBufferSize = 16;
        private const int LatencyBufferMask = LatencyBufferSize - 1;

        /// <summary>
        /// Server time in seconds at the moment of the last sync; 0 means no sync has arrived yet,
        /// and GameTime reports 0 until then.
        /// </summary>
        private float serverTime;
        /// <summary>
        /// Added to Time.timeSinceLevelLoad to turn local time into server time.
        /// </summary>
        private float serverTimeOffset;
        /// <summary>
        /// Compared against Time.time in Update; more than 2 s without a sync reply marks the
        /// manager busy.
        /// </summary>
        private float lastSyncPacketReceiveTime;
        /// <summary>
        /// Highest value GameTime has returned so far.
        /// </summary>
        private float displayedServerTime;
        private int latencyBufferCounter = 0;
        private readonly float[] latencyBuffer = new float[LatencyBufferSize];

        /// <summary>
        /// Returns local level time plus the sync offset. It never decreases, because each result
        /// is at least the previous one.
        /// </summary>
        internal override float GameTime
        {
            get
            {
                if (serverTime == 0.0f)
                {
                    return 0f;
                }
                // A new sync can lower the offset. Max holds the clock still until local time
                // catches up instead of letting it step back. Example: with 40.00 already shown
                // and a new offset giving 39.95, GameTime stays at 40.00 until the sum passes it.
                displayedServerTime = Mathf.Max(displayedServerTime, (Time.timeSinceLevelLoad + serverTimeOffset));
                return displayedServerTime;
            }
        }

        internal bool IsDisconnected { get; set; }

        private AnalyticsSender analyticsSender;

        /// <summary>
        /// Packets waiting for further resends; entries are removed by Update once their count runs
        /// out.
        /// </summary>
        private readonly List<SecurePacket> securePackets = new List<SecurePacket>(64);
        /// <summary>
        /// Deadlines in unscaled time for the resend pass (0.15 s), init requests (1 s), sync
        /// requests (0.5 s) and state packets (0.05 s), all checked in Update.
        /// </summary>
        private float nextSecurePacketTime;
        private float nextInitTime;
        private float nextClockTime;
        private float nextPacketTime;
        /// <summary>
        /// The last consumablesManger.consumeIndex already turned into a medkit packet; it lets
        /// SendConsumables send each healing use only once.
        /// </summary>
        private int consumeIndex;

        /// <summary>
        /// Stores the network and match data and seeds the random generator with the match id.
        /// Everything that needs the loaded scene, such as the prediction managers and the packet
        /// handlers, is deferred to a loading step.
        /// </summary>
        internal MultiplayerGameManager(ILobbyNetwork lobbyNetwork, IGameNetwork gameNetwork, MatchInfo matchInfo) : base(GameMode.Normal)
        {
            this.gameNetwork = gameNetwork;
            this.matchInfo = matchInfo;
            this.IsReady = false;
            // Tutorial matches run in easy mode, which changes where SpawnAvatar puts the local
            // player and what loot it sets up.
            this.IsEasyMode = matchInfo.isTutorial;

            random.SetSeed(matchInfo.matchId);

            // The step runs after the constructor has returned, so the analyticsSender it
            // subscribes is the one assigned at the end of the constructor. Handlers are
            // registered only here, so no packet is handled before the prediction and vehicle sync
            // managers they use exist.
            LoadingSteps.Enqueue(delegate (GameManager gameManager)
            {
                MultiplayerGameManager multiplayerGameManager = (MultiplayerGameManager)gameManager;

                // Created before the handlers below, which call into both managers.
                multiplayerGameManager.playerNetworkPredictionManager = new PlayerNetworkPredictionManager(multiplayerGameManager);
                multiplayerGameManager.vehicleNetworkSyncManager = new VehicleNetworkSyncManager(multiplayerGameManager);

                // Only the disconnect callback is set; the first handler slot is null.
                multiplayerGameManager.gameNetwork.SetPlayersHandlers(null, multiplayerGameManager.OnPlayerDisconnect);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.AvatarState, multiplayerGameManager.OnAvatarState);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.ClientState, multiplayerGameManager.OnClientState);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.LootState, multiplayerGameManager.OnLootState);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.DeathLog, multiplayerGameManager.OnDeathLog);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.Grenade, multiplayerGameManager.OnProjectile);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.GrenadeInterruption, multiplayerGameManager.OnProjectileInterruption);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.Mine, multiplayerGameManager.OnMine);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.MineExplosion, multiplayerGameManager.OnMineExplosion);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.AirdropOpen, multiplayerGameManager.OnAirdropOpen);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.ChestOpen, multiplayerGameManager.OnChestOpen);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.ChestDrop, multiplayerGameManager.OnChestDrop);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.Init, multiplayerGameManager.OnInit);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.Sync, multiplayerGameManager.OnSync);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.BotState, multiplayerGameManager.OnBotState);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.RemoteBotHit, multiplayerGameManager.OnRemoteBotHit);
                multiplayerGameManager.gameNetwork.SetHandler(PacketKind.Echo, multiplayerGameManager.OnEchoPos);

                // Vehicle hits and collisions found locally are forwarded to the network through
                // SendVehicleHit and SendVehicleCollision.
                multiplayerGameManager.VehicleManager.OnVehicleHit += multiplayerGameManager.SendVehicleHit;
                multiplayerGameManager.VehicleManager.OnVehicleCollision += multiplayerGameManager.SendVehicleCollision;
                HUD.map.OnEnabled += analyticsSender.SendMapOpened;
                ChestManager.OnLocalPlayerOpenChest += analyticsSender.SendChestOpened;
                NotificationManager.ShowFirstChestMessage();

            });
            // Subscribed at once rather than in the loading step; ProcessMatchResult ignores
            // results that arrive before InitComplete.
            gameNetwork.OnMatchResultReceived += ProcessMatchResult;
            IsDisconnected = false;

            analyticsSender = new AnalyticsSender(this, lobbyNetwork, gameNetwork);
        }

        /// <summary>
        /// Unsubscribes the vehicle and match result events before base.Stop tears the game down,
        /// then disconnects and drops every packet handler so no late packet reaches this manager.
        /// </summary>
        internal override void Stop()
        {
            VehicleManager.OnVehicleHit -= SendVehicleHit;
            VehicleManager.OnVehicleCollision -= SendVehicleCollision;
            gameNetwork.OnMatchResultReceived -= ProcessMatchResult;

            base.Stop();
            gameNetwork.Disconnect();
            gameNetwork.ClearHandlers();
        }

        private void OnPlayerDisconnect(int playerId)
        {
        }

        /// <summary>
        /// Creates the avatar for a peer, using the peerId as both avatar id and peer id. First
        /// throws if the peer is not in MatchPlayers. Every avatar is parked at (0, 50, 0) with
        /// local transform simulation off; remote avatars are then moved by the prediction manager,
        /// and only the local avatar is placed at a spawn point and given a parachute.
        /// </summary>
        private AvatarController SpawnAvatar(int peerId)
        {
            PlayerInfo mp = gameNetwork.MatchPlayers.First(p => p.peerId == peerId);

            Transform spawnPoints = GameObject.Find("PlayerSpawnPoints").transform;
            int spawnCount = spawnPoints.childCount;

            AvatarController avatarController = AvatarRespawn(peerId, peerId, mp.characterType);
            avatarController.character.transform.position = new Vector3(0, 50, 0);
            avatarController.IsEnabledLocalTransformSimulation = false;

            if (peerId == gameNetwork.LocalPlayer)
            {
                // Collects the spawn points whose zone matches the zone chosen on the map button.
                // Both placement branches below index this list, so at least one point must match
                // that zone.
                List<Transform> respawnPointsInZone = new List<Transform>(16);
                for (int i = 0; i < spawnCount; i ++)
                {
                    SpawnPoint spawnPoint = spawnPoints.GetChild(i).GetComponent<SpawnPoint>();
                    if (spawnPoint != null && spawnPoint.zoneId == MapButton.ZoneId)
                    {
                        respawnPointsInZone.Add(spawnPoint.transform);
                    }
                }

                // The random range uses the total child count, but the index is later taken modulo
                // the in-zone count, and adding peerId spreads players. Example: 40 children, a
                // roll of 17 and peer 3 give 20; with 5 points in the zone, 20 % 5 selects point
                // 0.
                int spawnIndex = random.NextInt(0, spawnCount) + peerId;
                spawnCount = respawnPointsInZone.Count;

                AvatarManager.SetLocalAvatar(avatarController);
                HUD.respawnTimer.Hide();
                
                // Easy mode always uses the first point in the zone, sets up the easy mode loot
                // for that zone and asks the server for the damage reduction buff.
                if (IsEasyMode)
                {
                    avatarController.character.transform.position = respawnPointsInZone[0].position + 
                        Vector3.up * 8;
                    LootManager.SetEasyModeItems(MapButton.ZoneId);

                    // This request is sent and then resent on 60 ticks, far more than the default
                    // 2, spreading about 61 transmissions over roughly 9 seconds.
                    IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.ApplyBuff,
                        PacketDeliveryIntent.UnreliableSequenced, false);
                    packet.WriteInt(serverPacketNumber++);
                    packet.WriteInt(ItemManager.DamageReductionItemId);
                    SendSecurePacket(packet, 60);
                }
                else
                {
                    avatarController.character.transform.position = respawnPointsInZone[spawnIndex % spawnCount].position +
                        Vector3.up * 8;
                }
                
                // Starts the drop from 8 units above the chosen point.
                avatarController.Parachute();
            }

            return avatarController;
        }

        /// <summary>
        /// Creates one vehicle per child of VehicleSpawnPoints with ids 1..n in child order, at
        /// full health. Each is also registered with the sync manager as uncontrolled with zero
        /// velocity, so the vehicle has network data before any driver reports.
        /// </summary>
        private void SpawnVehicles()
        {
            Transform spawnPoints = GameObject.Find("VehicleSpawnPoints").transform;
            int spawnCount = spawnPoints.childCount;
            int healthMax = Settings.Instance.vehicleSettings.maxHealth;

            for (int i = 0; i < spawnCount; i++)
            {
                Vector3 spawnPosition = spawnPoints.GetChild(i).transform.position;
                Quaternion spawnRotation = spawnPoints.GetChild(i).transform.rotation;

                VehicleManager.CreateVehicle(i + 1, spawnPosition, spawnRotation, healthMax);
                vehicleNetworkSyncManager.UpdateNotControlledVehicleNetworkData(i + 1,
                    spawnPosition, spawnRotation, Vector3.zero);
            }
        }

        /// <summary>
        /// Sends at once and queues the packet for resends. With the default count of 2, the first
        /// resend tick decrements to 1 and sends again, and the second decrements to 0, sends
        /// through Send and removes the entry: 3 transmissions in all.
        /// </summary>
        private void SendSecurePacket(IOutgoingPacket packet, int sendCount = 2)
        {
            SecurePacket securePacket = new SecurePacket { packet = packet, sendCount = sendCount };
            securePacket.packet.SendWithoutDispose();
            securePackets.Add(securePacket);
        }

        private void OnEchoPos(IIncomingPacket packet)
        {
        }

        /// <summary>
        /// Applies another player's 20 Hz state packet. The first word packs the state into bits
        /// 0-3, the buttons into bits 4-6, protection into bits 7-14, an initialised flag into bit
        /// 15 and sprint into bit 16, matching the writer in Update. The fields that follow depend
        /// on the state. The local player's own packets are ignored.
        /// </summary>
        private void OnAvatarState(IIncomingPacket packet)
        {
            int peerId = packet.Sender;
            if (peerId == LocalClientId)
            {
                return;
            }

            float time = packet.ReadFloat();

            int setInfo = packet.ReadInt();
            AvatarController.State state = (AvatarController.State)(byte)(setInfo & 0xf);
            Buttons buttons = (Buttons)((setInfo >> 4) & 0x7);
            bool isSprint = ((setInfo >> 16) & 0x1) == 1;

            AvatarController avatar = AvatarManager.GetAvatar(peerId);
            // Applies only when the avatar exists and is alive, the sender set its initialised
            // flag and the state is not None. A sender that was not initialised wrote no further
            // fields, so nothing more is read then.
            if (avatar != null && avatar.Health > 0 && ((setInfo >> 15) & 0x1) == 1 &&
                state != AvatarController.State.None)
            {
                avatar.SetSprintForRemoteAvatar(isSprint);
                
                // One byte per passive skill, each the skill index plus 1; passives are rebuilt
                // only when the packed value changes.
                int passiveSetInfo = packet.ReadInt();
                if (avatar.passiveHash != passiveSetInfo)
                {
                    avatar.InitPassives(passiveSetInfo);
                }
                
                int itemHash = packet.ReadInt();
                // The item hash is left untouched during Gush, so the weapon is not swapped under
                // that effect; a later packet still differs and applies it.
                if (avatar.Equipment.itemHash != itemHash && state != AvatarController.State.Gush)
                {
                    // The low byte holds the primary weapon id plus 1 and the top byte the
                    // secondary weapon id plus 1, so a stored 0 decodes to -1 for an empty slot.
                    int primaryWeaponId = (itemHash & 0xff) - 1;
                    int secondaryWeaponId = ((itemHash >> 24) & 0xff) - 1;
                    // If the new primary is the current secondary and the new secondary the
                    // current primary, the two weapons have only swapped. Example: current primary
                    // 5 and secondary 9, new hash with primary 9 and secondary 5, which takes the
                    // switch path instead of a plain re-equip.
                    if (primaryWeaponId == avatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) &&
                        secondaryWeaponId == avatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon))
                    {
                        // When the weapon is ready, the swap is applied at once and the side the
                        // primary weapon is drawn on is flipped to match.
                        if (avatar.CurWeaponState == AvatarController.WeaponState.Ready)
                        {
                            avatar.Equipment.EquipFromHash(itemHash);
                            avatar.CalculateAttributes();
                            avatar.ResetWeapon(false);
                            avatar.character.isPrimaryOnLeft = !avatar.character.isPrimaryOnLeft;
                        }
                        else if (avatar.CurWeaponState == AvatarController.WeaponState.SwitchPreparation)
                        {
                            avatar.Equipment.EquipFromHash(itemHash);
                            avatar.CalculateAttributes();
                            avatar.ResetWeapon(false);
                            avatar.CurWeaponState = AvatarController.WeaponState.SwitchPreparation;
                            avatar.character.isPrimaryOnLeft = !avatar.character.isPrimaryOnLeft;
                        }
                        else if (avatar.CurWeaponState != AvatarController.WeaponState.SwitchDisarment)
                        {
                            avatar.SwitchWeapon();
                        }
                    }
                    else
                    {
                        // Any change other than a pure swap re-equips from the hash directly.
                        avatar.Equipment.EquipFromHash(itemHash);
                        avatar.CalculateAttributes();
                        avatar.ResetWeapon(false);
                    }
                }

                // While the avatar is finishing an opponent, foot and knee updates are ignored,
                // including movement, so the finishing sequence is not interrupted.
                if (state == AvatarController.State.Foot || state == AvatarController.State.Knee)
                {
                    if (avatar.CurrentState != AvatarController.State.Finishing)
                    {
                        // Leaving a vehicle or stopping a consumable comes first, so the posture
                        // change below starts from a plain on-foot state.
                        if (avatar.CurrentState == AvatarController.State.InVehicle)
                        {
                            avatar.LeaveFromVehicle();
                        }
                        if (avatar.CurrentState == AvatarController.State.UsingConsumable)
                        {
                            avatar.StopUsingConsumable();
                        }

                        if (state == AvatarController.State.Knee)
                        {
                            avatar.SetKneeState();
                        }
                        else
                        {
                            avatar.RiseFromKnees();
                        }

                        // Read order is position, velocity, 16-bit heading, then a flags word,
                        // matching the Foot/Knee writer in Update.
                        Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                        Vector3 velocity = packet.ReadVector3();
                        Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());

                        int setInfo2 = packet.ReadInt();
                        // Bit 16 is the hidden flag and bits 17-19 the weapon state; the low bits
                        // carry the sender's attack consumable count, which is not used here.
                        bool hidden = ((setInfo2 >> 16) & 0x1) == 1;
                        AvatarController.WeaponState remoteWeaponState =
                            (AvatarController.WeaponState)(byte)((setInfo2 >> 17) & 0x7);

                        playerNetworkPredictionManager.UpdateAvatarNetworkData(peerId, time,
                            position, direction, velocity, buttons, state, hidden);
                        avatar.SetRemoteWeaponState(remoteWeaponState);
                    }
                }
                else if (state == AvatarController.State.InVehicle)
                {
                    // The vehicle id sits in the low byte and the seat in bits 8-23. Only the
                    // driver, seat 1, also sends the vehicle's position, rotation, velocity and
                    // controls; passengers send just this word.
                    int setInfo2 = packet.ReadInt();
                    int seatId = (setInfo2 >> 8) & 0xffff;
                    int vehicleId = setInfo2 & 0xff;
                    if (seatId == 1)
                    {
                        Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                        Vector3 rotation = packet.ReadVector3();
                        Vector3 velocity = packet.ReadVector3();
                        int controlsState = packet.ReadInt();
                        Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(vehicleId);
                        // If the avatar sits in a different vehicle than the one reported, it
                        // leaves first, so the check below can put it in the reported one.
                        if (avatar.CurrentState == AvatarController.State.InVehicle &&
                            avatar.VehicleId != vehicleId)
                        {
                            avatar.LeaveFromVehicle();
                        }

                        // Entry happens only from the Foot state. In any other state this packet
                        // changes nothing, and a later packet retries once the avatar is on foot.
                        if (avatar.CurrentState != AvatarController.State.InVehicle)
                        {
                            if (vehicle != null && avatar.CurrentState == AvatarController.State.Foot)
                            {
                                avatar.EnterInVehicle(vehicle, seatId);
                            }
                        }
                        else if (vehicle != null)
                        {
                            vehicleNetworkSyncManager.UpdateControlledVehicleNetworkData(vehicleId,
                                position, Quaternion.Euler(rotation), velocity, controlsState);
                        }
                    }
                }
                else if (state == AvatarController.State.UsingConsumable)
                {
                    if (avatar.CurrentState == AvatarController.State.InVehicle)
                    {
                        avatar.LeaveFromVehicle();
                    }

                    Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                    Vector3 velocity = packet.ReadVector3();
                    Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());

                    bool hidden = (((packet.ReadInt() >> 16) & 0x1) == 1);
                    playerNetworkPredictionManager.UpdateAvatarNetworkData(peerId, time,
                        position, direction, velocity, buttons, state, hidden);
                    
                    int consumableToUse = packet.ReadInt();
                    float endTime = packet.ReadFloat();
                    byte usageIndex = (byte)packet.ReadInt();
                    // The use starts only when the avatar is not already using one and the usage
                    // index differs from the last one applied, so the repeated 20 Hz packets for
                    // one use do not restart it.
                    if (avatar.CurrentState != AvatarController.State.UsingConsumable &&
                        avatar.consumableUsageIndex != usageIndex)
                    {
                        avatar.chosenConsumable = consumableToUse;
                        avatar.UseConsumable(endTime);
                        avatar.consumableUsageIndex = usageIndex;
                    }
                }
                else if (state == AvatarController.State.Gush)
                {
                    if (avatar.CurrentState == AvatarController.State.InVehicle)
                    {
                        avatar.LeaveFromVehicle();
                    }

                    Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                    Vector3 velocity = packet.ReadVector3();
                    Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());
                    playerNetworkPredictionManager.UpdateAvatarNetworkData(peerId, time,
                        position, direction, velocity, buttons, state, false);

                    int consumableToUse = packet.ReadInt();
                    float endTime = packet.ReadFloat();

                    // Applied once per effect: skipped when the avatar is already in Gush or
                    // already applying that consumable.
                    if (avatar.CurrentState != AvatarController.State.Gush && avatar.consumableInApply != consumableToUse)
                    {
                        avatar.ApplyGush(consumableToUse, endTime);
                    }
                }
                else if (state == AvatarController.State.Stunned || state == AvatarController.State.Parachute)
                {
                    if (avatar.CurrentState == AvatarController.State.InVehicle)
                    {
                        avatar.LeaveFromVehicle();
                    }

                    Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                    Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());
                    playerNetworkPredictionManager.UpdateAvatarNetworkData(peerId, time,
                        position, direction, Vector3.zero, buttons, state, false);
                }
                else if (state == AvatarController.State.Dash || state == AvatarController.State.Roll)
                {
                    if (avatar.CurrentState == AvatarController.State.InVehicle)
                    {
                        avatar.LeaveFromVehicle();
                    }

                    Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                    Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());
                    playerNetworkPredictionManager.UpdateAvatarNetworkData(peerId, time,
                        position, direction, Vector3.zero, buttons, state, false);
                }
                else if (state == AvatarController.State.Finishing)
                {
                    ProcessFinishingStatePacket(packet);
                }
            }
        }

        /// <summary>
        /// Applies state for a bot simulated by another client, addressed to the peers near it by
        /// SendBotsState. Packets are dropped when the owner's avatar is missing, dead or in state
        /// None. The first word packs health into bits 16-31, state into bits 12-15, buttons into
        /// bits 10-11 and character type into bits 8-9.
        /// </summary>
        private void OnBotState(IIncomingPacket packet)
        {
            int ownerPeerId = packet.Sender;
            if (ownerPeerId == LocalClientId)
            {
                return;
            }
            AvatarController ownerController = AvatarManager.GetAvatar(ownerPeerId);
            if (ownerController == null || ownerController.Health <= 0 ||
                ownerController.CurrentState == AvatarController.State.None)
            {
                return;
            }

            float time = packet.ReadFloat();

            int setInfo = packet.ReadInt();
            int health = (setInfo >> 16) & 65535;
            AvatarController.State state = (AvatarController.State)(byte)((setInfo >> 12) & 0xf);
            Buttons buttons = (Buttons)((setInfo >> 10) & 0x3);
            CharacterType characterType = (CharacterType)((setInfo >> 8) & 0x3);

            // A bot id seen for the first time creates a remote bot owned by the sender, using the
            // character type from the packet.
            int botId = packet.ReadInt();
            AvatarController botController = AvatarManager.GetAvatar(botId);
            if (botController == null)
            {
                botController = BotManager.InitRemoteBot(botId, ownerPeerId, characterType);
                botController.IsBot = true;
                botController.isRemoteBot = true;
            }
            // Only a living bot's packet carries more than the header; when health is 0 the sender
            // wrote just time, flags and id.
            if (botController != null && health > 0)
            {
                // Stamped with the current GameTime when a living bot's state arrives.
                botController.lastReceivedTime = GameTime;

                // Same weapon decoding and swap detection as in OnAvatarState, without the Gush
                // exception.
                int itemHash = packet.ReadInt();
                if (botController.Equipment.itemHash != itemHash)
                {
                    int primaryWeaponId = (itemHash & 0xff) - 1;
                    int secondaryWeaponId = ((itemHash >> 24) & 0xff) - 1;
                    if (primaryWeaponId == botController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) &&
                        secondaryWeaponId == botController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon))
                    {
                        if (botController.CurWeaponState == AvatarController.WeaponState.Ready)
                        {
                            botController.Equipment.EquipFromHash(itemHash);
                            botController.CalculateAttributes();
                            botController.ResetWeapon(false);
                            botController.character.isPrimaryOnLeft = !botController.character.isPrimaryOnLeft;
                        }
                        else if (botController.CurWeaponState == AvatarController.WeaponState.SwitchPreparation)
                        {
                            botController.Equipment.EquipFromHash(itemHash);
                            botController.CalculateAttributes();
                            botController.ResetWeapon(false);
                            botController.CurWeaponState = AvatarController.WeaponState.SwitchPreparation;
                            botController.character.isPrimaryOnLeft = !botController.character.isPrimaryOnLeft;
                        }
                        else if (botController.CurWeaponState != AvatarController.WeaponState.SwitchDisarment)
                        {
                            botController.SwitchWeapon();
                        }
                    }
                    else
                    {
                        botController.Equipment.EquipFromHash(itemHash);
                        botController.CalculateAttributes();
                        botController.ResetWeapon(false);
                    }
                }

                // Unlike player avatars, Finishing blocks only the knee transition; a Foot state
                // raises the bot even while finishing.
                if (state == AvatarController.State.Foot || state == AvatarController.State.Knee)
                {
                    if (botController.CurrentState == AvatarController.State.InVehicle)
                    {
                        Debug.LogError("Why the hell is he in the truck?");
                        botController.LeaveFromVehicle();
                    }

                    if (state == AvatarController.State.Knee &&
                        botController.CurrentState != AvatarController.State.Finishing)
                    {
                        botController.SetKneeState();
                            
                    }
                    else
                    {
                        botController.RiseFromKnees();
                    }

                    // Same read order as the player Foot/Knee layout: position, velocity, heading,
                    // flags word.
                    Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                    Vector3 velocity = packet.ReadVector3();
                    Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());

                    int setInfo2 = packet.ReadInt();
                    AvatarController.WeaponState remoteWeaponState =
                        (AvatarController.WeaponState)(byte)((setInfo2 >> 17) & 0x7);
                    bool hidden = ((setInfo2 >> 16) & 0x1) == 1;

                    playerNetworkPredictionManager.UpdateAvatarNetworkData(botId, time,
                        position, direction, velocity, buttons, state, hidden);

                    botController.SetRemoteWeaponState(remoteWeaponState);
                }
                else if (state == AvatarController.State.InVehicle)
                {
                    Debug.LogError("Why the hell is he in the truck?");
                }
                else if (state == AvatarController.State.UsingConsumable)
                {
                    if (botController.CurrentState == AvatarController.State.InVehicle)
                    {
                        botController.LeaveFromVehicle();
                    }

                    Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                    Vector3 velocity = packet.ReadVector3();
                    Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());

                    bool hidden = (((packet.ReadInt() >> 16) & 0x1) == 1);
                    playerNetworkPredictionManager.UpdateAvatarNetworkData(botId, time,
                        position, direction, velocity, buttons, state, hidden);
                    
                    int consumableToUse = packet.ReadInt();
                    float endTime = packet.ReadFloat();
                    byte usageIndex = (byte) packet.ReadInt();
                    if (botController.CurrentState != AvatarController.State.UsingConsumable &&
                        botController.consumableUsageIndex != usageIndex)
                    {
                        botController.chosenConsumable = consumableToUse;
                        botController.UseConsumable(endTime);
                        botController.consumableUsageIndex = usageIndex;
                    }
                }
                else if (state == AvatarController.State.Gush)
                {
                    if (botController.CurrentState == AvatarController.State.InVehicle)
                    {
                        Debug.LogError("Why the hell is he in the truck?");
                        botController.LeaveFromVehicle();
                    }

                    Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                    Vector3 velocity = packet.ReadVector3();
                    Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());
                    playerNetworkPredictionManager.UpdateAvatarNetworkData(botId, time,
                        position, direction, velocity, buttons, state, false);
                    
                    int consumableToUse = packet.ReadInt();
                    float endTime = packet.ReadFloat();

                    if (botController.CurrentState != AvatarController.State.Gush && botController.consumableInApply != consumableToUse)
                    {
                        botController.ApplyGush(consumableToUse, endTime);
                    }
                }
                else if (state == AvatarController.State.Stunned || state == AvatarController.State.Parachute)
                {
                    if (botController.CurrentState == AvatarController.State.InVehicle)
                    {
                        Debug.LogError("Why the hell is he in the truck?");
                        botController.LeaveFromVehicle();
                    }

                    Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                    Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());
                    playerNetworkPredictionManager.UpdateAvatarNetworkData(botId, time,
                        position, direction, Vector3.zero, buttons, state, false);
                }
                else if (state == AvatarController.State.Dash || state == AvatarController.State.Roll)
                {
                    if (botController.CurrentState == AvatarController.State.InVehicle)
                    {
                        Debug.LogError("Why the hell is he in the truck?");
                        botController.LeaveFromVehicle();
                    }
                    
                    Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                    Vector3 direction = GetDirectionFrom16BitAngle(packet.ReadInt());
                        
                    bool hidden = (((packet.ReadInt() >> 16) & 0x1) == 1);
                    playerNetworkPredictionManager.UpdateAvatarNetworkData(botId, time,
                        position, direction, Vector3.zero, buttons, state, hidden);
                }
                else if (state == AvatarController.State.Finishing)
                {
                    ProcessFinishingStatePacket(packet);
                }

                // Every living bot packet ends with remaining ticks for bleed, burn and stun, one
                // byte each, clamped to 0-255 by the sender.
                int buffSetInfo = packet.ReadInt();
                int bleedDuration = buffSetInfo & 0xff;
                int burnDuration = (buffSetInfo >> 8) & 0xff;
                int stunDuration = (buffSetInfo >> 16) & 0xff;
                botController.SetBuffDuration(BuffType.Bleed, bleedDuration, 1f, 1f);
                botController.SetBuffDuration(BuffType.Burn, burnDuration, 1f, 1f);
                botController.SetBuffDuration(BuffType.Stun, stunDuration, 1f, 1f);
            }

            // Set even when the packet reported 0 health, so a dead bot's health reaches 0 without
            // any other field being read.
            botController.Health = health;
        }

        /// <summary>
        /// Arrives when another client hit a bot this client simulates; RequestHitBot writes it
        /// only to the owner's peer. Damage takes bits 1-15 and the buff flag bit 0; the armor
        /// piercing value that the sender puts in bit 16 and up is not used here.
        /// </summary>
        private void OnRemoteBotHit(IIncomingPacket packet)
        {
            if (!IsReady || IsDisconnected)
            {
                return;
            }

            int setInfo = packet.ReadInt();
            int weaponId = packet.ReadInt();
            int shooterId = packet.ReadInt();
            int victimInstance = packet.ReadInt();

            int damage = (setInfo >> 1) & 32767;
            bool buffApplied = (setInfo & 1) != 0;

            AvatarController victimController = AvatarManager.GetAvatar(victimInstance);
            if (victimController == null)
            {
                return;
            }
            // Applied only to bots owned by the local avatar's id, so each hit is resolved on the
            // client that simulates the bot.
            if (victimController.IsBot && victimController.peerId == AvatarManager.LocalAvatarId)
            {
                BotManager.HitBot(shooterId, victimController, weaponId, damage, buffApplied, false);
            }
        }

        /// <summary>
        /// Applies the server's per-player summary. Any ClientState, even one that is dropped,
        /// counts as the first message for OnDeathLog. Packets whose id is not newer than the last
        /// applied one are dropped, and the alive player count is taken even before readiness.
        /// </summary>
        private void OnClientState(IIncomingPacket packet)
        {
            initMessageRecieved = true;
            int packetId = packet.ReadInt();
            if (packetId <= lastReceivedPacketClient)
            {
                return;
            }
            alivePlayersCount = packet.ReadInt();

            // Before readiness the packet is dropped here, and lastReceivedPacketClient is not
            // advanced, so the next packet with a newer id is still accepted.
            if (!IsReady || IsDisconnected)
            {
                return;
            }

            int count = packet.ReadInt();
            for (int i = 0; i < count; i++)
            {
                // Four bytes from high to low: peer id, bot death log acknowledgement, kills and
                // bot count.
                int setInfo = packet.ReadInt();
                int peerId = (setInfo >> 24) & 0xff;
                int botDeathLogAck = (setInfo >> 16) & 0xff;
                int kills = (setInfo >> 8) & 0xff;
                int botCount = setInfo & 0xff;

                // Health takes 12 bits (20-31), vehicle health 12 bits (8-19) and armor the low
                // byte, so each value is capped at 4095 or 255.
                setInfo = packet.ReadInt();
                int health = (setInfo >> 20) & 0xfff;
                int vehicleHealth = (setInfo >> 8) & 0xfff;
                int armor = setInfo & 0xff;

                // The bot count and bot death log acknowledgement only matter for this client's
                // own record; SendBotDeathLog resends from that acknowledgement.
                if (peerId == LocalClientId)
                {
                    BotManager.BotCount = botCount;
                    lastAcknowledgedBotDeathLog = botDeathLogAck;
                }

                AvatarController avatar = AvatarManager.GetAvatar(peerId);
                // Remote avatars are created on the first record that shows them alive; the local
                // avatar is spawned by OnInit instead.
                if (avatar == null && health > 0 && peerId != LocalClientId)
                {
                    avatar = SpawnAvatar(peerId);
                }
                // A dead player's record holds a vector whose y component carries the killer's
                // weapon id. Example: (3, 12, -1) gives weapon 12 and death velocity (3, 0, -1),
                // which AvatarDeath passes to OnDeath.
                if (health <= 0)
                {
                    Vector3 velocity = packet.ReadVector3();
                    int killerWeaponId = (int)velocity.y;
                    velocity.y = 0;
                    if (avatar != null)
                    {
                        avatar.Velocity = velocity;
                    }

                    // The weapon is recorded as the local player's killer, or as the last hit on
                    // another player while the local avatar exists.
                    if (peerId == AvatarManager.LocalAvatarId)
                    {
                        analyticsSender.SetKillerWeaponId(killerWeaponId);
                    }
                    else if (AvatarManager.LocalAvatarId != -1)
                    {
                        analyticsSender.SetLastHitWeaponId(peerId, killerWeaponId);
                    }
                }
                else
                {
                    // Living records carry skill hit data and a list of marked avatar ids, packed
                    // four bytes per int. Example: 6 ids need (6 + 3) / 4 = 2 ints; the second
                    // supplies only its low two bytes. Values are still read when the avatar is
                    // missing, to keep the stream aligned.
                    int skillHitData = packet.ReadInt();
                    avatar?.UpdateSkillHitData(skillHitData);

                    int markedAvatarsLength = packet.ReadInt();
                    if (markedAvatarsLength > 0)
                    {
                        for (int m = 0; m < (markedAvatarsLength + 3) / 4; m++)
                        {
                            int markedAvatarsBundle = packet.ReadInt();

                            int offset = m * 4;
                            for (int j = 0; j < 4 && offset + j < markedAvatarsLength; j++)
                            {
                                avatar?.markedAvatars.Add((markedAvatarsBundle >> (j * 8)) & 0xff);
                            }
                        }
                    }
                }

                // Each buff word holds the type in its upper half, cast to a byte, and the
                // remaining duration in its lower 16 bits. Active buffs carry two extra floats,
                // which are always read, even for unknown types or a missing avatar, so later
                // fields stay aligned.
                int buffsLength = packet.ReadInt();

                bool stateHasKneeBuff = false;
                for (int j = 0; j < buffsLength; j++)
                {
                    int setInfo2 = packet.ReadInt();
                    BuffType buffType = (BuffType)(byte)((setInfo2 >> 16) & 0xffff);
                    int duration = setInfo2 & 0xffff;
                    bool buffIsActive = duration > 0;
                    bool buffIsKnown = Enum.IsDefined(typeof(BuffType), buffType);

                    if (duration > 0)
                    {
                        float partPower = packet.ReadFloat();
                        float duplicatePower = packet.ReadFloat();
                        if (avatar != null && buffIsKnown)
                        {
                            // The analytics event fires only when a buff turns on, not on every
                            // refresh of one already active.
                            if (avatar.buffs[(int)buffType] == null || !avatar.buffs[(int)buffType].isActive)
                            {
                                analyticsSender.SendBuffReceived(buffType);
                            }
                            avatar.SetBuffDuration(buffType, duration, partPower, duplicatePower);
                        }
                    }
                    else if (avatar != null && buffIsKnown)
                    {
                        // A duration of 0 switches the buff off.
                        avatar.buffs[(int)buffType].isActive = false;
                    }

                    if (buffIsActive && buffType == BuffType.KneeStateRegen)
                    {
                        stateHasKneeBuff = true;
                    }
                }

                // Kills come from the packet; deaths and lives are set to 0 or 1 from current
                // health.
                PlayerInfo playerInfo = gameNetwork.MatchPlayers.FirstOrDefault(mp => mp.peerId == peerId);
                if (playerInfo != null)
                {
                    playerInfo.kills = kills;
                    playerInfo.deaths = health > 0 ? 0 : 1;
                    playerInfo.lives = health > 0 ? 1 : 0;
                }

                // Vehicle health goes to whatever vehicle the avatar is in now, and is skipped
                // when 0.
                if (vehicleHealth > 0 && avatar != null)
                {
                    Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(avatar.VehicleId);
                    if (vehicle != null)
                    {
                        vehicle.health = vehicleHealth;
                    }
                }

                if (avatar != null)
                {
                    // Health changes are applied only once the avatar's health has been
                    // initialised, or when the record reports death.
                    if (avatar.HealthInited || health <= 0)
                    {
                        if (avatar.isLocalAvatar)
                        {
                            // For the local avatar, an active knee regeneration buff forces the
                            // knee state unless the avatar is finishing someone; otherwise the
                            // avatar rises, and health differences feed the taken and restored
                            // damage analytics.
                            if (stateHasKneeBuff)
                            {
                                if (avatar.CurrentState != AvatarController.State.Finishing)
                                {
                                    avatar.SetKneeState();
                                }
                            }
                            else
                            {
                                if (avatar.Health > health)
                                {
                                    analyticsSender.AddTakenDamage(avatar.Health - health);
                                }
                                else if (avatar.Health < health)
                                {
                                    analyticsSender.AddRestoredDamage(health - avatar.Health);
                                    avatar.Health = health;
                                }
                                avatar.RiseFromKnees();
                            }
                        }

                        // Death is detected as a change from positive to zero or less, so this
                        // must run before the assignment below overwrites the old health.
                        if (avatar.Health > 0 && health <= 0)
                        {
                            AvatarDeath(avatar);
                        }
                    }

                    avatar.Health = health;
                    avatar.Armor = armor;
                }
            }
            // Stored only after every player record has been processed.
            lastReceivedPacketClient = packetId;
           
            // Mines
            int minesCount = packet.ReadInt();

            for (int i = 0; i < mineManager.mines.Count; i++)
            {
                mineManager.mines[i].health = 0;
            }
            for (int i = 0; i < minesCount; i++)
            {
                int mineId = packet.ReadInt();
                int mineHealth = packet.ReadInt();

                // Linear search by id; an id with no local mine is ignored.
                for (int index = 0; index < mineManager.mines.Count; index++)
                {
                    MineManager.Mine mineInstance = mineManager.mines[index];
                    if (mineInstance.id == mineId)
                    {
                        mineInstance.health = mineHealth;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the LootState packets that RequestItemDrop and RequestItemPickup write. A
        /// non-zero option places an item, and bit 0 adds the throw arc; option 0 removes one. The
        /// item word holds the instance id in its upper 16 bits and the item id in its lower 16.
        /// The client's own packets are ignored.
        /// </summary>
        private void OnLootState(IIncomingPacket packet)
        {
            if (packet.Sender == LocalClientId)
            {
                return;
            }

            int option = packet.ReadInt();
            if (option != 0)
            {
                int setInfo = packet.ReadInt();
                Vector3 position = packet.ReadVector3();

                int lootIndex = (setInfo >> 16) & 0xffff;
                LootManager.SetItem(lootIndex, setInfo & 0xffff, position);

                if ((option & 0x1) != 0)
                {
                    LootManager.ApplyParabolicTrajectory(lootIndex);
                }
            }
            else
            {
                int setInfo = packet.ReadInt();
                LootManager.RemoveLootInstance((setInfo >> 16) & 0xffff);
            }
        }

        /// <summary>
        /// Replays the server's full death log, skipping entries already handled. Each word packs
        /// victim id plus 10 in bits 20-29, killer id plus 10 in bits 8-17 and the alive count in
        /// the low byte. Nothing is done before any ClientState or Init has arrived.
        /// </summary>
        private void OnDeathLog(IIncomingPacket packet)
        {
            if (!initMessageRecieved)
            {
                return;
            }

            int packetNumber = packet.ReadInt();
            int total = packet.ReadInt();

            // On the first log, lastReceivedPacketDeathLog is -1, so this is total + 1.
            int newLogCount = total - lastReceivedPacketDeathLog;
            
            for (int i = 0; i < total; i++)
            {
                int setInfo = packet.ReadInt();
                // The +10 bias lets negative ids down to -10 fit. Example: victim field 15 gives
                // peer 5; killer field 7 gives -3, which the code below treats as a DamageSource.
                int victimPeerId = ((setInfo >> 20) & 0x3ff) - 10;
                int killerPeerId = ((setInfo >> 8) & 0x3ff) - 10;
                int aliveCount = setInfo & 0xff;

                // The word is read before this check so that skipped entries still advance the
                // stream.
                if (i < lastReceivedPacketDeathLog)
                {
                    continue;
                }

                // Victim ids 101-199 stand for vehicles: 101 destroys vehicle 1, matching the ids
                // from SpawnVehicles.
                if (victimPeerId > 100 && victimPeerId < 200)
                {
                    VehicleManager.DestroyVehicle(victimPeerId - 100);
                    continue;
                }
                bool killerIsLocalAvatar = killerPeerId == LocalClientId;
               
                // Kills by the local avatar trigger its passive skills whose condition is a kill
                // and that grant a local buff.
                if (killerIsLocalAvatar && AvatarManager.LocalAvatar != null)
                {
                    for (int j = 0; j < AvatarManager.LocalAvatar.passiveSkills.Count; j++)
                    {
                        PassiveSkill item =
                            Settings.Instance.itemSettings.Items[AvatarManager.LocalAvatar.passiveSkills[j]].data as PassiveSkill;
                        if (item != null)
                        {
                            if (item.condition == PassiveSkill.Condition.Kill && item.localBuffType != LocalBuffType.None)
                            {
                                AvatarManager.LocalAvatar.AddLocalBuff(item.localBuffType);
                            }
                        }
                    }
                }

                PlayerInfo victim = gameNetwork.MatchPlayers.FirstOrDefault(p => p.peerId == victimPeerId);
                string victimName = victim != null ? victim.name : "Unknown";
                PlayerInfo killer = gameNetwork.MatchPlayers.FirstOrDefault(p => p.peerId == killerPeerId);
                string killerName = killer != null ? killer.name : "Unknown";
                
                // Ids of 200 and above are bots; their names come from BotManager, and a bot
                // victim is also removed there.
                bool victimIsBot = victimPeerId >= 200;
                bool killerIsBot = killerPeerId >= 200;

                if (victimIsBot)
                {
                    victimName = BotManager.GetBotName(victimPeerId);
                    BotManager.BotDeath(killerPeerId, victimPeerId, true, 20);
                }
                if (killerIsLocalAvatar && victimPeerId != LocalClientId)
                {
                    analyticsSender.AddKill(victimPeerId, victimIsBot);
                }

                if (killerIsBot)
                {
                    killerName = BotManager.GetBotName(killerPeerId);
                }

                if (killerPeerId == LocalClientId && victimPeerId != killerPeerId)
                {
                    HUD.ShowKillMessage(victimName);
                }

                // The local player's death shows the loss screen once, with place aliveCount + 1,
                // and selects an analytics reason.
                if (victimPeerId == gameNetwork.LocalPlayer && !localGameOver)
                {
                    // Skipped when several new entries arrived together and the local player's
                    // death is the last entry, leaving one or fewer alive.
                    if (!(newLogCount > 1 && aliveCount <= 1 && i == total - 1))
                    {
                        AnalyticsSender.MatchFinishReason matchFinishReason = AnalyticsSender.MatchFinishReason.DeathByPlayer;

                        // A negative killer id is an environmental damage source, such as the zone
                        // or a fall.
                        if (killerPeerId < 0)
                        {
                            DamageSource deathReason = (DamageSource)killerPeerId;

                            CameraController.DeathCamMode = true;
                            HUD.matchFinishedScreen.ShowLoseMessage(deathReason, aliveCount + 1);
                            localGameOver = true;

                            switch (deathReason)
                            {
                                case DamageSource.Airdrop:
                                    matchFinishReason = AnalyticsSender.MatchFinishReason.DeathByAirdrop;
                                    break;
                                case DamageSource.Height:
                                    matchFinishReason = AnalyticsSender.MatchFinishReason.FellFromHeight;
                                    break;
                                case DamageSource.Vehicle:
                                    matchFinishReason = AnalyticsSender.MatchFinishReason.DeathByVehicle;
                                    break;
                                case DamageSource.VehicleExplosion:
                                    matchFinishReason = AnalyticsSender.MatchFinishReason.DeathByVehicle;
                                    break;
                                case DamageSource.Zone:
                                    matchFinishReason = AnalyticsSender.MatchFinishReason.DeathByZone;
                                    break;
                            }
                        }
                        else if (killerPeerId == victimPeerId)
                        {
                            CameraController.DeathCamMode = true;
                            HUD.matchFinishedScreen.ShowSuicideMessage(aliveCount + 1);
                            localGameOver = true;
                            matchFinishReason = AnalyticsSender.MatchFinishReason.DeathBySuicide;
                        }
                        else
                        {
                            CameraController.DeathCamMode = true;
                            HUD.matchFinishedScreen.ShowLoseMessage(killerName, aliveCount + 1);
                            localGameOver = true;
                            if (killerIsBot)
                            {
                                matchFinishReason = AnalyticsSender.MatchFinishReason.DeathByBot;
                            }
                        }
                        GameAudioManager.PlayLose();
                        analyticsSender.SetMatchFinished(aliveCount + 1, matchFinishReason);
                    }
                }

                // If the last entry leaves one or fewer alive and no result was shown, the local
                // player wins.
                if (i == total - 1 && aliveCount <= 1 && !localGameOver)
                {
                    HUD.matchFinishedScreen.ShowWinMessage();
                    localGameOver = true;
                    GameAudioManager.PlayWin();
                    analyticsSender.SetMatchFinished(1, AnalyticsSender.MatchFinishReason.Top1);
                }
            }
            // The next log skips this many entries, so the packet number must equal the number of
            // entries the server sent.
            lastReceivedPacketDeathLog = packetNumber;
        }

        /// <summary>
        /// Adds a grenade thrown by another client; one already known by id is ignored, since
        /// resends deliver it repeatedly. The vectors carry start position plus distance, and the
        /// horizontal direction plus the two trajectory coefficients.
        /// </summary>
        private void OnProjectile(IIncomingPacket packet)
        {
            int projectileId = packet.ReadInt();
            if (grenadeManager.projectiles.Exists(p => p.id == projectileId))
            {
                return;
            }

            float startTime = packet.ReadFloat();

            Vector4 startPositionAndDistance = packet.ReadVector4();
            Vector4 directionAndCoefs = packet.ReadVector4();
            
            // The direction's y is rebuilt as 0 because only x and z travel in the packet.
            grenadeManager.AddProjectile(projectileId, startTime, new GrenadeManager.Trajectory
            {
                startPosition = new Vector3(startPositionAndDistance.x, startPositionAndDistance.y, startPositionAndDistance.z),
                direction = new Vector3(directionAndCoefs.x, 0, directionAndCoefs.y),
                distance = startPositionAndDistance.w,
                a = directionAndCoefs.z,
                b = directionAndCoefs.w,
            });
        }

        private void OnProjectileInterruption(IIncomingPacket packet)
        {
            int projectileId = packet.ReadInt();
            Vector3 position = packet.ReadVector3();
            grenadeManager.DestroyProjectile(projectileId, position);
        }

        private void OnMine(IIncomingPacket packet)
        {
            int mineId = packet.ReadInt();
            float startTime = packet.ReadFloat();
            Vector3 position = packet.ReadVector3();
            mineManager.AddMine(mineId, startTime, position);
        }

        /// <summary>
        /// Puts the mine into its warning state and keeps the earliest explosion time reported, so
        /// repeated or late packets never delay the blast.
        /// </summary>
        private void OnMineExplosion(IIncomingPacket packet)
        {
            int mineId = packet.ReadInt();
            float explosionTime = packet.ReadFloat();
            for (int i = 0; i < mineManager.mines.Count; i++)
            {
                MineManager.Mine instance = mineManager.mines[i];
                if (instance.id == mineId)
                {
                    instance.state = MineManager.MineState.Warning;
                    if (instance.explosionTime > explosionTime)
                    {
                        instance.explosionTime = explosionTime;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Only the first Init reply is applied; later ones, sent in answer to requests from
        /// Update, are ignored. It marks the manager ready, reads the zone centres and disconnected
        /// player ids in that order, spawns the local avatar, creates the vehicles and sets up the
        /// zone.
        /// </summary>
        private void OnInit(IIncomingPacket packet)
        {
            if (!IsReady)
            {
                initMessageRecieved = true;
                IsReady = true;

                List<Vector2> zoneCenters = new List<Vector2>();
                {
                    int zoneCenterCount = packet.ReadInt();
                    for (int i = 0; i < zoneCenterCount; i++)
                    {
                        Vector2 zoneCenter = packet.ReadVector2();
                        zoneCenters.Add(zoneCenter);
                    }
                }

                List<int> disconnectedPlayers = new List<int>();
                {
                    int disconnectedPlayerCount = packet.ReadInt();
                    for (int i = 0; i < disconnectedPlayerCount; i++)
                    {
                        int disconnectedPlayerId = packet.ReadInt();
                        disconnectedPlayers.Add(disconnectedPlayerId);
                    }
                }
                
                SpawnAvatar(gameNetwork.LocalPlayer);
                SpawnVehicles();
                ZoneInfoProcessor.SetupZone(zoneCenters);
            }
        }

        /// <summary>
        /// The server echoes the client time sent by SendSyncRequest together with its own time in
        /// milliseconds. Half the round trip counts as latency. Example: sent at 10.0, received at
        /// 10.2 gives 0.1; server time 50000 gives 50.1, so the offset is 50.1 - 10.2 = 39.9.
        /// </summary>
        private void OnSync(IIncomingPacket packet)
        {
            float clientTime = packet.ReadFloat();
            long recievedServerTime = packet.ReadLong();

            float latency = (Time.timeSinceLevelLoad - clientTime) * 0.5f;
            float recievedClientTime = (recievedServerTime * 0.001f) + latency;

            serverTimeOffset = recievedClientTime - Time.timeSinceLevelLoad;
            serverTime = recievedClientTime;

            // Ring buffer index: counter 17 & 15 writes slot 1, replacing the sample stored there
            // 16 syncs earlier.
            latencyBuffer[latencyBufferCounter & LatencyBufferMask] = latency;
            latencyBufferCounter ++;

            lastSyncPacketReceiveTime = Time.time;
        }

        /// <summary>
        /// Adds the avatar with the player's skill sets, gives it the knife, then spawns it.
        /// Attributes are calculated after the knife is equipped so they include it, and the weapon
        /// is reset last.
        /// </summary>
        private AvatarController AvatarRespawn(int avatarId, int peerId, CharacterType characterType)
        {
            PlayerInfo playerInfo = gameNetwork.MatchPlayers.FirstOrDefault(mp => mp.peerId == peerId);
            AvatarController avatarController =
                AvatarManager.AddAvatar(avatarId, peerId, characterType, playerInfo.activeSkillSet, playerInfo.passiveSkillSet);
            avatarController.Equipment.EquipItem(ItemManager.knifeItemId, EquipmentSlotType.None);
            avatarController.OnSpawn();
            avatarController.CalculateAttributes();
            avatarController.ResetWeapon(false);

            return avatarController;
        }

        /// <summary>
        /// Takes the avatar out of its vehicle before the death animation starts. For the local
        /// avatar it then drops a player chest one unit ahead holding both weapons and clears the
        /// local avatar.
        /// </summary>
        private void AvatarDeath(AvatarController victimPlayer)
        {
            if (victimPlayer != null)
            {
                if (victimPlayer.CurrentState == AvatarController.State.InVehicle)
                {
                    victimPlayer.LeaveFromVehicle();
                }

                victimPlayer.OnDeath(victimPlayer.Velocity);

                if (victimPlayer == AvatarManager.LocalAvatar)
                {
                    int firstWeaponId = victimPlayer.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                    int secondWeaponId = victimPlayer.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
                    RequestChestDrop(Rarity.Player, victimPlayer.character.transform.position
                                                    + victimPlayer.character.transform.forward, firstWeaponId, secondWeaponId);
                    AvatarManager.SetLocalAvatar(null);
                }
            }
        }

        private void OnAirdropOpen(IIncomingPacket packet)
        {
            int airdropId = packet.ReadInt();
            AirdropManager.OpenAirdrop(airdropId);
        }

        private void OnChestOpen(IIncomingPacket packet)
        {
            int chestId = packet.ReadInt();
            ChestManager.OpenChest(chestId);
        }

        /// <summary>
        /// The chest word holds the chest id in bits 8-23 and rarity in the low byte; the weapon
        /// word holds both weapon ids plus 1, which is undone here, so 0 means no weapon.
        /// RequestChestDrop writes this layout.
        /// </summary>
        private void OnChestDrop(IIncomingPacket packet)
        {
            int setInfo = packet.ReadInt();

            int chestId = (setInfo >> 8) & 0xffff;
            Rarity chestRarity = (Rarity)(byte)(setInfo & 0xff);
            Vector3 position = packet.ReadVector3();

            int setInfo2 = packet.ReadInt();
            int firstWeaponId = ((setInfo2 >> 16) & 0xffff) - 1;
            int secondWeaponId = (setInfo2 & 0xffff) - 1;

            ChestManager.AddChest(chestRarity, position, firstWeaponId, secondWeaponId, chestId);
        }

        /// <summary>
        /// Sends hit reports by shooter. The local avatar's hits go out directly and also add to
        /// damage analytics. Shooter -4 is forwarded unchanged. Bot hits, from ids of 200 and
        /// above, are sent only for bots owned by the local avatar.
        /// </summary>
        private void SendPlayerHit(int shooterId, int victimInstance, int weaponId, int damage, bool buffApplied)
        {
            if (shooterId == AvatarManager.LocalAvatarId)
            {
                analyticsSender.AddInflictedDamage(damage);
                PacketTemplates.SendHitPacket(gameNetwork, shooterId, victimInstance, weaponId, damage, buffApplied);
                // A weapon whose modifier carries a buff sends a second hit with 0 damage, the
                // modifier's item and the buff flag set.
                ItemModifier itemModifier;
                if (AvatarManager.LocalAvatar.GetItemModifier(weaponId, out itemModifier) && itemModifier.buff != BuffType.None)
                {
                    PacketTemplates.SendHitPacket(gameNetwork, shooterId, victimInstance, itemModifier.item, 0, true);
                }
            }
            else if (shooterId == -4)
            {
                PacketTemplates.SendHitPacket(gameNetwork, shooterId, victimInstance, weaponId, damage, buffApplied);
            }
            else if (shooterId >= 200)
            {
                // Defaults to 50; for a found bot it is replaced by the bot's armor piercing
                // attribute, clamped to 0-100.
                int armorPiercing = 50;
                BotManager.BotController botController =
                    BotManager.bots.Find(b => b.avatarController.id == shooterId);
                if (botController != null)
                {
                    armorPiercing = (int) botController.avatarController.attributes
                        .GetCalculatedValue(AttributeType.ArmorPiercing);
                    armorPiercing = Mathf.Clamp(armorPiercing, 0, 100);

                    if (botController.avatarController.peerId == AvatarManager.LocalAvatarId)
                    {
                        // Finishing blows are sent with piercing 1 and nothing else.
                        if (weaponId == FinishingWeaponId)
                        {
                            PacketTemplates.SendBotHitPacket(gameNetwork, victimInstance, shooterId, damage, 1, weaponId, false);
                            return;
                        }
                        // Primary weapon hits report the bot's equipped primary weapon instead of
                        // the incoming weapon id.
                        if (Settings.Instance.itemSettings.Items[weaponId].data.slot == SlotType.PrimaryWeapon)
                        {
                            PacketTemplates.SendBotHitPacket(gameNetwork, victimInstance, shooterId,
                                damage, armorPiercing, botController.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon), buffApplied);
                        }
                        else
                        {
                            // Other bot damage is scaled by how many players remain. Example: 10
                            // alive of 20 gives 0.5, the factor lerps to 0.6, and 50 damage
                            // becomes 30; with everyone alive the factor is 0.2. These hits carry
                            // 0 piercing.
                            float powerCoefficient = (float)alivePlayersCount / Settings.Instance.totalPlayerCount;
                            float damageFactor = Mathf.Lerp(1f, 0.2f, powerCoefficient);
                            float realDamage = damageFactor * damage;
                            PacketTemplates.SendBotHitPacket(gameNetwork, victimInstance, shooterId, (int)realDamage, 0,
                                weaponId, buffApplied);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sent only while a local avatar exists. The vehicle id takes the upper 16 bits and damage
        /// the lower 16, followed by the vehicle's world position.
        /// </summary>
        private void SendVehicleHit(int shooterId, int vehicleId, int damage, Vector3 vehiclePosition)
        {
            if (AvatarManager.LocalAvatar != null)
            {
                IOutgoingPacket packet =
                    gameNetwork.CreatePacket(PacketKind.VehicleHit, PacketDeliveryIntent.UnreliableSequenced, false);

                packet.WriteInt(shooterId);
                packet.WriteInt((vehicleId << 16) | damage);
                PacketTemplates.WriteWorldPosition(packet, vehiclePosition, MapOffset);

                packet.Send();
            }
        }

        /// <summary>
        /// Only the local avatar's client reports a collision, and only when that avatar is the
        /// vehicle's driver, so one collision is reported once.
        /// </summary>
        private void SendVehicleCollision(int vehicleId, float magnitude)
        {
            Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(vehicleId);
            if (AvatarManager.LocalAvatar != null && vehicle != null &&
                vehicle.DriverId == AvatarManager.LocalAvatar.id)
            {
                PacketTemplates.SendVehicleCollisionPacket(gameNetwork,
                    vehicleId, magnitude);
            }
        }

        /// <summary>
        /// Maps the heading around the Y axis into 0-65535. Example: facing +X is 90 degrees,
        /// giving 90 / 360 * 65535 = 16383.75, stored as 16383.
        /// </summary>
        private int Get16BitAngle(Vector3 direction)
        {
            return (int)(Mathf.Repeat(Quaternion.LookRotation(direction, Vector3.up).eulerAngles.y, 360f) / 360f * 65535f);
        }

        /// <summary>
        /// Inverse of Get16BitAngle. Example: 16383 turns back into about 89.995 degrees, a flat
        /// unit vector pointing along +X.
        /// </summary>
        private Vector3 GetDirectionFrom16BitAngle(int angle)
        {
            return Quaternion.Euler(0f, (angle / 65535f) * 360f, 0f) * Vector3.forward;
        }

        /// <summary>
        /// Runs each frame. Init requests go out once a second until the first Init reply arrives.
        /// After that, and only while connected, it sends a sync request every 0.5 s, resends
        /// secure packets every 0.15 s, updates prediction and vehicle sync, runs the base game
        /// update and sends local state every 0.05 s.
        /// </summary>
        internal override void Update()
        {
            // More than 2 s without a sync reply marks the game busy.
            IsBusy = Mathf.Abs(Time.time - lastSyncPacketReceiveTime) > 2f;
            if (!IsReady && Time.unscaledTime >= nextInitTime && LocalClient != null)
            {
                SendInitRequest();
                nextInitTime = Time.unscaledTime + 1f;
            }

            if (!IsReady || gameNetwork.GameNetworkStatus != GameNetworkStatus.Connected || IsDisconnected)
            {
                return;
            }

            if (Time.unscaledTime >= nextClockTime)
            {
                SendSyncRequest();
                nextClockTime = Time.unscaledTime + 0.5f;
            }

            if (Time.unscaledTime >= nextSecurePacketTime)
            {
                // The index advances only when an entry is kept, because RemoveAt shifts the next
                // entry into the current slot.
                for (int i = 0; i < securePackets.Count;)
                {
                    SecurePacket securePacket = securePackets[i];
                    if (--securePacket.sendCount > 0)
                    {
                        securePacket.packet.SendWithoutDispose();
                        i++;
                    }
                    else
                    {
                        securePacket.packet.Send();
                        securePackets.RemoveAt(i);
                    }
                }
                nextSecurePacketTime = Time.unscaledTime + 0.15f;
            }
                
            playerNetworkPredictionManager.Update();
            vehicleNetworkSyncManager.Update();

            base.Update();

            if (Time.unscaledTime >= nextPacketTime)
            {
                AvatarController avatar = AvatarManager.LocalAvatar;

                // Without a live local avatar the state word stays 0 and the packet holds only the
                // time and that word; OnAvatarState then reads nothing further.
                bool avatarIsInited = avatar != null && avatar.CurrentState != AvatarController.State.None;
                int setInfo = 0;
                if (avatarIsInited)
                {
                    Buttons buttons = avatar.Buttons;
                    // Fire is cleared while the weapon is not ready, so peers never see shooting
                    // during a switch.
                    if (avatar.CurWeaponState != AvatarController.WeaponState.Ready)
                    {
                        buttons = buttons & (~Buttons.Fire); 
                    }

                    // Same bit layout OnAvatarState decodes: state in bits 0-3, buttons from bit
                    // 4, protection scaled to 0-255 from bit 7, initialised flag in bit 15, sprint
                    // in bit 16.
                    setInfo |= (byte)avatar.CurrentState;
                    setInfo |= ((int)buttons << 4);
                    setInfo |= (Mathf.RoundToInt(avatar.Protection * 255) << 7);
                    setInfo |= (avatarIsInited ? 1 : 0) << 15;
                    setInfo |= (avatar.IsSprint ? 1 : 0) << 16;
                }

                IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.AvatarState,
                    PacketDeliveryIntent.UnreliableSequenced, true);
                packet.WriteFloat(GameTime);
                packet.WriteInt(setInfo);

                if (avatarIsInited)
                {
                    // Packs each passive index plus 1 into its own byte, so up to four fit.
                    // Example: passives 3 and 7 give 4 | (8 << 8) = 2052.
                    int passiveSetInfo = 0;
                    int passiveCount = avatar.passiveSkills.Count;
                    for (int i = 0; i < passiveCount; i++)
                    {
                        int skillIndex = avatar.passiveSkills[i] + 1;
                        passiveSetInfo |= (skillIndex << (i * 8));
                    }
                    packet.WriteInt(passiveSetInfo);

                    packet.WriteInt(avatar.Equipment.itemHash);

                    if (avatar.CurrentState == AvatarController.State.Foot || avatar.CurrentState == AvatarController.State.Knee)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
                        packet.WriteVector3(avatar.NetworkVelocity);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));

                        // The low bits hold the attack consumable count, bit 16 the hidden flag
                        // and bits 17-19 the weapon state.
                        int setInfo2 = avatar.attackConumablesUsed;
                        if (avatar.Hidden)
                        {
                            setInfo2 |= 1 << 16;
                        }
                        setInfo2 |= ((int)avatar.CurWeaponState) << 17;
                        packet.WriteInt(setInfo2);
                    }
                    else if (avatar.CurrentState == AvatarController.State.InVehicle)
                    {
                        // Vehicle id in the low byte and seat from bit 8; only the driver, seat 1,
                        // appends the vehicle's transform, velocity and controls.
                        int setInfo2 = avatar.VehicleId;
                        setInfo2 |= (avatar.VehicleSeatId << 8);
                        packet.WriteInt(setInfo2);
                        if (avatar.VehicleSeatId == 1)
                        {
                            Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(avatar.VehicleId);
                            PacketTemplates.WriteWorldPosition(packet, vehicle.gameObject.transform.position,
                                MapOffset);
                            packet.WriteVector3(vehicle.rigidBody.rotation.eulerAngles);
                            packet.WriteVector3(vehicle.rigidBody.velocity);
                            packet.WriteInt(vehicle.controls.SaveToInt());
                        }
                    }
                    else if (avatar.CurrentState == AvatarController.State.UsingConsumable)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
                        packet.WriteVector3(avatar.Velocity);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));

                        int setInfo2 = avatar.attackConumablesUsed;
                        if (avatar.Hidden)
                        {
                            setInfo2 |= 1 << 16;
                        }
                        packet.WriteInt(setInfo2);

                        packet.WriteInt(avatar.chosenConsumable);
                        packet.WriteFloat(avatar.consumableUseEndTime);
                        packet.WriteInt(avatar.consumableUsageIndex);
                    }
                    else if (avatar.CurrentState == AvatarController.State.Gush)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
                        packet.WriteVector3(avatar.Velocity);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));

                        packet.WriteInt(avatar.consumableInApply);
                        packet.WriteFloat(avatar.consumableApplyEndTime);
                    }
                    else if (avatar.CurrentState == AvatarController.State.Stunned ||
                             avatar.CurrentState == AvatarController.State.Parachute)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));
                    }
                    else if (avatar.CurrentState == AvatarController.State.Dash || avatar.CurrentState == AvatarController.State.Roll)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.DashEndPosition, MapOffset);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));
                    }
                    else if (avatar.CurrentState == AvatarController.State.Finishing)
                    {
                        WriteFinishingState(packet, avatar);
                    }

                    // Mines, grenades, damage and bot states are flushed only on a tick where the
                    // local avatar is live.
                    SendConsumables();
                    SendBotsState();
                }

                // The bot death log is resent on every state tick, whatever the avatar's state.
                SendBotDeathLog();

                packet.Send();
                // One state packet every 0.05 s, about 20 per second.
                nextPacketTime = Time.unscaledTime + 0.05f;
            }

            AvatarController localAvatar = AvatarManager.LocalAvatar;
            if (localAvatar != null)
            {
                analyticsSender.distanceTraveled = localAvatar.DistanceTraveled;
            }

            analyticsSender.Update();
        }

        /// <summary>
        /// Sends one packet per locally simulated bot, addressed only to the peers near it; bots
        /// with no nearby peers send nothing. A dead or uninitialised bot still sends time, a zero
        /// flags word and its id, which OnBotState reads as 0 health.
        /// </summary>
        private void SendBotsState()
        {
            if (!IsReady || IsDisconnected)
            {
                return;
            }

            if (AvatarManager.LocalAvatar == null || AvatarManager.LocalAvatar.CurrentState == AvatarController.State.None)
            {
                return;
            }

            for (int i = 0; i < BotManager.bots.Count; i++)
            {
                BotManager.BotController bot = BotManager.bots[i];
                if (bot.nearAvatars.Count == 0)
                {
                    continue;
                }

                AvatarController avatar = bot.avatarController;
                bool avatarIsInited = avatar != null && avatar.CurrentState != AvatarController.State.None && avatar.Health > 0;
                int setInfo = 0;
                if (avatarIsInited)
                {
                    // Buttons are reported only while some are pressed and the weapon is ready, so
                    // a bot mid-switch sends 0 buttons.
                    bool hasMoved = avatar.Buttons != 0;
                    hasMoved &= (avatar.CurWeaponState == AvatarController.WeaponState.Ready);
                    
                    // Health takes bits 16 and up, the state bits 12-15, the buttons bits 10-11
                    // and the character type bits 8-9; the reader keeps two bits each for buttons
                    // and character type.
                    setInfo |= avatar.Health << 16;
                    setInfo |= (byte)avatar.CurrentState << 12;
                    setInfo |= (hasMoved ? (int)avatar.Buttons : 0) << 10;
                    setInfo |= (int)avatar.CharacterType << 8;
                }

                IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.BotState, 
                    PacketDeliveryIntent.UnreliableSequenced, bot.nearAvatars.ToArray());
                packet.WriteFloat(GameTime);
                packet.WriteInt(setInfo);
                packet.WriteInt(avatar.id);

                if (avatarIsInited)
                {
                    packet.WriteInt(avatar.Equipment.itemHash);

                    if (avatar.CurrentState == AvatarController.State.Foot ||
                        avatar.CurrentState == AvatarController.State.Knee)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
                        packet.WriteVector3(avatar.Velocity);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));

                        int setInfo2 = avatar.attackConumablesUsed;
                        if (avatar.Hidden)
                        {
                            setInfo2 |= 1 << 16;
                        }
                        setInfo2 |= ((int)avatar.CurWeaponState) << 17;
                        packet.WriteInt(setInfo2);
                    }
                    else if (avatar.CurrentState == AvatarController.State.InVehicle)
                    {
                        Debug.LogError("Why the hell is he in the truck?");
                    }
                    else if (avatar.CurrentState == AvatarController.State.UsingConsumable)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
                        packet.WriteVector3(avatar.Velocity);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));
                        
                        int setInfo2 = avatar.attackConumablesUsed;
                        if (avatar.Hidden)
                        {
                            setInfo2 |= 1 << 16;
                        }
                        packet.WriteInt(setInfo2);

                        packet.WriteInt(avatar.chosenConsumable);
                        packet.WriteFloat(avatar.consumableUseEndTime);
                        packet.WriteInt(avatar.consumableUsageIndex);
                    }
                    else if (avatar.CurrentState == AvatarController.State.Gush)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
                        packet.WriteVector3(avatar.Velocity);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));

                        packet.WriteInt(avatar.consumableInApply);
                        packet.WriteFloat(avatar.consumableApplyEndTime);
                    }
                    else if (avatar.CurrentState == AvatarController.State.Stunned ||
                             avatar.CurrentState == AvatarController.State.Parachute)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));
                    }
                    else if (avatar.CurrentState == AvatarController.State.Dash ||
                             avatar.CurrentState == AvatarController.State.Roll)
                    {
                        PacketTemplates.WriteWorldPosition(packet, avatar.DashEndPosition, MapOffset);
                        packet.WriteInt(Get16BitAngle(avatar.WishDirection));

                        int setInfo2 = avatar.attackConumablesUsed;
                        if (avatar.Hidden)
                        {
                            setInfo2 |= 1 << 16;
                        }
                        setInfo2 |= ((int)avatar.CurWeaponState) << 17;
                        packet.WriteInt(setInfo2);
                    }
                    else if (avatar.CurrentState == AvatarController.State.Finishing)
                    {
                        WriteFinishingState(packet, avatar);
                    }

                    // Remaining ticks of bleed, burn and stun, clamped to one byte each and packed
                    // low to high; inactive buffs stay 0.
                    int buffSetInfo = 0;
                    if (avatar.buffs[(int) BuffType.Bleed].isActive)
                    {
                        buffSetInfo |= Mathf.Clamp(avatar.buffs[(int) BuffType.Bleed].remainingTicks, 0, 255);
                    }
                    if (avatar.buffs[(int)BuffType.Burn].isActive)
                    {
                        buffSetInfo |= Mathf.Clamp(avatar.buffs[(int)BuffType.Burn].remainingTicks, 0, 255) << 8;
                    }
                    if (avatar.buffs[(int)BuffType.Stun].isActive)
                    {
                        buffSetInfo |= Mathf.Clamp(avatar.buffs[(int)BuffType.Stun].remainingTicks, 0, 255) << 16;
                    }
                    packet.WriteInt(buffSetInfo);
                }

                packet.Send();
            }
        }

        /// <summary>
        /// Late update is skipped while the game network is not connected.
        /// </summary>
        internal override void LateUpdate()
        {
            if (gameNetwork.GameNetworkStatus != GameNetworkStatus.Connected)
            {
                return;
            }

            base.LateUpdate();
        }

        /// <summary>
        /// Carries the current level time; the reply, handled by OnSync, returns it with the server
        /// time to measure round trip and offset.
        /// </summary>
        private void SendSyncRequest()
        {
            IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.Sync, PacketDeliveryIntent.Unreliable, false);
            packet.WriteFloat(Time.timeSinceLevelLoad);
            packet.Send();
        }

        private void SendInitRequest()
        {
            gameNetwork.CreatePacket(PacketKind.Init, PacketDeliveryIntent.Unreliable, false).Send();
        }

        /// <summary>
        /// Turns everything queued since the last tick by the mine, grenade and consumable systems
        /// into packets and empties each queue after sending. Placements, explosions and grenade
        /// events go through secure resends; damage goes through SendPlayerHit.
        /// </summary>
        private void SendConsumables()
        {
            for (int i = 0; i < mineManager.pendingMines.Count; i++)
            {
                MineManager.Mine mine = mineManager.pendingMines[i];
                IOutgoingPacket mineOutgoingPacket = gameNetwork.CreatePacket(PacketKind.Mine,
                    PacketDeliveryIntent.UnreliableSequenced, true);
                mineOutgoingPacket.WriteInt(mine.id);
                mineOutgoingPacket.WriteFloat(mine.startTime);
                mineOutgoingPacket.WriteVector3(mine.transform.localPosition);

                // The packet number comes after the mine's position.
                mineOutgoingPacket.WriteInt(serverPacketNumber++);
                SendSecurePacket(mineOutgoingPacket);
            }
            mineManager.pendingMines.Clear();
            for (int i = 0; i < mineManager.pendingMineExplosion.Count; i++)
            {
                IOutgoingPacket mineOutgoingPacket = gameNetwork.CreatePacket(PacketKind.MineExplosion,
                    PacketDeliveryIntent.UnreliableSequenced, true);
                mineOutgoingPacket.WriteInt(mineManager.pendingMineExplosion[i].mineId);
                mineOutgoingPacket.WriteFloat(mineManager.pendingMineExplosion[i].explosionTime);

                SendSecurePacket(mineOutgoingPacket);
            }
            mineManager.pendingMineExplosion.Clear();

            for (int i = 0; i < grenadeManager.pendingProjectiles.Count; i++)
            {
                GrenadeManager.Projectile instance = grenadeManager.pendingProjectiles[i];
                IOutgoingPacket directionOutgoing = gameNetwork.CreatePacket(PacketKind.Grenade,
                    PacketDeliveryIntent.UnreliableSequenced, true);
                directionOutgoing.WriteInt(instance.id);
                directionOutgoing.WriteFloat(instance.startTime);
                directionOutgoing.WriteVector4(new Vector4(instance.trajectory.startPosition.x, 
                    instance.trajectory.startPosition.y, 
                    instance.trajectory.startPosition.z, 
                    instance.trajectory.distance));
                // Only x and z of the direction are sent, paired with the two trajectory
                // coefficients; OnProjectile rebuilds y as 0.
                directionOutgoing.WriteVector4(new Vector4(instance.trajectory.direction.x, 
                    instance.trajectory.direction.z, 
                    instance.trajectory.a,
                    instance.trajectory.b));

                SendSecurePacket(directionOutgoing);
            }
            grenadeManager.pendingProjectiles.Clear();

            for (int i = 0; i < grenadeManager.pendingInterruption.Count; i++)
            {
                IOutgoingPacket directionOutgoing = gameNetwork.CreatePacket(PacketKind.GrenadeInterruption,
                    PacketDeliveryIntent.UnreliableSequenced, true);
                directionOutgoing.WriteInt(grenadeManager.pendingInterruption[i].projectileId);
                directionOutgoing.WriteVector3(grenadeManager.pendingInterruption[i].position);
                SendSecurePacket(directionOutgoing);
            }
            grenadeManager.pendingInterruption.Clear();

            for (int i = 0; i < grenadeManager.pendingDamage.Count; i++)
            {
                SendPlayerHit(grenadeManager.pendingDamage[i].culprit, grenadeManager.pendingDamage[i].victimAvatar,
                    grenadeManager.pendingDamage[i].itemId, grenadeManager.pendingDamage[i].damage,
                    grenadeManager.pendingDamage[i].buff);
            }
            grenadeManager.pendingDamage.Clear();

            for (int i = 0; i < mineManager.pendingDamage.Count; i++)
            {
                SendPlayerHit(mineManager.pendingDamage[i].culpritPeer, mineManager.pendingDamage[i].victimPeer,
                    mineManager.pendingDamage[i].weaponId, mineManager.pendingDamage[i].damage,
                    mineManager.pendingDamage[i].buffApplied);
            }
            mineManager.pendingDamage.Clear();

            // A healing use is sent once per new consume index, and only while the consume timer
            // is below 0.2.
            if (AvatarManager.LocalAvatar != null && AvatarManager.LocalAvatar.pendingConsumable >= 0
                && consumeIndex < consumablesManger.consumeIndex && consumablesManger.consumeTimer < 0.2f)
            {
                consumeIndex = consumablesManger.consumeIndex;
                // The item id is kept in the upper 16 bits of pendingConsumable.
                ConsumableItemData item = (ConsumableItemData)Settings.Instance.
                    itemSettings.Items[AvatarManager.LocalAvatar.pendingConsumable >> 16].data;
                ConsumableEffect effect = item.effect;
                if (effect == ConsumableEffect.Healing)
                {
                    int amount = (int)item.EffectHealth;
                    if (AvatarManager.LocalAvatar != null)
                    {
                        // The heal bonus is a percentage. Example: 50 base with a 20 bonus gives
                        // 10 extra, so 60; the clamp turns a negative total into 0.
                        float restoreBonus = AvatarManager.LocalAvatar.attributes.GetCalculatedValue(AttributeType.RelativeTakenHealBonus)
                                             * 0.01f * amount;
                        amount += (int)restoreBonus;
                        amount = Mathf.Clamp(amount, 0, amount);
                    }
                    IOutgoingPacket medkitOutgoing = gameNetwork.CreatePacket(PacketKind.Medkit,
                        PacketDeliveryIntent.UnreliableSequenced, false);
                    medkitOutgoing.WriteInt(serverPacketNumber++);
                    medkitOutgoing.WriteInt(amount);
                    SendSecurePacket(medkitOutgoing);
                }
            }
        }

        /// <summary>
        /// Sends every bot death entry since the server's last acknowledgement, prefixed by the
        /// current count. Example: acknowledgement 3 and BotPacketId 6 write 6, then the killer and
        /// victim of entries 3, 4 and 5. It repeats every tick until ClientState reports the new
        /// acknowledgement.
        /// </summary>
        private void SendBotDeathLog()
        {
            if (!IsReady || IsDisconnected)
            {
                return;
            }

            if (lastAcknowledgedBotDeathLog >= 0 && BotManager.BotPacketId > lastAcknowledgedBotDeathLog)
            {
                IOutgoingPacket botLogPacket = gameNetwork.CreatePacket(PacketKind.BotDeathLog,
                    PacketDeliveryIntent.UnreliableSequenced, false);

                botLogPacket.WriteInt(BotManager.BotPacketId);
                for (int i = lastAcknowledgedBotDeathLog; i < BotManager.BotPacketId; i++)
                {
                    botLogPacket.WriteInt(BotManager.botDeathLog[i].killerId);
                    botLogPacket.WriteInt(BotManager.botDeathLog[i].victimId);
                }

                botLogPacket.Send();
            }
        }

        /// <summary>
        /// Dropped before readiness or after disconnect; otherwise the base class applies the hit
        /// locally first, then it is reported.
        /// </summary>
        internal override void RequestHitPlayer(int shooterId, int victimInstance, int weaponId, int damage, bool buffApplied)
        {
            if (!IsReady || IsDisconnected)
            {
                return;
            }
            base.RequestHitPlayer(shooterId, victimInstance, weaponId, damage, buffApplied);
            SendPlayerHit(shooterId, victimInstance, weaponId, damage, buffApplied);
        }

        /// <summary>
        /// Only a successful pickup, item id 0 or more, is reported: a removal LootState (option 0)
        /// with the instance in the upper 16 bits, sent securely, plus pickup analytics by slot.
        /// </summary>
        internal override int RequestItemPickup(int instanceId, out int pickedUpCount)
        {
            int itemId = base.RequestItemPickup(instanceId, out pickedUpCount);

            if (itemId >= 0)
            {
                IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.LootState,
                    PacketDeliveryIntent.UnreliableSequenced, true);
                packet.WriteInt(0);
                packet.WriteInt((instanceId << 16) |itemId);
                packet.WriteInt(serverPacketNumber++);
                SendSecurePacket(packet);
                analyticsSender.AddPickedUpLoot(itemId);
                ItemData itemData = Settings.Instance.itemSettings.Items[itemId].data;
                if (itemData.slot == SlotType.Consumables)
                {
                    analyticsSender.AddPickedUpConsumable();
                }
                else if (itemData.slot == SlotType.PrimaryWeapon)
                {
                    analyticsSender.AddPickedUpWeapon();
                }
            }

            return itemId;
        }

        /// <summary>
        /// Secure request carrying the armor amount followed by the packet number.
        /// </summary>
        internal override void RequestGiveArmor(int armor)
        {
            IOutgoingPacket producePacket = gameNetwork.CreatePacket(PacketKind.GiveArmor,
                PacketDeliveryIntent.UnreliableSequenced, false);
            producePacket.WriteInt(armor);
            producePacket.WriteInt(serverPacketNumber++);
            SendSecurePacket(producePacket);
        }
        /// <summary>
        /// Places the item locally under an instance id that belongs to this client and broadcasts
        /// it. The option word is 0x10000, plus bit 0 for the throw arc, so it is never 0 and never
        /// read as a removal. Negative item ids are ignored.
        /// </summary>
        internal override void RequestItemDrop(int itemId, Vector3 position, bool applyParabolicTrajectory = false)
        {
            if (itemId < 0)
            {
                return;
            }
            // Example: client 3 with instanceOffset 12 gives 1512; each client counts in its own
            // block of 500.
            int instanceId = LocalClientId * 500 + LootManager.instanceOffset++;
            LootManager.SetItem(instanceId, itemId,
                position);
            if (applyParabolicTrajectory)
            {
                LootManager.ApplyParabolicTrajectory(instanceId);
            }

            IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.LootState,
                PacketDeliveryIntent.UnreliableSequenced, true);
            packet.WriteInt(0x10000 | (applyParabolicTrajectory ? 0x1 : 0));
            packet.WriteInt((instanceId << 16) | itemId);
            packet.WriteVector3(position);
            SendSecurePacket(packet);
        }

        /// <summary>
        /// Shifts both weapon ids up by 1 so -1, an empty slot, travels as 0; OnChestDrop subtracts
        /// it again. Nothing is sent when the base class returns a negative id.
        /// </summary>
        internal override int RequestChestDrop(Rarity rarity, Vector3 position, int weapon1, int weapon2)
        {
            int chestId = base.RequestChestDrop(rarity, position, weapon1, weapon2);
            
            if (chestId < 0)
            {
                return chestId;
            }
            weapon1 ++;
            weapon2 ++;

            IOutgoingPacket chestPacket = gameNetwork.CreatePacket(PacketKind.ChestDrop,
                PacketDeliveryIntent.UnreliableSequenced, true);
            chestPacket.WriteInt((chestId << 8) | (int)rarity);
            chestPacket.WriteVector3(position);
            chestPacket.WriteInt((weapon1 << 16) | weapon2);
            SendSecurePacket(chestPacket);

            return chestId;
        }

        internal override void RequestAirdropOpen(int id)
        {
            IOutgoingPacket airdropPacket = gameNetwork.CreatePacket(PacketKind.AirdropOpen,
                PacketDeliveryIntent.UnreliableSequenced, true);
            airdropPacket.WriteInt(id);
            SendSecurePacket(airdropPacket);
        }

        internal override void RequestChestOpen(int id)
        {
            IOutgoingPacket chestPacket = gameNetwork.CreatePacket(PacketKind.ChestOpen,
                    PacketDeliveryIntent.UnreliableSequenced, true);
            chestPacket.WriteInt(id);
            SendSecurePacket(chestPacket);
        }

        /// <summary>
        /// Secure request with the packet number first and the item id second; SpawnAvatar writes
        /// the same layout.
        /// </summary>
        internal override void RequestApplyBuff(int itemId)
        {
            IOutgoingPacket requestPacket = gameNetwork.CreatePacket(PacketKind.ApplyBuff,
                PacketDeliveryIntent.UnreliableSequenced, false);
            requestPacket.WriteInt(serverPacketNumber++);
            requestPacket.WriteInt(itemId);
            SendSecurePacket(requestPacket);
        }

        /// <summary>
        /// Damage inflicted by the local avatar is also added to analytics.
        /// </summary>
        internal override void RequestMineHit(int mineId, int shooterId, int damage)
        {
            IOutgoingPacket producePacket = gameNetwork.CreatePacket(PacketKind.TurretHit,
                PacketDeliveryIntent.UnreliableSequenced, false);
            producePacket.WriteInt(mineId);
            producePacket.WriteInt(shooterId);
            producePacket.WriteInt(damage);
            SendSecurePacket(producePacket);
            if (shooterId == AvatarManager.LocalAvatarId)
            {
                analyticsSender.AddInflictedDamage(damage);
            }
        }

        /// <summary>
        /// Routes a hit on a bot. Hits on a finishing bot count only with the finishing weapon. The
        /// hit is applied directly when the local avatar owns the bot; otherwise it goes securely
        /// to the owning peer as RemoteBotHit, and a hit by the local avatar also marks the bot
        /// with DeathMark.
        /// </summary>
        internal override void RequestHitBot(int victimId, int shooterId, int weaponId, int damage, int piercing,
            bool buffApplied)
        {
            if (!IsReady || IsDisconnected)
            {
                return;
            }
            AvatarController victimController = AvatarManager.GetAvatar(victimId);
            if (victimController == null || !victimController.IsBot)
            {
                return;
            }

            if (victimController.CurrentState == AvatarController.State.Finishing && weaponId != FinishingWeaponId)
            {
                return;
            }

            if (shooterId == AvatarManager.LocalAvatarId)
            {
                analyticsSender.AddInflictedDamage(damage);
                analyticsSender.SetLastHitWeaponId(victimId, weaponId);
            }

            if (victimController.peerId == AvatarManager.LocalAvatarId)
            {
                BotManager.HitBot(shooterId, victimController, weaponId, damage, buffApplied, false);
            }
            else
            {
                // Piercing from bit 16, damage in bits 1-15, buff flag in bit 0.
                int setInfo = 0;
                setInfo |= (piercing << 16);
                setInfo |= damage << 1;
                setInfo |= buffApplied ? 1 : 0;
                IOutgoingPacket producePacket = gameNetwork.CreatePacket(PacketKind.RemoteBotHit,
                    PacketDeliveryIntent.UnreliableSequenced, new int[] { victimController.peerId });
                producePacket.WriteInt(setInfo);
                producePacket.WriteInt(weaponId);
                producePacket.WriteInt(shooterId);
                producePacket.WriteInt(victimId);
                SendSecurePacket(producePacket);

                if (shooterId == AvatarManager.LocalAvatarId)
                {
                    AvatarManager.LocalAvatar?.DeathMark(victimController.id, weaponId);
                }
            }
        }

        internal void RequestTestBot(BotTest botTest)
        {
        }

        internal override void SendAnalyticsUseConsumable(ConsumableItemData consumable)
        {
            analyticsSender.SendUseConsumable(consumable);
        }

        /// <summary>
        /// Reports leaving the match with the current placing, alive count plus one.
        /// </summary>
        internal override void SendAnalyticsExitMatch()
        {
            analyticsSender.SetMatchFinished(alivePlayersCount + 1, AnalyticsSender.MatchFinishReason.ExitMenu);
        }

        /// <summary>
        /// A finishing blow on a bot is sent as a bot hit large enough to cross from the knee state
        /// to death. Example: deathHealth -50 and a knee maximum of 100 give 150. A bot killer also
        /// gains the adrenaline buff. The finishing hit itself goes securely with the killer id in
        /// the upper 16 bits and the victim in the lower 16.
        /// </summary>
        internal override void RequestFinishingHit(int killerId, int victimId)
        {
            AvatarController victim = AvatarManager.GetAvatar(victimId);
            if (victim == null)
            {
                return;
            }

            if (victim.IsBot)
            {
                int damage = Mathf.Abs(Settings.Instance.kneeStateSettings.deathHealth) + 
                             Settings.Instance.kneeStateSettings.kneeStateMaxHealth;
                RequestHitBot(victimId, killerId, FinishingWeaponId, damage, 1, false);
            }

            AvatarController killer = AvatarManager.GetAvatar(killerId);
            if (killer != null && killer.IsBot)
            {
                float time = Settings.Instance.kneeStateSettings.adrenalineBuffTime;
                float buffAmount = Settings.Instance.kneeStateSettings.adrenalineBuffAmount;
                killer.AddBuff(BuffType.FinishingAdrenaline, (int)time, 1f, buffAmount, buffAmount);
            }

            IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.FinishingHit, 
                PacketDeliveryIntent.UnreliableSequenced, false);

            int info = 0;
            info |= killerId << 16;
            info |= victimId;
            packet.WriteInt(info);

            SendSecurePacket(packet);
        }

        /// <summary>
        /// Reads the finishing word written by WriteFinishingState: bit 0 says a finish is active,
        /// bits 16-31 hold the finisher and bits 1-15 the target. If the target is already in a
        /// finish, the higher finisher id wins. Example: target fighting opponent 5 and a new
        /// finisher 9 cancel both sides of that finish; a new finisher 3 is ignored.
        /// </summary>
        private void ProcessFinishingStatePacket(IIncomingPacket packet)
        {
            int info = packet.ReadInt();
            if (System.Convert.ToBoolean(info & 0x1))
            {
                int fromId = (info >> 16) & 0xffff;
                int toId = (info >> 1) & 0x7fff;
                
                AvatarController from = AvatarManager.GetAvatar(fromId);
                AvatarController to = AvatarManager.GetAvatar(toId);

                if (from == null || to == null)
                {
                    return;
                }

                if (to.CurrentState == AvatarController.State.Finishing)
                {
                    if (to.FinishingOpponentId < fromId)
                    {
                        AvatarController toOpponent = AvatarManager.GetAvatar(to.FinishingOpponentId);
                        if (toOpponent != null)
                        {
                            toOpponent.CancelFinishing();
                        }
                        to.CancelFinishing();
                    }
                    else
                    {
                        return;
                    }
                }

                // No finish starts if the finisher is already finishing or either avatar is in
                // state None.
                if (from.CurrentState == AvatarController.State.Finishing || 
                    from.CurrentState == AvatarController.State.None ||
                    to.CurrentState == AvatarController.State.None)
                {
                    return;
                }

                from.FinishingKiller(to);
            }
        }

        private void WriteFinishingState(IOutgoingPacket packet, AvatarController avatar)
        {
            // A finish is reported only when the avatar has a target and no knee state buff;
            // otherwise the word is 0.
            bool canFinish = avatar.CanFinishEnemy != null && !avatar.HasKneeStateBuff;
            int info = canFinish ? 1 : 0;
            if (canFinish)
            {
                info |= avatar.id << 16;
                info |= avatar.CanFinishEnemy.id << 1;
            }
            packet.WriteInt(info);
        }

        /// <summary>
        /// Applies a match result only once initialisation is complete and the game state is
        /// active. A result for another match id is ignored, and a kicked player goes back to the
        /// main menu instead of seeing the results screen.
        /// </summary>
        private void ProcessMatchResult()
        {
            if (!InitComplete || Main.CurrentState != Main.State.Game)
            {
                return;
            }

            if (gameNetwork.MatchResultInfo != null)
            {
                if (gameNetwork.MatchResultInfo.matchId != gameNetwork.MatchInfo.matchId)
                {
                    return;
                }
                if (gameNetwork.MatchResultInfo.playerKicked)
                {
                    Main.LoadMainMenu(true, false);
                    return;
                }
            }
            HUD.matchFinishedScreen.SetMatchResultInfo(gameNetwork.MatchResultInfo, gameNetwork.PlayerRatingInfo,
                gameNetwork.IsRatingAccessed);
        }

        /// <summary>
        /// The following overrides only forward knee, stand-up, bot knee, disconnect and knife
        /// button events to the analytics sender.
        /// </summary>
        internal override void LocalPlayerKnee()
        {
            analyticsSender.AddLocalPlayerKnee();
        }

        internal override void LocalPlayerStandup()
        {
            analyticsSender.LocalPlayerStandup();
        }

        internal override void BotKneeByLocalPlayer(int weaponId)
        {
            analyticsSender.AddBotKneeByLocalPlayer(weaponId);
        }

        internal void AddDisconnectTime(float time)
        {
            analyticsSender.AddDisconnectTime(time);
        }

        internal void DisconnectWindowStateChange(bool isOpen, int windowIndex, float totalTime)
        {
            analyticsSender.DisconnectWindowStateChange(isOpen, windowIndex, totalTime);
        }

        internal override void KnifeButtonPressed()
        {
            analyticsSender.KnifeButtonPressed();
        }
    }
}
