/*
 * Runs the AI for bot avatars on this client. Update is called once per frame. It spawns local
 * bots on timers tied to game time, ticks buffs and handles deaths of local bots, and walks remote
 * bots away until their data goes stale. For each living local bot it runs ProcessAI (perception,
 * strategy choice through DoThink, then one Do* method), then ProcessBotView, which turns the
 * chosen target, look, offset and queued consumable into NavMeshAgent movement and avatar inputs.
 * BotController holds the per-bot state these steps share, mostly timers that count up or down and
 * are forced to 99 to trigger an immediate replan. Damage reaches bots through HitBot and
 * ExplodeBots, and a drop to zero health goes through KillBot. Placement helpers choose among way
 * points, loot points and stealth-zone points, filtered by the zone data from ZoneInfoProcessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.Chest;
using Client.Game.Items;
using Client.Game.Zone;
using Client.Lobby.CharCustomization;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.AI;
using ItemData = Client.Lobby.CharCustomization.ItemData;

namespace Client.Game
{
    /// <summary>
    /// Keeps two lists. bots holds bots spawned by this peer, which it fully simulates. remoteBots
    /// holds bots announced by other peers, which it only moves when their owner stops sending
    /// data. Every bot avatar id is at or above BotAvatarIdOffset.
    /// </summary>
    public class BotManager
    {
        /// <summary>
        /// ProcessAI dispatches Retreat, SeekLoot, Chase, AttackMove and Ambush to their Do*
        /// methods. StandBy and Move have no case there, so a bot holding either one still updates
        /// perception and timers but plans no movement. SeekLoot is the first value, so it is the
        /// strategy of a freshly created controller.
        /// </summary>
        public enum BotStrategy
        {
            SeekLoot,
            Chase,
            AttackMove,
            Retreat,
            Ambush,
            StandBy,
            Move
        }

        public enum BotTemperament
        {
            Agressive,
            Stealth,
        }

        /// <summary>
        /// Per-bot state shared by ProcessAI, DoThink, the Do* strategy methods and ProcessBotView.
        /// Timers that count up (strategyTimer, tacticTimer) are compared with thresholds. Setting
        /// one to 99 forces a replan the next time it is checked, and a negative value delays that
        /// replan.
        /// </summary>
        public class BotController
        {
            /// <summary>
            /// Chosen by DoThink. It is forced to Retreat while the avatar is on its knees, and to
            /// Chase when an ambush bot is revealed.
            /// </summary>
            public BotStrategy strategy;

            public AvatarController avatarController;
            /// <summary>
            /// Set to null when a local bot's death is processed. The deathProcessed flag keeps
            /// later code from touching it.
            /// </summary>
            public NavMeshAgent navAgent;
            public string name;
            /// <summary>
            /// Id of the avatar being chased, or -1 for none. Remote bots use -10 to mark that
            /// their escape path has already been set, so it is not recalculated every frame.
            /// </summary>
            public int targetId;
            /// <summary>
            /// Smoothed velocity used only in manual movement, when navEnabled is false. It carries
            /// over between frames so acceleration stays limited.
            /// </summary>
            public Vector3 velocity;
            public float speed;
            /// <summary>
            /// Cleared at the start of each ProcessAI pass and set by DoChase. ProcessBotView turns
            /// it into the Fire button, and the buff loop ends Invisibility while it is set.
            /// </summary>
            public bool fire;
            /// <summary>
            /// Desired facing. ProcessBotView rotates WishDirection toward it each frame.
            /// </summary>
            public Vector3 look;
            /// <summary>
            /// Direction of manual movement when navEnabled is false. ProcessBotView multiplies it
            /// by speed, so it is normally kept normalized or zero.
            /// </summary>
            public Vector3 offsetVector;
            public Vector3 target;

            /// <summary>
            /// True means the agent follows its NavMesh path. False means ProcessBotView moves the
            /// agent directly along offsetVector.
            /// </summary>
            public bool navEnabled;

            /// <summary>
            /// Item id queued for use, or -1. ProcessBotView uses it once consumableTimer has run
            /// out and the item is off cooldown, then clears it back to -1.
            /// </summary>
            public int consumable = -1;
            public float consumableTimer = 3;
            /// <summary>
            /// In DoChase, aiming and firing update every frame, but movement and weapon choice are
            /// replanned only when this runs out, every 0.3 to 0.8 seconds.
            /// </summary>
            public float reactionTimer;
            /// <summary>
            /// Counts down. At zero it is refilled with 11 times a reaction time (3.3 to 8.8
            /// seconds) and strafeLeft flips.
            /// </summary>
            public float strafeTimer = 4;
            public float strategyTimer = 3;
            public float tacticTimer = 3;
            public float switchTimer = 3;
            /// <summary>
            /// Seconds spent within 3.2 units of any loot item. A pickup happens at 1.5 seconds,
            /// and the timer resets to zero when no item is near.
            /// </summary>
            public float lootTimer;
            /// <summary>
            /// Advanced only on one frame in five, by five times deltaTime, so it tracks real time
            /// roughly. A chest is unpacked at 80% of the configured open time.
            /// </summary>
            public float chestTimer;
            public float visitTimer;
            /// <summary>
            /// After sprinting stops, this is set to 2, and sprinting cannot restart until it
            /// reaches zero.
            /// </summary>
            public float sprintTimer = 3;

            public bool strafeLeft;
            /// <summary>
            /// Set once a remote bot has picked its escape target, so the way-point search runs
            /// only once per bot.
            /// </summary>
            public bool goAway;
            /// <summary>
            /// Set when the death of a bot has been handled. Every loop skips such bots, but they
            /// stay in their list until RemoveBot is called.
            /// </summary>
            public bool deathProcessed;

            public float bravery;

            /// <summary>
            /// Non-bot avatars within 35 units, with the local avatar removed after aloneTimer has
            /// been updated.
            /// </summary>
            public List<int> nearAvatars = new List<int>();
            /// <summary>
            /// Key into LootManager.items for the item the bot is heading to, or -1. The pickup
            /// block in ProcessAI runs only while this is set.
            /// </summary>
            public int targetItemIntance = -1;
            /// <summary>
            /// Every live avatar within 25 units, bots included.
            /// </summary>
            public List<int> detectedAvatars = new List<int>();
            /// <summary>
            /// Avatars within 20 units with an unblocked eye-to-eye line (Linecast on layer mask
            /// 1).
            /// </summary>
            public List<int> visibleAvatars = new List<int>();
            public List<int> detectedItems = new List<int>();
            public List<int> detectedChests = new List<int>();
            /// <summary>
            /// Child indices of the loot-point transform that were visited recently. ProcessAI
            /// keeps only the last three, so older points become eligible again.
            /// </summary>
            public List<int> visitedLootPoints = new List<int>();

            public bool retreat;
            /// <summary>
            /// Presses the Seat button each frame while set. DoThink chooses Ambush whenever it is
            /// still set at think time.
            /// </summary>
            public bool isSeat;
            public bool wantSprint;
            public bool wantItem;
            public bool wantFinish;
            /// <summary>
            /// Bot spawned hidden at a fixed parking position. Update reveals it next to the local
            /// player when the player is near a bush point and alone.
            /// </summary>
            public bool surpriseAmbush;
            /// <summary>
            /// Previous health, detected count and attacker count. ProcessAI compares them with the
            /// current values to pull the next DoThink forward.
            /// </summary>
            public float oldHp;
            public int oldDetectedAvatars;
            public int oldAttackingAvatars;

            /// <summary>
            /// Maps shooter id to the Time.time of that shooter's last hit on this bot, written by
            /// HitBot.
            /// </summary>
            internal Dictionary<int, float> lastDamageFrom = new Dictionary<int, float>();

            /// <summary>
            /// Maps item id to a base time. An item may be used again once this base plus the
            /// item's Cooldown is below Time.time. Random offsets written here stagger use.
            /// </summary>
            public Dictionary<int, float> itemUseTime = new Dictionary<int, float>(16);

            public Queue<string> botMinds = new Queue<string>(64);

            /// <summary>
            /// Per buff type, the seconds accumulated toward the next tick, with the fraction
            /// carried between frames.
            /// </summary>
            public float[] buffTime = new float[(int) BuffType.Count];


            /// <summary>
            /// Clamped to 0..10 seconds. Before the late phase, a bot that reaches 10 is killed by
            /// Update.
            /// </summary>
            public float aloneTimer;
        }

        internal readonly GameManager gameManager;

        /// <summary>
        /// One entry per local bot death that happens while the local avatar is alive. BotPacketId
        /// is incremented with each entry.
        /// </summary>
        internal List<BotDeathLog> botDeathLog = new List<BotDeathLog>(16);
        internal readonly List<BotController> bots = new List<BotController>(32);
        internal readonly List<BotController> remoteBots = new List<BotController>(32);
        /// <summary>
        /// Ids at or above this value belong to bots. Local bots get 200 + 50 × local avatar id + a
        /// running instance number; for example, local id 2 and instance 3 give 303.
        /// </summary>
        internal const int BotAvatarIdOffset = 200;
        /// <summary>
        /// Lifetime cap on local spawns, compared with botSpawnedCount, not with the current size
        /// of bots.
        /// </summary>
        internal int BotCount;

        internal int BotPacketId;

        /// <summary>
        /// Post-incremented in InitBot, so the first bot uses instance 0. The easy-mode checks that
        /// compare ids or this counter with 3 and 4 therefore pick out the first three bots.
        /// </summary>
        int botInstanceId;
        /// <summary>
        /// Grows as players die. With x = 1 - alive/total clamped to 0..1, the result is Lerp(min,
        /// max, x²). Example: 60 total and 30 alive give x = 0.5, so the result is a quarter of the
        /// way from min to max. With everyone alive it is min; near the end it approaches max.
        /// </summary>
        internal float BotPowerMultiplier
        {
            get
            {
                float x = 1 - Mathf.Clamp01((float) gameManager.alivePlayersCount / Settings.Instance.totalPlayerCount);

                float diff = x * x;

                return Mathf.Lerp(Settings.Instance.botSettings.botDamageMultiplierMin,
                    Settings.Instance.botSettings.botDamageMultiplierMax, diff);
            }
            set { }
        }

        int botSpawnedCount = 0;

        /// <summary>
        /// Children of the scene object BotWayPoints. They serve as spawn, escape and travel
        /// points.
        /// </summary>
        Transform botWayPoints;
        /// <summary>
        /// Children of the scene object ChestSpawnPoints, used as SeekLoot destinations and indexed
        /// by child order in visitedLootPoints.
        /// </summary>
        Transform botLootPoints;
        /// <summary>
        /// Stealth zones with enableInvisible set. The list only shrinks: points near the player
        /// and points used by an ambush are removed.
        /// </summary>
        List<StealthAvatarZone> botBushPoints;

        /// <summary>
        /// Shared by all remote bots. Each one set its path to whatever value this held when its
        /// own search ran.
        /// </summary>
        internal Vector3 botFakeTarget = Vector3.zero;

        /// <summary>
        /// Default and Vehicle layers, used by DoChase's sphere casts so strafing slides off walls
        /// and vehicles.
        /// </summary>
        int collisionMask;

        /// <summary>
        /// Spawning needs this above 10. It stays at 2 while there is no local avatar, so the first
        /// bot appears about 8 seconds after the local avatar exists.
        /// </summary>
        float initTimer = 8;
        float bushPointsCheckTimer = 1;

        List<Vector3> spawnPointsBuffer = new List<Vector3>(128);

        /// <summary>
        /// Latched once GameTime passes 190 inside the spawn loop. After that, ambush bots are no
        /// longer created, alone bots are not killed, loot points are not tracked and more mines
        /// are placed.
        /// </summary>
        bool botPartyStarted;

        /// <summary>
        /// Static because CalculatePorabolicTrajectory is static. It is assigned in the
        /// constructor, so a BotManager must exist before that method is used.
        /// </summary>
        static int trajectoryLayerMask;
        
        /// <summary>
        /// The scene must contain objects named BotWayPoints and ChestSpawnPoints. GameObject.Find
        /// returns null otherwise, and reading .transform then throws.
        /// </summary>
        internal BotManager(GameManager gameManager)
        {
            // The ~ inverts the mask. Grenade arcs hit every layer except vehicles, players,
            // items, shields and the other listed layers.
            trajectoryLayerMask = ~LayerMask.GetMask(
                "Vehicle", "VehicleBody", "Ignore Raycast", "Bounding", "Shield", "Item",
                "Player", "PlayerHitCollider");
            collisionMask = LayerMask.GetMask("Default", "Vehicle");
            botWayPoints = GameObject.Find("BotWayPoints").transform;

            botLootPoints = GameObject.Find("ChestSpawnPoints").transform;
            this.gameManager = gameManager;
            botBushPoints = UnityEngine.Object.FindObjectsOfType<StealthAvatarZone>().Where(p => p.enableInvisible).ToList();
        }

        /// <summary>
        /// Ids below BotAvatarIdOffset are ignored. The death itself is applied first. The log
        /// entry and the packet counter change only while the local avatar is alive, so deaths seen
        /// by a dead or absent local player are not logged.
        /// </summary>
        internal void KillBot(int killerId, int victimId, int damage = 0)
        {
            if (victimId >= BotAvatarIdOffset)
            {
                BotDeath(killerId, victimId, false, damage);

                if (gameManager.AvatarManager.LocalAvatar == null ||
                    gameManager.AvatarManager.LocalAvatar.CurrentState == AvatarController.State.Dead)
                {
                    return;
                }

                botDeathLog.Add(new BotDeathLog
                {
                    killerId = killerId,
                    victimId = victimId
                });

                BotPacketId++;
            }
        }

        /// <summary>
        /// Computes a death impulse from killer, victim and damage and hands it to OnDeath. A call
        /// with isLocal set does nothing for an avatar whose peerId is the local avatar id.
        /// </summary>
        internal void BotDeath(int killerId, int victimId, bool isLocal, int damage = 0)
        {
            AvatarController killedAvatarController = gameManager.AvatarManager.GetAvatar(victimId);

            if (killedAvatarController is null)
            {
                return;
            }

            if (isLocal && killedAvatarController.peerId == gameManager.AvatarManager.LocalAvatarId)
            {
                return;
            }

            var impulse = gameManager.GetDeathShotImpulse(
                gameManager.AvatarManager.GetAvatar(killerId), killedAvatarController, damage,
                Vector3.zero);

            killedAvatarController.OnDeath(impulse);
        }

        /// <summary>
        /// Names are generated from the game's random seed plus the id, so peers that share that
        /// seed and id get the same name. The id equal to BotAvatarIdOffset also adds a Unity
        /// random 0..99, so its name is not reproducible.
        /// </summary>
        internal string PopBotName(int id)
        {
            ulong seed = gameManager.random.GetSeed() + (ulong) id;

            if (id == BotAvatarIdOffset)
                seed += (ulong) UnityEngine.Random.Range(0, 100);

            return RandomUserGenerator.GenerateRandomUserName(seed);
        }

        /// <summary>
        /// Searches local bots newest first. Remote bots and unknown ids fall back to PopBotName,
        /// which regenerates the name from the seed.
        /// </summary>
        internal string GetBotName(int id)
        {
            for (int i = (bots.Count - 1); i >= 0; i--)
            {
                if (bots[i].avatarController.id == id)
                {
                    return bots[i].name;
                }
            }

            return PopBotName(id);
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not shift unvisited entries. Squared distances avoid
        /// a square root; a 10 unit radius becomes a threshold of 100.
        /// </summary>
        void RemoveBushPointsNear(Vector3 pos, float distance)
        {
            float k = distance * distance;

            for (int i = (botBushPoints.Count - 1); i >= 0; i--)
            {
                if (((botBushPoints[i].transform.position - pos).sqrMagnitude < k))
                {
                    botBushPoints.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Spawns bots, kills alone bots, drives remote bots, then ticks buffs and runs AI and view
        /// for each local bot. The spawning part needs a living local avatar.
        /// </summary>
        internal void Update()
        {
            initTimer += Time.deltaTime;
            bushPointsCheckTimer -= Time.deltaTime;

            if (gameManager.AvatarManager.LocalAvatar == null)
            {
                initTimer = 2;
            }

            if (gameManager.AvatarManager.LocalAvatar != null &&
                gameManager.AvatarManager.LocalAvatar.CurrentState != AvatarController.State.Dead)
            {
                // Every 3 seconds, bush points within 10 units of the player are dropped, so later
                // ambushes and hide spots avoid places the player has already been close to.
                if (bushPointsCheckTimer <= 0)
                {
                    Vector3 myPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;

                    RemoveBushPointsNear(myPos, 10);

                    bushPointsCheckTimer = 3;
                }

                // Each pass sets initTimer below 10, so at most one bot is spawned or revealed per
                // frame. The loop form lets break and continue end the attempt.
                while (initTimer > 10 && botSpawnedCount < BotCount)
                {
                    initTimer = 0f;

                    // Late phase. The next attempt comes about 2.73 seconds later (10 - 7.27), and
                    // a waiting ambush bot is revealed before any new bot is created.
                    if (gameManager.GameTime > 190)
                    {
                        if (!botPartyStarted)
                        {
                            botPartyStarted = true;
                        }

                        initTimer = 7.27f;

                        //Spawn ambush bots
                        bool didSpawnAmbushBot = false;
                        // Reveals the first waiting ambush bot at a spawn point near the zone
                        // edge. The -5 timers delay its next think and chase replan, and isSeat
                        // makes the next DoThink choose Ambush.
                        foreach (BotController bot1 in bots)
                        {
                            if (bot1.surpriseAmbush)
                            {
                                bot1.avatarController.character.transform.position = GetSpawnPoint(true);
                                bot1.navAgent.enabled = true;
                                bot1.surpriseAmbush = false;
                                bot1.strategy = BotStrategy.Chase;
                                bot1.strategyTimer = -5;
                                bot1.tacticTimer = -5;
                                bot1.isSeat = true;
                                didSpawnAmbushBot = true;
                                break;
                            }
                        }

                        if (didSpawnAmbushBot)
                        {
                            continue;
                        }

                        // A new late-phase bot is placed with the aroundCircle rules of
                        // GetSpawnPoint.
                        if (InitBot(true) == null)
                        {
                            Debug.LogError("Cannot spawn a bot!");
                            break;
                        }

                        continue;
                    }

                    var rnd = UnityEngine.Random.value;

                    // Expected count for this game time, minus the avatars the local player has
                    // seen. Example: at GameTime 60 the expected count is 2, and a player who has
                    // seen 3 avatars gives -1.
                    int detectedAvatarsCount = (GetDetectedAvatarsCount() -
                                                gameManager.AvatarManager.LocalAvatar.seenAvatars.Count);

                    // Before the late phase no more than three local bots exist at once. A surplus
                    // of more than one stops spawning entirely.
                    if (bots.Count > 2 || detectedAvatarsCount < -1)
                    {
                        break;
                    }

                    //Simulate AOI!
                    if (detectedAvatarsCount < 0)
                    {
                        if (rnd < 0.8f)
                        {
                            break;
                        }
                    }
                    else if (detectedAvatarsCount < 1)
                    {
                        if (rnd < 0.55f)
                        {
                            break;
                        }
                    }
                    else if (detectedAvatarsCount < 2)
                    {
                        if (rnd < 0.25f)
                        {
                            break;
                        }
                    }

                    BotController botController = InitBot();

                    if (botController == null)
                    {
                        Debug.LogError("Cannot spawn a bot!");
                        break;
                    }
                }
            }

            // Before the late phase, one bot per frame that has had no non-bot within 35 units for
            // 10 seconds is killed. With 50% chance a 1000-damage explosion of radius 3 is set off
            // at its position under its own id; otherwise it takes a 1000-damage self hit.
            if (!botPartyStarted)
            {
                foreach (BotController bot in bots)
                {
                    if (bot.aloneTimer >= 10 && !bot.deathProcessed && bot.avatarController.Health > 0)
                    {
                        if (UnityEngine.Random.value < 0.5f)
                        {
                            gameManager.mineManager.Explosion(bot.avatarController.id, 1000,
                                bot.avatarController.character.transform.localPosition, 3);
                        }
                        else
                        {
                            HitBot(bot.avatarController.id, bot.avatarController, 0, 1000, false);
                        }

                        break;
                    }
                }
            }

            float simulationTime = gameManager.GameTime;
            #region FAKE AVATARS

            // Iterates backwards over remote bots. Whatever their state, none is removed here.
            for (int i = (remoteBots.Count - 1); i >= 0; i--)
            {
                BotController bot = remoteBots[i];

                if (bot.deathProcessed)
                {
                    continue;
                }

                // While the bot's data is fresh (under 3 seconds old) and its owning peer's avatar
                // is alive, the network drives it, so navigation is flagged off and the bot is
                // skipped.
                if (bot.avatarController.lastReceivedTime > simulationTime - 3)
                {
                    AvatarController checkedAvatarController = gameManager.AvatarManager.GetAvatar(bot.avatarController.peerId);
                    
                    if (checkedAvatarController != null && checkedAvatarController.Health > 0 &&
                        checkedAvatarController.CurrentState != AvatarController.State.Dead)
                    {
                        if (bot.navAgent != null)
                        {
                            bot.navEnabled = false;
                        }

                        continue;
                    }
                }
                

                // After 15 seconds without data the bot is treated as dead: its weapons drop in a
                // chest and it plays its death once.
                if (bot.avatarController.lastReceivedTime < simulationTime - 15)
                {
                    bot.deathProcessed = true;
                    bot.navEnabled = false;

                    CreateBotDeathItems(bot);

                    if (bot.avatarController.CurrentState != AvatarController.State.Dead)
                    {
                        bot.avatarController.OnDeath(Vector3.zero);
                    }
                }
                else
                {
                    // Stale but not yet expired: the bot runs away. The search starts at a random
                    // way point and takes the first one that is over 80 units from the player and
                    // where the vectors from the player and from the bot to the point form an
                    // obtuse angle (dot below -0.5). If none qualifies, the first point checked is
                    // kept. Without a local avatar, distances are measured from the bot itself and
                    // the angle test is skipped.
                    if (!bot.goAway)
                    {
                        int pointsCount = botWayPoints.childCount;
                        Vector3 playerPos = bot.avatarController.character.transform.position;

                        bool hasLocalAvatarPosition = false;

                        if (gameManager.AvatarManager.LocalAvatar != null)
                        {
                            playerPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                            hasLocalAvatarPosition = true;
                        }

                        int startPointId = UnityEngine.Random.Range(0, pointsCount);

                        for (int j = 0; j < pointsCount; j++)
                        {
                            int idx = (startPointId + j) % pointsCount;

                            Vector3 point = botWayPoints.GetChild(idx).position;

                            if (j == 0)
                            {
                                botFakeTarget = point;
                            }

                            float cleanR = (point - playerPos).sqrMagnitude;

                            if (cleanR > 80 * 80)
                            {
                                if (!hasLocalAvatarPosition || Vector3.Dot((point - playerPos),
                                        (point - bot.avatarController.character.transform.position)) < -0.5f)
                                {
                                    botFakeTarget = point;
                                    break;
                                }
                            }
                        }

                        bot.navAgent.enabled = true;
                        bot.navEnabled = true;
                        bot.goAway = true;
                    }

                    bot.navAgent.enabled = true;
                    bot.navEnabled = true;

                    bot.speed = bot.avatarController.GetModifiedVelocityAttribute();

                    if (bot.navAgent.isOnNavMesh || bot.navAgent.isOnOffMeshLink)
                    {
                        bot.navAgent.isStopped = false;
                        bot.wantSprint = true;
                        // Stamina is refilled every frame, so a fleeing remote bot can sprint
                        // without stopping.
                        bot.avatarController.stamina = 1f;

                        bot.look = bot.navAgent.velocity.normalized;

                        NavMeshPath path = new NavMeshPath();

                        // The path is set only once. Writing -10 into targetId marks it, and later
                        // frames skip CalculatePath.
                        if (bot.targetId != -10 && bot.navAgent.CalculatePath(botFakeTarget, path))
                        {
                            bot.navAgent.SetPath(path);
                            bot.targetId = -10;
                        }
                    }

                    // Runs the view step so the bot's buttons, sprint and look keep updating while
                    // it flees.
                    ProcessBotView(bot);
                }
            }

            #endregion

            foreach (BotController bot in bots)
            {
                if (bot.deathProcessed)
                {
                    continue;
                }

                // A local bot's death is handled once: the agent is disabled and released, the
                // loot chest drops and the death plays. Later frames skip the bot through
                // deathProcessed.
                if (bot.avatarController.Health <= 0 && !bot.deathProcessed)
                {
                    bot.deathProcessed = true;
                    bot.navAgent.enabled = false;
                    bot.navAgent = null;

                    CreateBotDeathItems(bot);

                    bot.avatarController.OnDeath(Vector3.zero);

                    continue;
                }

                // Ticks each active buff on a fixed period. Time builds up in buffTime and whole
                // periods become ticks. Example: period 0.5 with 1.2 seconds accumulated gives 2
                // ticks and leaves 0.2 for the next frame. Ticks are capped at the remaining
                // count.
                for (int b = 0; b < (int) BuffType.Count; b++)
                {
                    BuffInfo buffInfo = bot.avatarController.GetBuffInfo((BuffType) (byte) b);

                    if (!buffInfo.isActive)
                    {
                        buffInfo.isActive = false;
                        continue;
                    }

                    if (buffInfo.remainingTicks == 0)
                    {
                        buffInfo.isActive = false;
                    }

                    // Firing cancels Invisibility on the same frame.
                    if (buffInfo.buffType == BuffType.Invisibility && bot.fire)
                    {
                        buffInfo.isActive = false;
                    }

                    if (!buffInfo.isActive)
                    {
                        continue;
                    }

                    int fireCounter = 0;

                    bot.buffTime[b] += Time.deltaTime;
                    fireCounter = (int) (bot.buffTime[b] / buffInfo.period);
                    bot.buffTime[b] -= buffInfo.period * fireCounter;

                    fireCounter = Mathf.Min(fireCounter, buffInfo.remainingTicks);

                    while (fireCounter > 0)
                    {
                        // Count left after this tick. SetBuffDuration writes it back to the avatar
                        // while the buff stays active.
                        int remainingTicks2 = buffInfo.remainingTicks - 1;
                        fireCounter--;

                        if (buffInfo.remainingTicks == 0)
                        {
                            buffInfo.isActive = false;
                        }

                        // Bleed and Burn damage is capped at Health - 1, so damage over time alone
                        // never drops a bot below 1 health. It is applied as a self hit with
                        // weapon -1.
                        if (buffInfo.buffType == BuffType.Bleed || buffInfo.buffType == BuffType.Burn)
                        {
                            HitBot(bot.avatarController.id, bot.avatarController, -1,
                                Mathf.Min(buffInfo.amount, (float) (bot.avatarController.Health - 1)),
                                false);
                        }

                        // Knee regeneration heals per tick. When ticks run out, or health reaches
                        // the knee maximum plus the absolute death health, health is set to the
                        // knee maximum and the bot stands up.
                        if (buffInfo.buffType == BuffType.KneeStateRegen)
                        {
                            bot.avatarController.Health +=
                                Settings.Instance.kneeStateSettings.kneeStateRegenDoT;

                            int killHealth =
                                Mathf.Abs(Settings.Instance.kneeStateSettings.deathHealth);

                            if (remainingTicks2 == 0 ||
                                bot.avatarController.Health >=
                                Settings.Instance.kneeStateSettings.kneeStateMaxHealth + killHealth)
                            {
                                bot.avatarController.Health =
                                    Settings.Instance.kneeStateSettings.kneeStateMaxHealth;
                                bot.avatarController.RiseFromKnees();
                            }
                        }

                        // Adrenaline heals its amount each tick, clamped to MaxHealth.
                        if (buffInfo.buffType == BuffType.FinishingAdrenaline)
                        {
                            bot.avatarController.Health += (int) bot.avatarController.buffs[(byte) BuffType.FinishingAdrenaline].amount;
                            bot.avatarController.Health = Mathf.Min(bot.avatarController.Health,
                                bot.avatarController.MaxHealth);
                        }


                        if (buffInfo.isActive)
                        {
                            bot.avatarController.SetBuffDuration(buffInfo.buffType, remainingTicks2,
                                buffInfo.period, buffInfo.amount);
                        }
                        else
                        {
                            buffInfo.isActive = false;
                        }
                    }
                }

                // A stunned bot gets no AI or view update, and its nav flag is cleared so it
                // resumes in manual mode.
                if (bot.avatarController.CurrentState == AvatarController.State.Stunned)
                {
                    if (bot.navAgent != null && bot.navEnabled)
                    {
                        bot.navEnabled = false;
                    }

                    continue;
                }

                // Checked on every 20th frame. If no non-local avatar is within 15 units of the
                // player (225 = 15²), the bot is placed on the first bush point 2 to 10 units from
                // the player, facing the player. tacticTimer 99 makes DoChase pick a target at
                // once. Bush points within 30 units are then removed so no second ambush uses the
                // same spot.
                if (bot.surpriseAmbush && gameManager.AvatarManager.LocalAvatar != null &&
                    gameManager.AvatarManager.LocalAvatar.CurrentState != AvatarController.State.Dead)
                {
                    if (Time.frameCount % 20 == 0)
                    {
                        Vector3 myPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;

                        bool noneNear = true;

                        foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
                        {
                            if (!avatar.isLocalAvatar)
                            {
                                if (((avatar.character.transform.position - myPos).sqrMagnitude < 225))
                                {
                                    noneNear = false;
                                    break;
                                }
                            }
                        }

                        if (noneNear)
                        {
                            int c = botBushPoints.Count;

                            for (int i = 0; i < c; i++)
                            {
                                Vector3 pos = botBushPoints[i].transform.position;

                                Vector3 dirVector = pos - myPos;

                                if (dirVector.sqrMagnitude < 100 && dirVector.sqrMagnitude > 4)
                                {
                                    dirVector.Normalize();

                                    bot.avatarController.character.transform.position = pos;
                                    bot.look = -dirVector;
                                    bot.avatarController.ForceSetLookDirection(bot.look);

                                    bot.navAgent.enabled = true;
                                    bot.surpriseAmbush = false;
                                    bot.strategy = BotStrategy.Chase;
                                    bot.strategyTimer = -5;
                                    bot.tacticTimer = 99;
                                    bot.isSeat = true;

                                    RemoveBushPointsNear(pos, 30f);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        bot.navEnabled = false;
                        bot.avatarController.character.transform.position = new Vector3(800, 0, 800);
                    }
                }


                // While a consumable is in use or a roll is under way, the agent is off and no AI
                // runs. tacticTimer 99 forces a fresh plan once the action ends.
                if (bot.avatarController.CurrentState == AvatarController.State.UsingConsumable ||
                    bot.avatarController.CurrentState == AvatarController.State.Roll)
                {
                    bot.navAgent.enabled = false;
                    bot.tacticTimer = 99;
                    continue;
                }

                // The agent is disabled for hidden ambush bots and while parachuting, when the
                // avatar's own transform simulation moves it.
                bot.navAgent.enabled = !bot.surpriseAmbush &&
                                       (bot.avatarController.CurrentState != AvatarController.State.Parachute);

                ProcessAI(bot);
                ProcessBotView(bot);
            }
        }

        /// <summary>
        /// Drops a player-rarity chest one unit in front of the bot, holding whatever its primary
        /// and secondary slots contain.
        /// </summary>
        void CreateBotDeathItems(BotController bot)
        {
            gameManager.RequestChestDrop(Items.Rarity.Player,
                bot.avatarController.character.transform.position + bot.avatarController.character.transform.forward,
                bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon),
                bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon));
        }

        /// <summary>
        /// Turns the plan made by ProcessAI into avatar inputs: velocity, buttons, sprint, look
        /// direction and queued consumable use. It runs for remote bots too, which leave most plan
        /// fields at their defaults.
        /// </summary>
        internal void ProcessBotView(BotController bot)
        {
            if (bot.surpriseAmbush)
            {
                return;
            }

            bot.avatarController.IsEnabledLocalTransformSimulation =
                (bot.avatarController.CurrentState == AvatarController.State.Parachute);

            // No inputs while finishing an enemy or parachuting. tacticTimer 99 makes the strategy
            // replan as soon as the state ends.
            if (bot.avatarController.CurrentState == AvatarController.State.Finishing ||
                bot.avatarController.CurrentState == AvatarController.State.Parachute)
            {
                bot.tacticTimer = 99;
                return;
            }


            if (bot.navAgent != null && bot.navAgent.isActiveAndEnabled)
            {
                // Off-mesh links are crossed by hand, because InitBot turns off automatic
                // traversal. The agent moves toward the link end at 1.8 times its speed, and the
                // link is completed within about 0.14 units (squared 0.02).
                if (bot.navAgent.isOnOffMeshLink)
                {
                    bot.navAgent.isStopped = false;

                    OffMeshLinkData data = bot.navAgent.currentOffMeshLinkData;
                    Vector3 endPos = data.endPos + Vector3.up * bot.navAgent.baseOffset;

                    bot.navAgent.transform.position = Vector3.MoveTowards(bot.navAgent.transform.position,
                        endPos, bot.navAgent.speed * 1.8f * Time.deltaTime);

                    if ((bot.navAgent.transform.position - endPos).sqrMagnitude < 0.02f)
                    {
                        bot.navAgent.CompleteOffMeshLink();
                    }

                    bot.avatarController.Velocity =
                        (endPos - bot.navAgent.transform.position).normalized * bot.navAgent.speed;
                }
                else if (!bot.navEnabled)
                {
                    Vector3 targetVelocity = bot.offsetVector * bot.speed;

                    Vector3 direction = Vector3.MoveTowards(bot.velocity, targetVelocity,
                        4 * Time.deltaTime);

                    if (bot.avatarController.CurrentState == AvatarController.State.UsingConsumable)
                    {
                        direction = Vector3.zero;
                    }

                    bot.navAgent.Move(direction * Time.deltaTime);


                    bot.avatarController.Velocity = direction;

                    bot.velocity = direction;
                }
                else
                {
                    // During consumable use the agent stops and the avatar reports zero velocity.
                    if (bot.avatarController.CurrentState == AvatarController.State.UsingConsumable)
                    {
                        bot.navAgent.isStopped = true;
                        bot.avatarController.Velocity = Vector3.zero;
                    }
                    else
                    {
                        if (bot.navAgent.isOnNavMesh || bot.navAgent.isOnOffMeshLink)
                        {
                            // Coming back from a stop, the old path is cleared before resuming, so
                            // the agent does not continue a route planned before the stop.
                            if (bot.navAgent.isStopped)
                            {
                                bot.navAgent.ResetPath();
                                bot.navAgent.isStopped = false;
                            }
                        }

                        bot.avatarController.Velocity = bot.navAgent.velocity;
                    }
                }

                bot.navAgent.speed = bot.speed;

                // Buttons are rebuilt from nothing each frame. Only Seat, Melee and Fire are ever
                // set here.
                bot.avatarController.Buttons = Buttons.None;

                if (bot.isSeat)
                {
                    bot.avatarController.Buttons |= Buttons.Seat;
                }

                bot.sprintTimer -= Time.deltaTime;

                // Sprint needs the bot to want it, no stamina-restore lock, and stamina above 0.75
                // unless it is already sprinting. Starting also waits for sprintTimer. Stopping
                // sets that timer to 2, so the bot cannot restart sprinting for 2 seconds.
                bool wantSprint = bot.wantSprint && !bot.avatarController.requiredStaminaRestore &&
                                  (bot.avatarController.stamina > 0.75f || bot.avatarController.IsSprint);

                if (wantSprint && !bot.avatarController.IsSprint)
                {
                    wantSprint &= (bot.sprintTimer <= 0);
                }
                else if (!wantSprint && bot.avatarController.IsSprint)
                {
                    bot.sprintTimer = 2;
                }

                bot.avatarController.SetSprintForRemoteAvatar(wantSprint);

                // Within 3 units the bot presses Melee, and also marks a target that is on its
                // knees as finishable. Fire is pressed only beyond 3 units, and only when fire is
                // set.
                bot.avatarController.CanFinishEnemy = null;

                AvatarController target = gameManager.AvatarManager.GetAvatar(bot.targetId);

                if (target != null && target.character != null)
                {
                    if ((target.character.transform.localPosition - bot.avatarController.character.transform.localPosition)
                        .magnitude < 3)
                    {
                        if (target.CurrentState == AvatarController.State.Knee)
                        {
                            bot.avatarController.CanFinishEnemy = target;
                        }

                        bot.avatarController.Buttons |= Buttons.Melee;
                    }
                    else if (bot.fire)
                    {
                        bot.avatarController.Buttons |= Buttons.Fire;
                    }
                }

                // Vector3.RotateTowards takes radians, so the step is 180 × deltaTime radians,
                // about 3 at 60 fps. Most turns therefore finish within a frame.
                bot.avatarController.WishDirection = Vector3.RotateTowards(bot.avatarController.WishDirection, bot.look,
                    180 * Time.deltaTime,
                    5000).normalized;

                bot.consumableTimer -= Time.deltaTime;

                // On its knees the bot keeps resetting the consumable timer, so it uses nothing
                // until 2 seconds after it stands up.
                if (bot.avatarController.CurrentState == AvatarController.State.Knee)
                {
                    bot.consumableTimer = 2;
                }


                // Use needs an expired timer, a queued id the bot still holds, a state other than
                // UsingConsumable, and health above 20.
                if (bot.consumableTimer <= 0 && bot.consumable != -1 &&
                    bot.avatarController.CurrentState != AvatarController.State.UsingConsumable &&
                    bot.avatarController.Health > 20 &&
                    bot.avatarController.HasItem(bot.consumable))
                {
                    bot.avatarController.chosenConsumable = bot.consumable;

                    ConsumableItemData consumableItemData =
                        (ConsumableItemData) Settings.Instance.itemSettings.Items[bot.avatarController.chosenConsumable]
                            .data;

                    if (!bot.itemUseTime.ContainsKey(bot.consumable) ||
                        ((bot.itemUseTime[bot.consumable] + consumableItemData.Cooldown) < Time.time))

                    {
                        // Thrown items aim along WishDirection by default, which the distance
                        // clamp limits to reach. With a target, the aim point is its position plus
                        // a random offset of up to 4 units.
                        if (consumableItemData.Projectile)
                        {
                            Vector3 direction = bot.avatarController.WishDirection * 100;

                            float distance;

                            GrenadeManager.Trajectory trajectory;

                            if (target != null)
                            {
                                Vector2 offset = UnityEngine.Random.insideUnitCircle * 4;

                                direction = target.character.transform.localPosition +
                                            new Vector3(offset.x, 0, offset.y) -
                                            bot.avatarController.character.transform.localPosition;

                                //Не попадат по врагу
                                if (gameManager.IsEasyMode && !consumableItemData.Roll &&
                                    !consumableItemData.Dash && target.isLocalAvatar &&
                                    gameManager.alivePlayersCount > 10)
                                {
                                    // Easy-mode throws at the local player, with more than 10
                                    // players alive, get an offset of up to 15. An x in (-5, 0] is
                                    // pushed to -5 and a y in (0, 5) to 5. Example: (-2, 3)
                                    // becomes (-5, 5).
                                    offset = UnityEngine.Random.insideUnitCircle * 15;

                                    if (offset.x > -5 && offset.x <= 0)
                                    {
                                        offset.x = -5;
                                    }

                                    if (offset.y < 5 && offset.y > 0)
                                    {
                                        offset.y = 5;
                                    }

                                    direction += new Vector3(offset.x, 0, offset.y);
                                }
                            }

                            distance = direction.magnitude;
                            // Clamped to 1..ReachDistance. The lower bound also keeps the
                            // trajectory maths away from a zero distance.
                            distance = Mathf.Clamp(distance, 1, consumableItemData.ReachDistance);
                            direction.Normalize();

                            trajectory = new GrenadeManager.Trajectory
                            {
                                direction = direction,
                                distance = distance,
                                startPosition = bot.avatarController.character.center.position,
                            };

                            // Rolls and dashes travel flat (a = b = 0) from the feet. A sphere of
                            // radius 0.5 cast from 0.9 units up on layer mask 1 stops them at the
                            // first obstacle within reach.
                            if (consumableItemData.Roll || consumableItemData.Dash)
                            {
                                trajectory.startPosition = bot.avatarController.character.transform.position;
                                trajectory.direction = direction;
                                distance = consumableItemData.ReachDistance;
                                RaycastHit hit;

                                if (Physics.SphereCast(trajectory.startPosition + new Vector3(0, 0.9f, 0), 0.5f,
                                    direction, out hit, consumableItemData.ReachDistance, 1))
                                {
                                    distance = hit.distance;
                                }

                                trajectory.distance = distance;
                                trajectory.a = 0;
                                trajectory.b = 0;
                            }
                            else if (consumableItemData.target == ConsumableTarget.Point)
                            {
                                trajectory = CalculatePorabolicTrajectory(
                                    bot.avatarController.character.transform.localPosition,
                                    direction, distance);
                            }
                            else
                            {
                                trajectory.startPosition += trajectory.direction;
                            }

                            // After launch any reload is cancelled and the held weapon type
                            // becomes Consumable. Rolls and dashes are then consumed; everything
                            // else goes through UseChosenConsumable.
                            gameManager.grenadeManager.Launch(trajectory,
                                bot.avatarController.chosenConsumable, bot.avatarController.id);

                            bot.avatarController.CancelReloadWeapon();

                            bot.avatarController.CurWeaponType = AvatarController.WeaponType.Consumable;

                            if (consumableItemData.Roll || consumableItemData.Dash)
                            {
                                gameManager.consumablesManger.Consume(bot.avatarController);
                            }
                            else
                            {
                                gameManager.consumablesManger.UseChosenConsumable(bot.avatarController);
                            }
                        }
                        else
                        {
                            switch (consumableItemData.target)
                            {
                                case ConsumableTarget.Self:
                                {
                                    if (consumableItemData.effect == ConsumableEffect.Enable)
                                    {
                                        gameManager.consumablesManger.UseChosenConsumable(bot.avatarController);
                                    }
                                    else
                                    {
                                        gameManager.consumablesManger.Consume(bot.avatarController);
                                    }
                                }
                                    break;
                                case ConsumableTarget.Point:
                                {
                                    // Point-targeted non-projectiles are aimed one unit ahead
                                    // along WishDirection.
                                    gameManager.consumablesManger.SetConsumable(bot.avatarController,
                                        bot.avatarController.character.transform.localPosition +
                                        bot.avatarController.WishDirection);
                                    gameManager.consumablesManger.UseChosenConsumable(bot.avatarController);
                                }
                                    break;
                                case ConsumableTarget.Direction:
                                {
                                    gameManager.consumablesManger.UseChosenConsumable(bot.avatarController);
                                }
                                    break;
                            }
                        }

                        //cooldown
                        if (consumableItemData.Roll)
                        {
                            bot.itemUseTime[bot.consumable] = Time.time + UnityEngine.Random.Range(1f, 4f);
                        }
                        else
                        {
                            bot.itemUseTime[bot.consumable] = Time.time + UnityEngine.Random.Range(-3f, 15f);
                            bot.avatarController.Inventory[bot.consumable]--;
                        }

                        bot.consumableTimer = 2;
                        bot.consumable = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an arc y = a·x² + b·x above a start point 1.7 units up. x is the distance
        /// travelled along direction, and the arc lands at height deltaHeight when x reaches
        /// distance. The apex height h is max(0, deltaHeight) + 0.3 × distance. Example:
        /// deltaHeight 0 and distance 10 give h = 3, b = 1.2, a = -0.12, an apex of 3 at x = 5 and
        /// a landing height of 0 at x = 10. distance must be positive.
        /// </summary>
        internal static GrenadeManager.Trajectory CalculatePorabolicTrajectory(
            Vector3 startPosition, Vector3 direction, float distance)
        {
            Vector3 center = startPosition + (direction * distance);
            // Finds the landing height by casting down from maxHeight above the aim point, over
            // twice maxHeight. With no hit, the lowest point of that ray is used.
            Ray ray = new Ray(center + Vector3.up * Settings.Instance.grenadeSettings.maxHeight, Vector3.down);
            RaycastHit hit;
            float maxDist = Settings.Instance.grenadeSettings.maxHeight * 2;
            if (Physics.Raycast(ray, out hit, maxDist, trajectoryLayerMask))
            {
                center = hit.point;
            }
            else
            {
                center = ray.origin + ray.direction * maxDist;
            }

            GrenadeManager.Trajectory trajectory = new GrenadeManager.Trajectory
            {
                startPosition = startPosition,
            };

            trajectory.startPosition = startPosition + Vector3.up * 1.7f;

            float deltaHeight = center.y - trajectory.startPosition.y;
            trajectory.distance = distance;
            float height = Mathf.Max(0, deltaHeight) + 0.3f * trajectory.distance;
            // Taking the + root puts the apex at distance / (1 + √(1 - deltaHeight/h)), which is
            // never beyond the landing point. Because h exceeds any positive deltaHeight, the
            // root's argument stays positive.
            trajectory.b = 2 * height * (1 + Mathf.Sqrt(1 - deltaHeight / height)) / trajectory.distance;
            trajectory.a = -0.25f * trajectory.b * trajectory.b / height;
            

            /*
                Проверяем сегменты параболы на наличие непробиваемого препятствия,
                в этом случае укорачивааем траекторию
             */
            const int pointsCount = 10;

            // Ten sample points give nine equal segments.
            float segmentLength = trajectory.distance / (pointsCount - 1);

            Vector3 startPoint = trajectory.startPosition;

            // Кумулятивная дистанция, на случай поворотов траектории
            float pathLength = 0f;
            
            trajectory.direction = direction;
            
            for (int i = 1; i < pointsCount; i++)
            {
                pathLength += segmentLength;

                Vector3 segmentEnd = trajectory.startPosition + trajectory.direction * pathLength;
                segmentEnd.y += (trajectory.a * pathLength + trajectory.b) * pathLength;

                // On a hit only distance changes, to the horizontal distance from the start to the
                // hit point. a and b keep their values, so the shortened arc still follows the
                // original curve.
                if (Physics.Linecast(startPoint, segmentEnd, out hit, trajectoryLayerMask))
                {
                    var vec = (hit.point - trajectory.startPosition);
                    vec.y = 0;
                    trajectory.distance = vec.magnitude;
                    break;
                }

                startPoint = segmentEnd;
            }

            return trajectory;
        }

        /// <summary>
        /// Applies raw damage to every live local bot within radius (inclusive), other than the
        /// shooter's own bot and bots busy finishing. Shields and weapon modifiers play no part
        /// here. The buff is added whenever one is given. KillBot runs only for a bot whose health
        /// crosses from above zero to zero or below.
        /// </summary>
        internal void ExplodeBots(int shooterId, Vector3 center, float radius, int damage, BuffType buffType,
            float buffAmount, float buffPeriod, int buffTicks, float buffMaxAmount)
        {
            foreach (BotController bot in bots)
            {
                if (bot.avatarController.Health <= 0 || bot.avatarController.CurrentState == AvatarController.State.Dead)
                {
                    continue;
                }

                if (bot.avatarController.CurrentState == AvatarController.State.Finishing)
                {
                    continue;
                }

                if (bot.avatarController.id == shooterId)
                {
                    continue;
                }

                if (Vector3.Distance(bot.avatarController.character.transform.position, center) <= radius)
                {
                    int prevHp = bot.avatarController.Health;

                    bot.avatarController.Health -= damage;

                    if (buffType != BuffType.None)
                    {
                        bot.avatarController.AddBuff(buffType, buffTicks, buffPeriod, buffAmount, buffMaxAmount);
                    }

                    AvatarController avatarController = bot.avatarController;

                    if (prevHp > 0 && avatarController.Health <= 0)
                    {
                        KillBot(shooterId, avatarController.id, damage);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first match from local bots, otherwise from remote bots. The avatar itself
        /// is not touched here.
        /// </summary>
        internal void RemoveBot(int id)
        {
            for (int i = (bots.Count - 1); i >= 0; i--)
            {
                if (bots[i].avatarController.id == id)
                {
                    bots.RemoveAt(i);
                    return;
                }
            }

            for (int i = (remoteBots.Count - 1); i >= 0; i--)
            {
                if (remoteBots[i].avatarController.id == id)
                {
                    remoteBots.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// With 75% chance this returns the first default skin for the character type. Otherwise it
        /// picks uniformly among the non-default skins for that type, so at least one must exist.
        /// </summary>
        SkinItemData GetRandomSkin(CharacterType charType)
        {
            List<ItemData> skinDatas;
            if (UnityEngine.Random.value < 0.75f)
            {
                foreach (ItemData item in Settings.Instance.charCustomizationItems.items)
                {
                    if (item.type == ItemType.Skin)
                    {
                        if (item.isDefault)
                        {
                            if (item.characterTypes.Contains(charType))
                            {
                                return item as SkinItemData;
                            }
                        }
                    }
                }
            }

            skinDatas = new List<ItemData>(8);

            foreach (ItemData item in Settings.Instance.charCustomizationItems.items)
            {
                if (item.type == ItemType.Skin)
                {
                    if (!item.isDefault)
                    {
                        if (item.characterTypes.Contains(charType))
                        {
                            skinDatas.Add(item);
                        }
                    }
                }
            }

            ItemData skinData = skinDatas[UnityEngine.Random.Range(0, skinDatas.Count)];

            return skinData as SkinItemData;
        }

        /// <summary>
        /// Creates a local bot: avatar, skin, health, NavMeshAgent settings, loadout scaled by game
        /// time, consumables and mines, and possibly the hidden-ambush or parachute setup. It needs
        /// a local avatar, whose id is part of the bot id.
        /// </summary>
        private BotController InitBot(bool aroundCircle = false)
        {
            float startTime = gameManager.GameTime;

            Vector3 spawnPoint = GetSpawnPoint(aroundCircle);

            // Unity's int Random.Range excludes its upper bound, so the draw covers every declared
            // CharacterType value except the last.
            Array characterTypeArray = Enum.GetValues(typeof(CharacterType));
            CharacterType characterType =
                (CharacterType) characterTypeArray.GetValue(UnityEngine.Random.Range(0,
                    characterTypeArray.Length - 1));
            
            AvatarController avatarController = gameManager.AvatarManager.AddAvatar(
                BotAvatarIdOffset + 50 * gameManager.AvatarManager.LocalAvatar.id + botInstanceId++,
                gameManager.AvatarManager.LocalAvatar.id, characterType, null, null);


            var skinItem = GetRandomSkin(characterType);
            string skinId = skinItem.name;

            avatarController.SetSkin(skinId);

            avatarController.IsBot = true;

            avatarController.character.transform.position = spawnPoint;

            avatarController.OnSpawn();

            // Late spawns may start hurt. The health fraction is 1 - Random(0, time/240), clamped
            // to 0.2..1. Example: at 120 seconds it lies in 0.5..1; from 192 seconds on it can
            // reach the 0.2 floor.
            float botMinHealth = (1 - UnityEngine.Random.Range(0, startTime / 240));


            botMinHealth = Mathf.Clamp(botMinHealth, 0.2f, 1);
            avatarController.Health = (int)(avatarController.MaxHealth * botMinHealth);

            // In easy mode the first three bots (counter 1..3 after the post-increment) start at
            // half health.
            if (gameManager.IsEasyMode && botInstanceId < 4)
            {
                avatarController.Health = (int)(avatarController.MaxHealth *
                                       0.5f);
            }

            NavMeshAgent agent = avatarController.character.GetComponent<NavMeshAgent>();

            agent.speed = avatarController.GetModifiedVelocityAttribute();

            agent.enabled = true;

            agent.acceleration = 105;
            agent.angularSpeed = 10;

            BotController controller = new BotController
            {
                avatarController = avatarController,
                navAgent = agent,
                name = PopBotName(avatarController.id),
                look = avatarController.character.transform.forward,
            };

            bots.Add(controller);

            // Every bot gets one knife, equipped before any gun.
            int knifeItemId = gameManager.ItemManager.knifeItemId;

            avatarController.Inventory[knifeItemId] = 1;

            avatarController.Equipment.EquipItem(knifeItemId, EquipmentSlotType.None);

            botSpawnedCount++;

            controller.bravery = UnityEngine.Random.value;

            controller.navAgent.enabled = true;
            controller.navAgent.isStopped = false;
            // ProcessBotView crosses links itself, so automatic traversal is off.
            controller.navAgent.autoTraverseOffMeshLink = false;


            List<int> primaryWeaponIds = new List<int>(8);
            List<int> secondaryWeaponIds = new List<int>(8);

            // Loadout tiers by spawn time: over 170, 120, 60 and 30 seconds, then the opening
            // phase. A -1 entry means an empty slot, so repeated -1 entries raise the chance of no
            // gun. Example: between 30 and 60 seconds the primary is an assault rifle with chance
            // 1 in 4.
            bool wantParachute = false;

            if (startTime > 170)
            {
                primaryWeaponIds.Add(gameManager.ItemManager.assaultRifleRareItemId);
                primaryWeaponIds.Add(gameManager.ItemManager.crossbowRareItemId);
                primaryWeaponIds.Add(gameManager.ItemManager.sniperEpicItemId);
                primaryWeaponIds.Add(gameManager.ItemManager.sniperRareItemId);
                primaryWeaponIds.Add((-1));

                secondaryWeaponIds.Add(gameManager.ItemManager.minigunEpicItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.minigunRareItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.minigunRareItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.shotgunRareItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.shotgunUncommonItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.uziRareItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.uziUncommonItemId);

                controller.avatarController.Armor = UnityEngine.Random.Range(80, 150);
            }
            else if (startTime > 120)
            {
                primaryWeaponIds.Add(gameManager.ItemManager.assaultRifleUncommonItemId);
                primaryWeaponIds.Add(gameManager.ItemManager.crossbowUncommonItemId);
                primaryWeaponIds.Add(gameManager.ItemManager.crossbowItemId);
                primaryWeaponIds.Add((-1));
                primaryWeaponIds.Add(gameManager.ItemManager.assaultRifleItemId);
                primaryWeaponIds.Add((-1));

                secondaryWeaponIds.Add(gameManager.ItemManager.shotgunItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.shotgunUncommonItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.uziRareItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.uziUncommonItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.pistolUncommonItemId);
                secondaryWeaponIds.Add((-1));

                controller.avatarController.Armor = UnityEngine.Random.Range(0, 150);
            }
            else if (startTime > 60)
            {
                primaryWeaponIds.Add(gameManager.ItemManager.assaultRifleItemId);
                primaryWeaponIds.Add(gameManager.ItemManager.assaultRifleUncommonItemId);
                primaryWeaponIds.Add(gameManager.ItemManager.crossbowItemId);
                primaryWeaponIds.Add((-1));
                primaryWeaponIds.Add((-1));

                secondaryWeaponIds.Add(gameManager.ItemManager.shotgunItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.shotgunUncommonItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.uziItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.uziUncommonItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.pistolUncommonItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.pistolItemId);
                secondaryWeaponIds.Add((-1));
            }
            else if (startTime > 30)
            {
                primaryWeaponIds.Add(gameManager.ItemManager.assaultRifleItemId);
                primaryWeaponIds.Add((-1));
                primaryWeaponIds.Add((-1));
                primaryWeaponIds.Add((-1));

                secondaryWeaponIds.Add(gameManager.ItemManager.shotgunItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.uziItemId);
                secondaryWeaponIds.Add(gameManager.ItemManager.pistolItemId);
                secondaryWeaponIds.Add((-1));
            }
            else
            {
                // Opening-phase bots carry no guns, and half of them parachute in.
                primaryWeaponIds.Add((-1));

                secondaryWeaponIds.Add((-1));

                if (UnityEngine.Random.value < 0.5f)
                {
                    wantParachute = true;
                }
            }

            // Staggers first use of grenade, turret and shield from 5 seconds back to 40 seconds
            // ahead, with each item's own Cooldown added on top.
            controller.itemUseTime[gameManager.ItemManager.GrenadeItemId] = Time.time + UnityEngine.Random.Range(-5f, 40f);
            controller.itemUseTime[gameManager.ItemManager.TurretItemId] = Time.time + UnityEngine.Random.Range(-5f, 40f);
            controller.itemUseTime[gameManager.ItemManager.ShieldItemId] = Time.time + UnityEngine.Random.Range(-5f, 40f);

            // Gives 0..time/40 grenades. Example: at 100 seconds, Range(-1, 2) yields -1, 0 or 1,
            // so 0 to 2 grenades. Before 40 seconds the result is always 0.
            int grenadeCount = UnityEngine.Random.Range(-1, (int) (startTime / 40)) + 1;

            if (grenadeCount > 0)
            {
                controller.avatarController.Inventory[gameManager.ItemManager.GrenadeItemId] = grenadeCount;
            }

            controller.avatarController.Inventory[gameManager.ItemManager.RollItemId] = 5;

            // Each skill of the chosen skin that exists as a consumable gets Max(0, Range(-2, 4))
            // units, which is 0 half the time and otherwise 1 to 3.
            ConsumableItemData[] skills = skinItem.skills;
           
            for (int i = 0; i < skills.Length; i++)
            {
                ConsumableItemData skill = skills[i];
                
                if (gameManager.ItemManager.consumableItemsMap.ContainsKey(skill.name))
                {
                    controller.avatarController.Inventory[gameManager.ItemManager.consumableItemsMap[skill.name]] =
                        Mathf.Max(0, UnityEngine.Random.Range(-2, 4));
                }

            }

            // One medkit with chance 1/4 and one molotov with chance 1/5; otherwise zero.
            controller.avatarController.Inventory[gameManager.ItemManager.MedkitItemId] =
                Mathf.Max(0, UnityEngine.Random.Range(-2, 2));
            controller.avatarController.Inventory[gameManager.ItemManager.MolotovItemId] =
                Mathf.Max(0, UnityEngine.Random.Range(-3, 2));

            // After 40 seconds a bot may get mines. The first draw Range(-1, time/20) must be
            // positive; example: at 100 seconds that holds for 4 of 6 values. The count is a
            // second draw from the same range and may be zero or negative. A mine is placed at the
            // spawn point with 65% chance, or always in the late phase.
            if (startTime > 40)
            {
                if (UnityEngine.Random.Range(-1, (int) (startTime / 20)) > 0)
                {
                    controller.avatarController.Inventory[gameManager.ItemManager.MineItemId] =
                        UnityEngine.Random.Range(-1, (int) (startTime / 20));

                    if (botPartyStarted || UnityEngine.Random.value < 0.65f)
                    {
                        gameManager.mineManager.SetMine(spawnPoint,
                            gameManager.ItemManager.MineItemId, controller.avatarController.id);
                    }
                }

                // In the late phase a further mine goes to a point near the zone edge with 75%
                // chance, and a second one with 35% chance after that.
                if (botPartyStarted)
                {
                    if (UnityEngine.Random.value < 0.75f)
                    {
                        gameManager.mineManager.SetMine(GetSpawnPoint(true),
                            gameManager.ItemManager.MineItemId, controller.avatarController.id);

                        if (UnityEngine.Random.value < 0.35f)
                        {
                            gameManager.mineManager.SetMine(GetSpawnPoint(true),
                                gameManager.ItemManager.MineItemId, controller.avatarController.id);
                        }
                    }
                }
            }

            int primaryWeaponId = primaryWeaponIds[UnityEngine.Random.Range(0, primaryWeaponIds.Count)];
            int secondaryWeaponId = secondaryWeaponIds[UnityEngine.Random.Range(0, secondaryWeaponIds.Count)];

            // Ammo is stored under the weapon's base item. The primary gets 2 + time/50; the
            // secondary gets 1 + Range(0, time/50).
            if (primaryWeaponId >= 0)
            {
                int baseItem = Settings.Instance.itemSettings.Items[primaryWeaponId].baseItem;
                avatarController.Inventory[baseItem] = 2 + (int) (startTime / 50);

                avatarController.Equipment.EquipItem(primaryWeaponId, EquipmentSlotType.None);
            }

            if (secondaryWeaponId >= 0)
            {
                int baseItem = Settings.Instance.itemSettings.Items[secondaryWeaponId].baseItem;
                avatarController.Inventory[baseItem] = 1 + UnityEngine.Random.Range(0, (int) (startTime / 50));

                // The secondary goes into the SecondaryWeapon slot only when a primary was
                // equipped.
                avatarController.Equipment.EquipItem(secondaryWeaponId, primaryWeaponId >= 0
                    ? EquipmentSlotType.SecondaryWeapon
                    : EquipmentSlotType.None);
            }

            // Before the late phase an armed bot becomes a hidden ambusher with 20% chance. It is
            // parked with navigation off and its medkits removed, and waits for Update to reveal
            // it.
            if (!botPartyStarted)
            {
                if (primaryWeaponId >= 0 || secondaryWeaponId >= 0)
                {
                    if (UnityEngine.Random.value < 0.2f)
                    {
                        controller.navEnabled = false;
                        controller.offsetVector = Vector3.zero;
                        controller.navAgent.isStopped = true;
                        controller.surpriseAmbush = true;

                        controller.navAgent.enabled = false;
                        controller.avatarController.character.transform.position = new Vector3(800, 0, 800);
                        controller.avatarController.Inventory.Remove(gameManager.ItemManager.MedkitItemId);
                    }
                }
            }

            // Attributes are recalculated after the loadout is final, so weapon range and speed
            // reflect the equipped items.
            avatarController.CalculateAttributes();

            avatarController.ResetWeapon(false);

            // A parachuting bot starts at full health 10 units above its spawn point with
            // navigation off. ProcessAI and ProcessBotView skip it until it lands.
            if (wantParachute)
            {
                controller.avatarController.Health = controller.avatarController.MaxHealth;
                controller.navEnabled = false;
                controller.navAgent.enabled = false;
                controller.tacticTimer = 99;
                controller.avatarController.character.transform.position = spawnPoint + Vector3.up * 10;
                controller.avatarController.Parachute();
            }

            return controller;
        }

        /// <summary>
        /// Picks a random way point that meets the phase rules, or the zone centre if none does.
        /// While the zone state is Blue, the zone is treated as unbounded and centred at the
        /// origin.
        /// </summary>
        Vector3 GetSpawnPoint(bool aroundCircle)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0);
            Vector3 zoneCenter = default;
            float zoneRadius = float.MaxValue;

            if (zoneInfo.state != ZoneState.Blue)
            {
                Vector2 center = zoneInfo.curZone.center;
                zoneCenter = new Vector3(gameManager.MapOffset.x + center.x, gameManager.MapOffset.y,
                    gameManager.MapOffset.z + center.y);
                zoneRadius = zoneInfo.curZone.radius;
            }

            int pointsCount = botWayPoints.childCount;

            Vector3 playerPos = zoneCenter;

            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                playerPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            }

            spawnPointsBuffer.Clear();

            float time = gameManager.GameTime;

            for (int i = 0; i < pointsCount; i++)
            {
                Vector3 point = botWayPoints.GetChild(i).position;
                Vector3 delta = point - playerPos;
                float r = delta.sqrMagnitude;
                float bpr = (point - zoneCenter).magnitude;

                if (aroundCircle)
                {
                    // Late-phase rule: more than 8 units from the player, inside 80% of the
                    // current zone radius, beyond 15% of the next zone's radius from the current
                    // centre, and either at least 30 units away or out of the player's eye-line
                    // (the eye-level Linecast on mask 1 hits). No non-local avatar may be within
                    // 35 units. This branch reads the local avatar's eye height, so that avatar
                    // must exist.
                    if (r > 8 * 8 && bpr < zoneRadius * 0.8f && bpr > zoneInfo.nextZone.radius * 0.15f)
                    {
                        bool noneNear = true;

                        if (r >= 30 * 30 ||
                            Physics.Linecast(playerPos + new Vector3(0, gameManager.AvatarManager.LocalAvatar.EyeHeight, 0),
                                point + new Vector3(0, gameManager.AvatarManager.LocalAvatar.EyeHeight, 0), 1))
                        {
                            foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
                            {
                                if (!avatar.isLocalAvatar)
                                {
                                    if (((point - avatar.character.transform.position).magnitude < 35))
                                    {
                                        noneNear = false;
                                        break;
                                    }
                                }
                            }

                            if (noneNear)
                            {
                                spawnPointsBuffer.Add(point);
                            }
                        }
                    }
                }
                else
                {
                    // First 25 seconds: 8 to 25 units from the player, with nothing within 10
                    // units above the point.
                    if (time < 25)
                    {
                        if (r > 8 * 8 && r < 25 * 25 &&
                            !Physics.Linecast(point + new Vector3(0, 10, 0), point + new Vector3(0, 0.2f, 0),
                                1))
                        {
                            spawnPointsBuffer.Add(point);
                        }
                    }
                    else
                    {
                        // Later: 8 to 60 units from the player, inside the current zone, and
                        // either at least 30 units away or out of sight at one unit up.
                        if (r > 8 * 8 && r < 60 * 60 && bpr < zoneRadius)
                        {
                            if (r >= 30 * 30 ||
                                Physics.Linecast(playerPos + new Vector3(0, 1, 0), point + new Vector3(0, 1, 0),
                                    1))
                            {
                                spawnPointsBuffer.Add(point);
                            }
                        }
                    }
                }
            }


            if (spawnPointsBuffer.Count > 0)
            {
                return spawnPointsBuffer[UnityEngine.Random.Range(0, spawnPointsBuffer.Count)];
            }
            else
            {
                return zoneCenter;
            }
        }

        /// <summary>
        /// Registers another peer's bot under that peer's id. No position is set here. The
        /// controller goes into remoteBots, where Update takes over only once the bot's data goes
        /// stale.
        /// </summary>
        internal AvatarController InitRemoteBot(int botId, int peerId, CharacterType characterType)
        {
            AvatarController avatarController = gameManager.AvatarManager.AddAvatar(botId, peerId, characterType, null, null);

            string skinId = GetRandomSkin(characterType).name;

            avatarController.SetSkin(skinId);


            avatarController.IsBot = true;
            avatarController.isRemoteBot = true;

            avatarController.OnSpawn();

            NavMeshAgent agent = avatarController.character.gameObject.GetComponent<NavMeshAgent>();

            agent.speed = avatarController.GetModifiedVelocityAttribute();

            agent.enabled = true;

            agent.acceleration = 105;
            agent.angularSpeed = 10;

            BotController controller = new BotController
            {
                avatarController = avatarController,
                navAgent = agent,
                name = PopBotName(botId),
                look = avatarController.character.transform.forward,
            };

            remoteBots.Add(controller);

            return avatarController;
        }

        internal class BotDeathLog
        {
            public int killerId;
            public int victimId;
        }

        /// <summary>
        /// Applies a hit to a bot owned by this peer; others are ignored. Dead, rolling and dashing
        /// bots take no damage. Unless ignoreModifiers is set, the shooter's modifier for the
        /// weapon scales and then adds damage, and a shield absorbs first. Example: 20 × 1.5 + 5 =
        /// 35 against a 10-point shield leaves 25. Buffs apply only if the bot survives.
        /// </summary>
        internal void HitBot(int shooterId, AvatarController botAvatar, int weaponId, float damage, bool buffApplied,
            bool ignoreModifiers = false)
        {
            if (botAvatar.peerId != gameManager.AvatarManager.LocalAvatarId)
            {
                return; // Don't apply hits on other peer's bot
            }

            if (botAvatar.CurrentState == AvatarController.State.Dead || botAvatar.CurrentState == AvatarController.State.Roll || botAvatar.CurrentState == AvatarController.State.Dash)
            {
                return;
            }

            foreach (BotController bot in bots)
            {
                if (bot.avatarController == botAvatar)
                {
                    // Records when this shooter last hit the bot, even if the damage is later
                    // absorbed.
                    bot.lastDamageFrom[shooterId] = Time.time;
                    break;
                }
            }

            AvatarController shooter = gameManager.AvatarManager.GetAvatar(shooterId);

            int botPrevHp = botAvatar.Health;

            if (ignoreModifiers)
            {
                botAvatar.Health -= (int) damage;
            }
            else
            {
                BuffInfo shieldBuff = botAvatar.buffs[(byte)BuffType.Shield];
                ItemModifier modifier = null;

                if (shooter != null)
                {
                    if (shooter.isLocalAvatar)
                    {
                        shooter.DeathMark(botAvatar.id, weaponId);
                    }


                    if (shooter.Modifiers.TryGetValue(weaponId, out modifier))
                    {
                        damage *= modifier.relativeDamage;
                        damage += modifier.damage;
                    }
                }

                if (shieldBuff.isActive)
                {
                    float shieldTick = Mathf.Min(damage, shieldBuff.amount);

                    shieldBuff.amount -= shieldTick;
                    damage -= shieldTick;

                    // The shield buff ends only when its amount drops to exactly zero.
                    if (shieldBuff.amount == 0f)
                    {
                        shieldBuff.isActive = false;
                    }
                }

                botAvatar.Health -= (int) damage;

                if (botAvatar.Health > 0)
                {
                    if (buffApplied)
                    {
                        Items.ItemData item = Settings.Instance.itemSettings.Items[weaponId].data;

                        botAvatar.AddBuff(item.buff, item.buffTicks, item.buffPeriod,
                            item.buffAmount, item.buffMaxAmount);
                    }

                    if (modifier != null && modifier.buff != BuffType.None)
                    {
                        botAvatar.AddBuff(modifier.buff, modifier.buffTicks, modifier.buffPeriod,
                            modifier.buffAmount, modifier.buffMaxAmount);
                    }


                }
            }

            // Only the hit that crosses from above zero to zero or below reports the kill, with
            // the post-shield damage.
            if (botPrevHp > 0 && botAvatar.Health <= 0)
            {
                KillBot(shooterId, botAvatar.id, (int) damage);
            }
        }

        /// <summary>
        /// Expected number of avatars the player should have seen by this game time: 0 before 30
        /// seconds, rising step by step to 6 from 180 seconds on. Update compares it with the
        /// player's seen count.
        /// </summary>
        int GetDetectedAvatarsCount()
        {
            float time = gameManager.GameTime;

            if (time < 30) return 0;

            if (time < 50) return 1;

            if (time < 80) return 2;

            if (time < 100) return 3;

            if (time < 140) return 4;

            if (time < 180) return 5;

            return 6;
        }

        /// <summary>
        /// Queues a medkit outside easy mode when nothing is detected, health is below 75% and at
        /// least one medkit is held.
        /// </summary>
        void DoMedkitIfNeeded(BotController bot)
        {
            if (!gameManager.IsEasyMode && bot.detectedAvatars.Count == 0 && (bot.avatarController.Health / (float) bot.avatarController.MaxHealth) < 0.75f &&
                bot.avatarController.Inventory.ContainsKey(gameManager.ItemManager.MedkitItemId) &&
                bot.avatarController.Inventory[gameManager.ItemManager.MedkitItemId] > 0)
            {
                bot.consumable = gameManager.ItemManager.MedkitItemId;
            }
        }

        /// <summary>
        /// Per-frame brain of a local bot. It rebuilds perception lists, handles pickups, chests
        /// and loot-point visits, flips strafing, moves strategyTimer forward on changes and runs
        /// DoThink when due, then calls the current strategy's Do* method. ProcessBotView reads the
        /// results afterwards.
        /// </summary>
        void ProcessAI(BotController bot)
        {
            if (bot.surpriseAmbush)
            {
                return;
            }

            if (bot.avatarController.CurrentState == AvatarController.State.Finishing ||
                bot.avatarController.CurrentState == AvatarController.State.Parachute)
            {
                bot.fire = false;
                return;
            }

            // A bot below -0.6 in local height hits itself for 100 each frame with weapon 1 until
            // it dies.
            if (bot.avatarController.character.transform.localPosition.y < -0.6f)
            {
                HitBot(bot.avatarController.id, bot.avatarController, 1, 100, false);
                return;
            }

            bot.speed = bot.avatarController.GetModifiedVelocityAttribute();

            bot.navAgent.speed = bot.speed;


            bot.switchTimer -= Time.deltaTime;

            Vector3 botPos = bot.avatarController.character.transform.position;

            if (bot.avatarController.CurrentState == AvatarController.State.Finishing)
            {
                return;
            }

            // The perception lists are cleared and rebuilt every frame, so they always describe
            // the current frame.
            bot.detectedAvatars.Clear();
            bot.visibleAvatars.Clear();

            int attackingAvatars = 0;
            bot.nearAvatars.Clear();

            foreach (AvatarController avatarController in gameManager.AvatarManager.avatars)
            {
                if (avatarController.CurrentState == AvatarController.State.Dead)
                {
                    continue;
                }

                if (avatarController == bot.avatarController)
                {
                    continue;
                }

                Vector3 vec = avatarController.character.transform.position - botPos;
                float targetMagnitude = vec.magnitude;

                if (targetMagnitude < 35 && !avatarController.IsBot)
                {
                    bot.nearAvatars.Add(avatarController.id);
                }

                // Within 25 units an avatar counts as detected. It counts as attacking unless it
                // looks almost straight away from the bot, and as visible within 20 units with
                // clear line of sight.
                if (targetMagnitude < 25)
                {
                    if (Vector3.Dot(vec.normalized, avatarController.LookDirection) < 0.8f)
                    {
                        attackingAvatars++;
                    }

                    if (targetMagnitude < 20)
                    {
                        if (!Physics.Linecast(
                            avatarController.character.transform.localPosition + new Vector3(0, avatarController.EyeHeight, 0),
                            botPos + new Vector3(0, bot.avatarController.EyeHeight, 0),
                            1))
                        {
                            bot.visibleAvatars.Add(avatarController.id);
                        }
                    }

                    bot.detectedAvatars.Add(avatarController.id);
                }
            }


            // aloneTimer rises while no non-bot is within 35 units and falls otherwise. The local
            // avatar counts here because it is removed from the list only afterwards.
            if (bot.nearAvatars.Count == 0)
            {
                bot.aloneTimer += Time.deltaTime;
            }
            else
            {
                bot.aloneTimer -= Time.deltaTime;
            }

            bot.nearAvatars.Remove(gameManager.AvatarManager.LocalAvatarId);

            bot.aloneTimer = Mathf.Clamp(bot.aloneTimer, 0, 10);


            bool nearItem = false;
            // Because wantItem is cleared just above, only a set targetItemIntance lets the pickup
            // block run.
            bot.wantItem = false;

            if (bot.targetItemIntance >= 0 || bot.wantItem)
            {
                foreach (KeyValuePair<int, LootManager.ItemInstance> item in gameManager.LootManager.items)
                {
                    Vector3 delta = item.Value.gameObject.transform.position - botPos;

                    // Any item within 3.2 units counts, not only the targeted one. When lootTimer
                    // reaches 1.5 seconds, the item being iterated is the one taken.
                    if (delta.magnitude <= 3.2f)
                    {
                        nearItem = true;

                        bot.lootTimer += Time.deltaTime;

                        if (bot.lootTimer >= 1.5f)
                        {
                            // Weapon pickups depend on free slots. With no primary, the weapon is
                            // equipped there. With no secondary, it goes into that slot. If it
                            // shares a base item with a held gun, only its ammo is taken.
                            // Otherwise the bot gives up on it. Ammo is one clip if the base item
                            // is already held, else three clips.
                            if (item.Value.itemData is WeaponItemData weaponItemBase)
                            {
                                int primaryWeaponId =
                                    bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);

                                int secondaryWeaponId =
                                    bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);

                                int baseItem = -1;
                                int baseItem1 = -1;
                                int ammo =
                                    ((WeaponItemData) Settings.Instance.itemSettings.GetItem(item.Value.itemId))
                                    .GetAmmoInClip();

                                if (primaryWeaponId >= 0)
                                {
                                    baseItem = Settings.Instance.itemSettings.Items[primaryWeaponId].baseItem;
                                }

                                if (secondaryWeaponId >= 0)
                                {
                                    baseItem1 = Settings.Instance.itemSettings.Items[secondaryWeaponId].baseItem;
                                }

                                int bi = Settings.Instance.itemSettings.Items[item.Value.itemId].baseItem;

                                if (primaryWeaponId < 0)
                                {
                                    if (bot.avatarController.HasItem(bi))
                                    {
                                        bot.avatarController.Inventory[bi] += ammo;
                                    }
                                    else
                                    {
                                        bot.avatarController.Inventory[bi] = 3 * ammo;
                                    }

                                    bot.avatarController.Equipment.EquipItem(item.Value.itemId,
                                        EquipmentSlotType.None);

                                    bot.avatarController.CalculateAttributes();
                                    bot.avatarController.ResetWeapon(false);
                                    gameManager.LootManager.RemoveLootInstance(item.Key);
                                    bot.targetItemIntance = -1;
                                    bot.tacticTimer = 99;
                                    bot.wantItem = false;
                                    break;
                                }
                                else if (secondaryWeaponId < 0)
                                {
                                    if (bot.avatarController.HasItem(bi))
                                    {
                                        bot.avatarController.Inventory[bi] += ammo;
                                    }
                                    else
                                    {
                                        bot.avatarController.Inventory[bi] = 3 * ammo;
                                    }

                                    bot.avatarController.Equipment.EquipItem(item.Value.itemId,
                                        EquipmentSlotType.SecondaryWeapon);

                                    bot.avatarController.CalculateAttributes();
                                    bot.avatarController.ResetWeapon(false);
                                    gameManager.LootManager.RemoveLootInstance(item.Key);
                                    bot.targetItemIntance = -1;
                                    bot.tacticTimer = 99;

                                    bot.wantItem = false;


                                    break;
                                }
                                else if (bi == baseItem || bi == baseItem1)
                                {
                                    if (bot.avatarController.HasItem(bi))
                                    {
                                        bot.avatarController.Inventory[bi] += ammo;
                                    }
                                    else
                                    {
                                        bot.avatarController.Inventory[bi] = 3 * ammo;
                                    }

                                    gameManager.LootManager.RemoveLootInstance(item.Key);
                                    break;
                                }
                                else
                                {
                                    bot.targetItemIntance = -1;
                                    bot.tacticTimer = 99;

                                    bot.wantItem = false;
                                }
                            }
                            else
                            {
                                bot.wantItem = false;

                                bot.avatarController.Inventory[item.Value.itemId] = 3;

                                gameManager.LootManager.RemoveLootInstance(item.Key);
                                bot.targetItemIntance = -1;
                                bot.tacticTimer = 99;
                                break;
                            }
                        }
                    }
                }
            }

            if (!nearItem)
            {
                bot.lootTimer = 0;
            }

            // Chest and loot-point checks run on one frame in five, staggered by id % 5 so bots do
            // not all check on the same frame.
            int k = (bot.avatarController.id % 5);

            if (Time.frameCount % 5 == k)
            {
                int openedChestId = -1;

                foreach (KeyValuePair<int, Chest.Chest> chest in gameManager.ChestManager.chests)
                {
                    Vector3 delta = chest.Value.chestBox.transform.position - botPos;

                    // The first chest within open distance is the one being opened. At 80% of the
                    // open time it is unpacked, and with 30% chance a mine is queued.
                    if (delta.magnitude < Settings.Instance.chestLootSettings.openDistance)
                    {
                        openedChestId = chest.Key;
                        break;
                    }
                }

                if (openedChestId >= 0)
                {
                    bot.chestTimer += Time.deltaTime * 5;
                    if (bot.chestTimer >= Settings.Instance.chestLootSettings.openTime * 0.8f)
                    {
                        if (UnityEngine.Random.value < 0.3f)
                        {
                            bot.consumable = gameManager.ItemManager.MineItemId;
                        }

                        gameManager.ChestManager.UnpackChest(openedChestId);
                        bot.tacticTimer = 99;
                    }
                }
                else
                {
                    bot.chestTimer = 0;
                }

                // Before the late phase, an unvisited loot point within 1.5 units is marked
                // visited, unless a chest is being opened. Only the last three visits are
                // remembered.
                if (!botPartyStarted)
                {
                    int pointsCount = botLootPoints.childCount;
                    bool anyNear = false;

                    for (int i = 0; i < pointsCount; i++)
                    {
                        if (!bot.visitedLootPoints.Contains(i))
                        {
                            if ((botLootPoints.GetChild(i).position - botPos).magnitude < 1.5f)
                            {
                                anyNear = true;

                                if (openedChestId < 0)
                                {
                                    bot.visitedLootPoints.Add(i);
                                    bot.tacticTimer =
                                        99; // If we reached the final point, plan a new target immediately.
                                }
                            }
                        }
                    }

                    while (bot.visitedLootPoints.Count > 3)
                    {
                        bot.visitedLootPoints.RemoveAt(0);
                    }

                    if (anyNear)
                    {
                        bot.visitTimer += Time.deltaTime * 5;
                    }
                    else
                    {
                        bot.visitTimer = 0;
                    }
                }
            }


            bot.strafeTimer -= Time.deltaTime;

            if (bot.strafeTimer < 0)
            {
                // Every 3.3 to 8.8 seconds the strafe side flips.
                bot.strafeTimer = GetReactionTime() * 11;
                bot.strafeLeft = !bot.strafeLeft;
            }

            // Changes pull the next think closer: +0.75 when the attacker count changes, +1.5 when
            // the detected count changes, +1.65 when health moves into another 20-point band.
            // Example: 61 to 59 crosses from band 3 to band 2.
            if (bot.oldAttackingAvatars != attackingAvatars)
            {
                bot.strategyTimer += 0.75f;
            }

            if (bot.oldDetectedAvatars != bot.detectedAvatars.Count)
            {
                bot.strategyTimer += 1.5f;
            }

            if (Mathf.FloorToInt(bot.oldHp / 20f) != Mathf.FloorToInt(bot.avatarController.Health / 20))
            {
                bot.strategyTimer += 1.65f;
            }

            bot.oldAttackingAvatars = attackingAvatars;
            bot.oldDetectedAvatars = bot.detectedAvatars.Count;
            bot.oldHp = bot.avatarController.Health;

            // On its knees the bot always retreats, and strategyTimer stops advancing.
            if (bot.avatarController.CurrentState == AvatarController.State.Knee)
            {
                bot.strategy = BotStrategy.Retreat;
            }
            else
            {
                bot.strategyTimer += Time.deltaTime;

                // A new think happens after 12 seconds in any strategy, or sooner: 4.5 in
                // SeekLoot, 3.5 in AttackMove, 5 in Retreat. tacticTimer 99 makes the new strategy
                // plan on this same frame.
                if (bot.strategyTimer > 12
                    || bot.strategy == BotStrategy.SeekLoot && bot.strategyTimer > 4.5f
                    || bot.strategy == BotStrategy.AttackMove && bot.strategyTimer > 3.5f
                    || bot.strategy == BotStrategy.Retreat && bot.strategyTimer > 5
                )
                {
                    bot.strategyTimer = 0;
                    bot.tacticTimer = 99;

                    DoThink(bot);
                }
            }

            bot.tacticTimer += Time.deltaTime;

            bot.fire = false;

            // The bot faces its travel direction whenever the agent moves faster than about 0.32
            // units/s. DoChase overrides this with the target direction.
            if (bot.navAgent.velocity.sqrMagnitude > 0.1f)
            {
                bot.look = bot.navAgent.velocity.normalized;
            }

            // Seat, target lock and sprint are cleared each frame, so a strategy must set them
            // again on every frame it wants them.
            bot.isSeat = false;
            bot.avatarController.TargetLocked = false;
            bot.avatarController.TargetId = -1;
            bot.wantSprint = false;


            switch (bot.strategy)
            {
                case BotStrategy.Retreat:
                    DoRetreat(bot);
                    break;
                case BotStrategy.SeekLoot:
                    DoSeekLoot(bot);
                    break;
                case BotStrategy.Chase:
                    DoChase(bot);
                    break;
                case BotStrategy.AttackMove:
                    DoAttackMove(bot);
                    break;
                case BotStrategy.Ambush:
                    DoAmbush(bot);
                    break;
            }
        }

        /// <summary>
        /// Picks a strategy by comparing how fast the bot and its enemies could kill each other,
        /// adding expected zone damage, then rolling a biased random number. It may also pick an
        /// item to go for and switch to the secondary weapon.
        /// </summary>
        void DoThink(BotController bot)
        {
            int mainWeaponId = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            bool hasMain = mainWeaponId >= 0;
            bool hasSecondary = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) >= 0;
            float myHealth = bot.avatarController.Health;

            if (gameManager.IsEasyMode)
            {
                myHealth = bot.avatarController.MaxHealth;
            }

            float myDangerAmount = 0;

            // Own damage rate: 10 when unarmed, else 70 × (1 + 0.15 × rarity). Example: rarity 2
            // gives 91.
            if (!hasMain)
            {
                myDangerAmount += 10;
            }
            else
            {
                myDangerAmount += 70;

                int itemRarity = (int) Settings.Instance.itemSettings.Items[mainWeaponId].data.rarity;

                myDangerAmount *= (1 + 0.15f * itemRarity);
            }

            // Starts at 10 so the time-to-kill-me division below never divides by zero.
            float dangerAmount = 10;
            float enemiesHealth = 0;

            foreach (int avatarId in bot.detectedAvatars)
            {
                var avatarController = gameManager.AvatarManager.GetAvatar(avatarId);

                if (avatarController is null || 
                    avatarController.CurrentState == AvatarController.State.Dead ||
                    avatarController.CurrentState == AvatarController.State.Knee)
                {
                    continue;
                }

                bool noWall =
                    !Physics.Linecast(
                        avatarController.character.transform.localPosition + new Vector3(0,
                            avatarController.EyeHeight, 0),
                        bot.avatarController.character.transform.localPosition + new Vector3(0,
                            bot.avatarController.EyeHeight, 0), 1);

                int weaponId = avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                bool enemyHasMain = weaponId >= 0;

                Vector3 vec = avatarController.character.transform.position -
                              bot.avatarController.character.transform.position;

                float distance = vec.magnitude;

                if (avatarController.CurrentState == AvatarController.State.Knee ||
                    avatarController.CurrentState == AvatarController.State.Finishing)
                {
                    continue;
                }

                // An enemy counts as a full threat only when it does not look almost straight away
                // from the bot and no wall is between them. Otherwise it adds 20 if armed and 2 if
                // not.
                bool wantAttack = Vector3.Dot(vec.normalized, avatarController.LookDirection) < 0.9f;

                float dangerDelta = 0;

                // Потенциальная опасность при правильном наведением
                if (wantAttack && noWall)
                {
                    // Unarmed enemies count 20 within 2.5 units, else 10. Armed ones use the same
                    // 70 × rarity formula as the bot itself.
                    if (!enemyHasMain)
                    {
                        dangerDelta += distance < 2.5f ? 20 : 10;
                    }
                    else
                    {
                        dangerDelta += 70;

                        int itemRarity = (int) Settings.Instance.itemSettings.Items[weaponId].data.rarity;

                        dangerDelta *= (1 + 0.15f * itemRarity);
                    }


                    // In easy mode, when the local avatar is checked and exactly one avatar is
                    // visible, the first three bots add 10000, which later drops their fight
                    // chance to its floor. Other bots weigh the threat ×1.75 unless they are
                    // already targeting the local avatar.
                    if (gameManager.IsEasyMode)
                    {
                        if (avatarController.isLocalAvatar && bot.visibleAvatars.Count == 1)
                        {
                            bool attackMe = bot.targetId == gameManager.AvatarManager.LocalAvatarId;

                            if (bot.avatarController.id <
                                BotAvatarIdOffset + 50 * gameManager.AvatarManager.LocalAvatar.id + 3)
                            {
                                dangerAmount += 10000;
                            }
                            else if (!attackMe)
                            {
                                dangerAmount += dangerDelta * 1.75f;
                            }
                            else
                            {
                                dangerAmount += dangerDelta;
                            }
                        }
                        else
                        {
                            dangerAmount += dangerDelta;
                        }
                    }
                    else
                    {
                        dangerAmount += dangerDelta;
                    }
                }
                else
                {
                    dangerAmount += enemyHasMain ? 20 : 2;
                }

                enemiesHealth += avatarController.Health;
            }


            // Time to walk to the next zone's edge at the PlayerVelocity attribute. Damage from
            // the zone over that time counts as extra danger.
            float timeToSafeZoneEntrance = GetTimeToSafeZone(bot);

            float estimatedZoneDamage = 0;

            if (timeToSafeZoneEntrance > 0)
            {
                estimatedZoneDamage = GetExtimatedDamageFromZone(bot, timeToSafeZoneEntrance);
            }

            dangerAmount += estimatedZoneDamage;

            string dlog = "";
            dlog += " myDangerAmount: " + myDangerAmount;
            dlog += " dangerAmount: " + dangerAmount;

            float fightChance = 1;

            // If zone damage plus 80 would exceed own health, the bot avoids fighting altogether.
            if (estimatedZoneDamage + 80 > myHealth)
            {
                dlog += " Зона может меня убить";
                fightChance = 0;
            }
            else if (enemiesHealth > 0)
            {
                // With r = timeToKillEnemies / (timeToKillMe + timeToKillEnemies), fightChance =
                // clamp01(1.333 - 1.667 × r). It is 1 for r ≤ 0.2 and 0 for r ≥ 0.8. Example: own
                // health 100 against danger 50 gives 2 seconds; enemy health 100 against own rate
                // 70 gives 1.43 seconds; r = 0.42, so the chance is 0.64. A kill under half a
                // second forces 1.
                float timeToKillMe = myHealth / dangerAmount;
                float timeToKillEnemies = enemiesHealth / myDangerAmount;

                dlog += " timeToKillMe: " + timeToKillMe;
                dlog += " timeToKillEnemies: " + timeToKillEnemies;
                
                // y = -1.6666666 x + 1.3333334 линейный спад
                fightChance = Mathf.Clamp01(
                    -1.6666666f * (timeToKillEnemies / (timeToKillMe + timeToKillEnemies)) + 1.3333334f);

                if (timeToKillEnemies < 0.5f)
                {
                    fightChance = 1;
                }
            }

            // The product of two uniform values is biased low, so P(rnd ≤ c) = c(1 - ln c).
            // Example: the 0.35 floor used before 180 seconds gives about a 0.72 chance of
            // fighting.
            float rnd = UnityEngine.Random.value * UnityEngine.Random.value;

            // After 180 seconds the chance becomes all or nothing. Only a near-zero chance can
            // lead to not fighting, and then with 15% odds; everything else fights.
            if (gameManager.GameTime > 180)
            {
                fightChance = fightChance < 0.05f
                    ? (UnityEngine.Random.value <= 0.15f ? 0 : 1)
                    : 1;
            }
            else
            {
                fightChance = Mathf.Clamp(fightChance, 0.35f, 1);
            }

            bool wantFight = rnd <= fightChance;

            float distanceToLocalAvatar = 999;

            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                Vector3 vec = gameManager.AvatarManager.LocalAvatar.character.transform.position -
                              bot.avatarController.character.transform.position;

                distanceToLocalAvatar = vec.magnitude;
            }

            // Order of the decision: a seated bot stays in Ambush. A bot that will not fight
            // retreats if someone is visible and the local avatar is within 17 units, otherwise it
            // seeks loot. A fighting bot chases when something is visible, but an unarmed one
            // chases only with a chance above 0.8. With nothing visible, an armed bot attack-moves
            // and an unarmed one seeks loot.
            if (bot.isSeat)
            {
                bot.strategy = BotStrategy.Ambush;
            }
            else if (!wantFight)
            {
                if (bot.visibleAvatars.Count > 0 && distanceToLocalAvatar < 17)
                {
                    // A short consumable delay lets the Roll or Shield queued by DoRetreat go off
                    // soon.
                    bot.consumableTimer = 1.5f;
                    bot.strategy = BotStrategy.Retreat;
                }
                else
                {
                    bot.strategy = BotStrategy.SeekLoot;
                }
            }
            else if (bot.visibleAvatars.Count > 0)
            {
                if (!hasMain && !hasSecondary)
                {
                    if (fightChance > 0.8f)
                    {
                        if (gameManager.IsEasyMode)
                        {
                            //не преследовать настоящего игрока в нокдауне
                            if (bot.visibleAvatars.Count == 1)
                            {
                                AvatarController av =
                                    gameManager.AvatarManager.GetAvatar(bot.visibleAvatars[0]);

                                if (av.isLocalAvatar && av.CurrentState ==
                                    AvatarController.State.Knee)
                                {
                                    bot.strategy = BotStrategy.SeekLoot;
                                }
                                else
                                {
                                    bot.strategy = BotStrategy.Chase;
                                }
                            }
                            else
                            {
                                bot.strategy = BotStrategy.Chase;
                            }
                        }
                        else
                        {
                            bot.strategy = BotStrategy.Chase;
                        }
                    }
                    else
                    {
                        bot.strategy = BotStrategy.SeekLoot;
                    }
                }
                else
                {
                    bot.strategy = BotStrategy.Chase;
                }
            }
            else if (hasMain)
            {
                bot.strategy = BotStrategy.AttackMove;
            }
            else
            {
                bot.strategy = BotStrategy.SeekLoot;
            }

            // Попытка сменить предмет
            if (bot.strategy == BotStrategy.Chase || bot.strategy == BotStrategy.Retreat)
            {
                bot.wantItem = false;

                bool wantMainWeapon = (!hasMain && !hasSecondary && (UnityEngine.Random.value < 0.85f)) ||
                                      ((hasMain || hasSecondary) && (UnityEngine.Random.value < 0.1f));

                int desiredItemId = -1;
                Vector3 desiredPos = Vector3.zero;

                if (wantMainWeapon)
                {
                    float foundItemDist = float.MaxValue;

                    foreach (KeyValuePair<int, Chest.Chest> chest in gameManager.ChestManager.chests)
                    {
                        Vector3 vec = chest.Value.chestBox.transform.position -
                                      bot.avatarController.character.transform.position;

                        float dist = vec.magnitude;

                        if (dist < foundItemDist)
                        {
                            foundItemDist = dist;
                            desiredPos = chest.Value.chestBox.transform.position;
                        }
                    }

                    if (foundItemDist < 10)
                    {
                        bot.wantItem = true;
                        bot.target = desiredPos;
                    }
                    else
                    {
                        foreach (KeyValuePair<int, LootManager.ItemInstance> item in gameManager.LootManager.items)
                        {
                            bool isWeapon = ((item.Value.itemData as WeaponItemData) != null);

                            if ((hasMain || hasSecondary) == isWeapon) continue;

                            Vector3 vec = item.Value.gameObject.transform.position -
                                          bot.avatarController.character.transform.position;

                            float d = vec.magnitude;
                            if (d < foundItemDist)
                            {
                                desiredPos = item.Value.gameObject.transform.position;
                                desiredItemId = item.Key;
                                foundItemDist = d;
                            }
                        }

                        if (desiredItemId >= 0 && foundItemDist < 13)
                        {
                            bot.targetItemIntance = desiredItemId;
                            bot.target = desiredPos;
                            bot.wantItem = true;
                        }
                    }
                }
            }


            bot.wantFinish = UnityEngine.Random.value < 0.35f;

            // Without a primary but with a secondary, SwitchWeapon is called, at most once every 2
            // seconds.
            if (bot.switchTimer < 0 && !hasMain && hasSecondary)
            {
                bot.avatarController.SwitchWeapon();
                bot.switchTimer = 2;
            }
        }

        /// <summary>
        /// Heads for the best unvisited loot point, or for a nearer suitable item. Sprints while
        /// nobody is visible and replans every 3 seconds.
        /// </summary>
        void DoSeekLoot(BotController bot)
        {
            bot.wantSprint = (bot.visibleAvatars.Count == 0);

            if (bot.tacticTimer < 3) return;

            Vector3 pos = bot.avatarController.character.transform.position;

            bot.tacticTimer = 0;

            float nearestItemDistance = float.MaxValue;
            int nearestItemIndex = (-1);

            //Go to unvisited point and take good loot near

            bot.target = GetUnvisitedLootPoint(bot, out int nextPointIdx);


            Vector3 vec = bot.target - pos;

            float distanceToPoint = vec.magnitude;

            int primaryWeaponId = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            int secondaryWeaponId = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);

            int primaryWeaponBaseItemId = (-1);
            int secondaryWeaponBaseItemId = (-1);

            if (primaryWeaponId >= 0)
            {
                primaryWeaponBaseItemId = Settings.Instance.itemSettings.Items[primaryWeaponId].baseItem;
            }

            if (secondaryWeaponId >= 0)
            {
                secondaryWeaponBaseItemId = Settings.Instance.itemSettings.Items[secondaryWeaponId].baseItem;
            }

            // Weapon range above 21 counts as long range; the same cutoff classes items on the
            // ground.
            bool wantLongRange = bot.avatarController.attributes.GetCalculatedValue(AttributeType.WeaponRange) > 21;

            foreach (KeyValuePair<int, LootManager.ItemInstance> item in gameManager.LootManager.items)
            {
                Vector3 vec2 = item.Value.gameObject.transform.position - pos;
                float dist = vec2.magnitude;

                // Only items within 14 units that are nearer than the best so far are considered.
                if (dist >= nearestItemDistance || !(dist < 14))
                {
                    continue;
                }

                // With both slots full, only weapons sharing a base item with a held gun qualify.
                // With just a primary, only weapons of the other range class qualify. Bots with no
                // primary accept any weapon, and non-weapons always qualify.
                if (item.Value.itemData is WeaponItemData && primaryWeaponId >= 0)
                {
                    if (secondaryWeaponId >= 0)
                    {
                        int itemBaseId =
                            Settings.Instance.itemSettings.Items[item.Value.itemId].baseItem;

                        if ((itemBaseId != primaryWeaponBaseItemId) &&
                            (itemBaseId != secondaryWeaponBaseItemId))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        bool isLongRange = false;

                        for (int o = 0; o < item.Value.itemData.baseAttributeValues.Length; o++)
                        {
                            AttributeValue value = item.Value.itemData.baseAttributeValues[o];

                            if (value.attributeType == AttributeType.WeaponRange)
                            {
                                isLongRange = value.value > 21;
                                break;
                            }
                        }

                        if (isLongRange == wantLongRange)
                        {
                            continue;
                        }
                    }
                }

                nearestItemDistance = dist;
                nearestItemIndex = item.Key;
            }

            // An item replaces the loot point only when it is at least 2 units closer. Its key
            // must also be above zero.
            if (nearestItemIndex > 0 && nearestItemDistance < distanceToPoint - 2 && nearestItemDistance < 14)
            {
                LootManager.ItemInstance itemInstance = gameManager.LootManager.items[nearestItemIndex];
                bot.target = itemInstance.gameObject.transform.position;
                bot.targetItemIntance = nearestItemIndex;
            }


            // With nobody visible a trap (50%, when held) or a mine is queued. ProcessBotView uses
            // it only if the bot actually holds it.
            if (bot.visibleAvatars.Count == 0)
            {
                if (bot.avatarController.HasItem(gameManager.ItemManager.TrapItemId) &&
                    UnityEngine.Random.value < 0.5f)
                {
                    bot.consumable = gameManager.ItemManager.TrapItemId;
                }
                else
                {
                    bot.consumable = gameManager.ItemManager.MineItemId;
                }
            }

            bot.navEnabled = true;
            bot.navAgent.isStopped = false;

            NavMeshPath path2 = new NavMeshPath();

            if (bot.navAgent.CalculatePath(bot.target, path2))
            {
                bot.navAgent.SetPath(path2);
            }


            DoMedkitIfNeeded(bot);
        }

        /// <summary>
        /// Flees from visible threats and from the local avatar, leaning toward the next safe zone.
        /// A queued Roll, or with 10% chance a Shield, helps it break away.
        /// </summary>
        void DoRetreat(BotController bot)
        {
            bot.targetId = -1;

            if (bot.wantItem)
            {
                bot.consumable = -1;
            }
            else
            {
                bot.consumable = gameManager.ItemManager.RollItemId;

                if (UnityEngine.Random.value < 0.1f &&
                    bot.avatarController.HasItem(gameManager.ItemManager.ShieldItemId))
                {
                    bot.consumable = gameManager.ItemManager.ShieldItemId;
                }
            }

            bot.wantSprint = true;

            // Reaching within 2 units of the target forces an immediate new escape point.
            if (Vector3.SqrMagnitude(bot.avatarController.character.transform.position - bot.target) < 4)
            {
                bot.tacticTimer = 99;
            }

            if (bot.tacticTimer < 3) return;

            bot.tacticTimer = 0;

            // Starts as a 0.2-long vector pointing away from the next zone's centre. Adding the
            // unit directions to threats and then negating the sum gives a heading away from
            // threats that leans slightly toward the zone. Example: a threat to the east and the
            // zone to the north end as west plus 0.2 north.
            Vector2 safeZoneCenter = gameManager.ZoneInfoProcessor.GetZoneInfo(0).nextZone.center;

            Vector3 vec = -(new Vector3(gameManager.MapOffset.x + safeZoneCenter.x, gameManager.MapOffset.y,
                gameManager.MapOffset.z + safeZoneCenter.y) - bot.avatarController.character.transform.position)
                .normalized * (0.2f);

            bot.retreat = false;

            bool localNear = false;

            foreach (int id in bot.visibleAvatars)
            {
                AvatarController avatar = gameManager.AvatarManager.GetAvatar(id);
                
                if (avatar is null || 
                    avatar.CurrentState == AvatarController.State.Dead ||
                    avatar.CurrentState == AvatarController.State.Knee)
                {
                    continue;
                }
                
                Vector3 targetVec = avatar.character.transform.position -
                                    bot.avatarController.character.transform.position;

                targetVec.y = 0;
                targetVec.Normalize();

                vec += targetVec;

                if (avatar.isLocalAvatar)
                {
                    localNear = true;
                }
            }

            // The local avatar always counts as a threat, even when it is not visible.
            if (!localNear && gameManager.AvatarManager.LocalAvatar != null)
            {
                Vector3 targetVec = gameManager.AvatarManager.LocalAvatar.character.transform.position -
                                    bot.avatarController.character.transform.position;

                targetVec.y = 0;
                targetVec.Normalize();

                vec += targetVec;
            }

            vec = -vec.normalized;

            // An item target is kept only if it lies roughly along the escape heading (dot at
            // least 0.3).
            if (bot.wantItem)
            {
                if (Vector3.Dot((bot.target - bot.avatarController.character.transform.position).normalized, vec) <
                    0.3f)
                {
                    bot.wantItem = false;
                }
            }

            if (!bot.wantItem)
            {
                bot.target = GetFarSpawnPointOnLine(bot, vec);
            }

            bot.navEnabled = true;
            bot.navAgent.isStopped = false;

            NavMeshPath path = new NavMeshPath();

            if (bot.navAgent.CalculatePath(bot.target, path))
            {
                bot.navAgent.SetPath(path);
            }

            DoMedkitIfNeeded(bot);
        }

        /// <summary>
        /// Every 5 seconds, heads for a way point in the direction of the local avatar, or of the
        /// zone centre when there is none.
        /// </summary>
        void DoAttackMove(BotController bot)
        {
            if (bot.tacticTimer < 5) return;

            bot.tacticTimer = 0;

            Vector3 targetPos;
            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                targetPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            }
            else
            {
                Vector2 o = gameManager.ZoneInfoProcessor.GetZoneInfo(0).curZone.center;
                targetPos = new Vector3(gameManager.MapOffset.x + o.x, gameManager.MapOffset.y, gameManager.MapOffset.z + o.y);
            }

            Vector3 vec = targetPos - bot.avatarController.character.transform.position;

            vec.Normalize();

            bot.target = GetFarSpawnPointOnLine(bot, vec);

            bot.navEnabled = true;
            bot.navAgent.isStopped = false;

            NavMeshPath path = new NavMeshPath();

            if (bot.navAgent.CalculatePath(bot.target, path))
            {
                bot.navAgent.SetPath(path);
            }
        }

        /// <summary>
        /// Hides in bush points and crouches. A visible, live, standing avatar within 10 units ends
        /// the ambush: isSeat is cleared and strategyTimer 99 makes DoThink choose again.
        /// </summary>
        void DoAmbush(BotController bot)
        {
            if (bot.visibleAvatars.Count > 0)
            {
                foreach (int id in bot.visibleAvatars)
                {
                    AvatarController avatar = gameManager.AvatarManager.GetAvatar(id);
                    
                    if (avatar is null || 
                        avatar.CurrentState == AvatarController.State.Dead ||
                        avatar.CurrentState == AvatarController.State.Knee)
                    {
                        continue;
                    }

                    Vector3 targetVec = avatar.character.transform.position -
                                        bot.avatarController.character.transform.position;

                    float s = Mathf.Clamp(targetVec.magnitude, 0, 25);

                    if (s > 10)
                    {
                        continue;
                    }

                    bot.isSeat = false;
                    bot.strategyTimer = 99;

                    return;
                }
            }


            // Between replans (every 2 seconds), the bot stops and crouches once it is within 0.5
            // units of its hide point.
            if (bot.tacticTimer < 2)
            {
                if ((bot.target - bot.navAgent.nextPosition).magnitude < 0.5f)
                {
                    bot.navEnabled = false;
                    bot.navAgent.isStopped = true;
                    bot.offsetVector = Vector3.zero;
                    bot.isSeat = true;
                }

                return;
            }

            bot.tacticTimer = 0;


            bot.target = GetHidePoint(bot);

            if ((bot.target - bot.navAgent.nextPosition).magnitude < 0.5f)
            {
                bot.navEnabled = false;
                bot.navAgent.isStopped = true;
                bot.offsetVector = Vector3.zero;
                bot.isSeat = true;
            }
            else
            {
                bot.navEnabled = true;
                bot.navAgent.isStopped = false;

                NavMeshPath path = new NavMeshPath();

                if (bot.navAgent.CalculatePath(bot.target, path))
                {
                    bot.navAgent.SetPath(path);
                }
            }


            DoMedkitIfNeeded(bot);
        }

        /// <summary>
        /// Every 3.5 seconds, picks the most desirable detected enemy. Between picks it aims,
        /// shoots and moves against that target, replanning movement once per reaction time.
        /// </summary>
        void DoChase(BotController bot)
        {
            if (bot.tacticTimer > 3.5f)
            {
                bot.targetId = -1;
                bot.tacticTimer = 0;

                AvatarController bestEnemy = null;
                float bestDesireFactor = 0;

                foreach (int id in bot.detectedAvatars)
                {
                    AvatarController e = gameManager.AvatarManager.GetAvatar(id);

                    if (e == null || e.CurrentState == AvatarController.State.Dead)
                    {
                        continue;
                    }

                    if (gameManager.IsEasyMode && e.isLocalAvatar &&
                        e.CurrentState == AvatarController.State.Knee)
                    {
                        continue;
                    }

                    bool invisible = e.InStealthMode;
                    bool visible = !invisible;

                    // A stealthed enemy is still seen when it shares an invisible zone with the
                    // bot.
                    if (invisible)
                    {
                        for (int i = 0; i < e.stealthAvatarZoneInvisibleIds.Count; i++)
                        {
                            int id2 = e.stealthAvatarZoneInvisibleIds[i];

                            if (bot.avatarController.InInvisibleZone(id2))
                            {
                                visible = true;
                                break;
                            }
                        }
                    }

                    // An enemy is worth attacking when it is not stealthed (or shares a stealth
                    // zone with the bot), or gives itself away by moving, firing or meleeing, and
                    // has no active Invisibility buff.
                    bool wantAttack = true;
                    wantAttack &= (visible ||
                                   e.Velocity.sqrMagnitude > 0.25f ||
                                   e.Buttons == Buttons.Fire ||
                                   e.Buttons == Buttons.Melee);

                    wantAttack &= !e.buffs[(int) BuffType.Invisibility].isActive;

                    Vector3 vec = e.character.transform.position - bot.avatarController.character.transform.position;
                    float distance = Mathf.Clamp(vec.magnitude, 0, 18);

                    bool faceCheck = wantAttack;
                    
                    if (faceCheck)
                    {
                        // True when the enemy looks toward the bot, with the dot of the
                        // bot-to-enemy direction and the enemy's look below -0.8.
                        faceCheck &= Vector3.Dot(vec.normalized, e.LookDirection) < -0.8f;
                    }

                    // Desire score: up to 0.8 for closeness within 18 units, up to 0.5 for missing
                    // health, +0.3 when it faces the bot, +0.25 when knocked down, +0.85 when
                    // attackable. Example: 9 units away at half health and attackable gives 0.4 +
                    // 0.25 + 0.85 = 1.5.
                    float desire = (18 - distance) / 18f * 0.8f;
                    desire += (1 - ((float) e.Health / (float) e.MaxHealth)) * 0.5f;
                    desire += faceCheck ? 0.3f : 0f;
                    desire += e.CurrentState == AvatarController.State.Knee ? 0.25f : 0;
                    desire += wantAttack ? 0.85f : 0f;

                    if (desire > bestDesireFactor)
                    {
                        bestDesireFactor = desire;
                        bestEnemy = e;
                    }
                }

                // If no enemy scored, the first detected one is taken. With nothing detected,
                // strategyTimer 99 sends the bot back to DoThink.
                if (bestEnemy != null)
                {
                    bot.targetId = bestEnemy.id;
                }
                else if (bot.detectedAvatars.Count > 0)
                {
                    bot.targetId = bot.detectedAvatars[0];
                }
                else
                {
                    bot.strategyTimer = 99;
                }
            }

            AvatarController avatarController = gameManager.AvatarManager.GetAvatar(bot.targetId);

            if (avatarController == null || avatarController.CurrentState == AvatarController.State.Dead)
            {
                bot.targetId = -1;
                bot.tacticTimer = 99;
                return;
            }

            Vector3 toTarget = avatarController.character.transform.position -
                               bot.avatarController.character.transform.position;

            float distanceToTarget = toTarget.magnitude;

            bool doShoot = false;

            // A knocked-down target within 10 units may be finished, but easy mode never finishes
            // the local player. More than two visible avatars inside the bot's view cone (dot
            // above 0.8) cancel the finish.
            bool wantFinish = (distanceToTarget < 10 &&
                               avatarController.CurrentState == AvatarController.State.Knee);

            if (gameManager.IsEasyMode && avatarController.isLocalAvatar && wantFinish)
            {
                bot.targetId = -1;
                bot.tacticTimer = 99;
                return;
            }

            if (wantFinish)
            {
                int attackers = 0;
                foreach (int id in bot.visibleAvatars)
                {
                    AvatarController avatarController2 = gameManager.AvatarManager.GetAvatar(id);
                    
                    if (avatarController2 == null || avatarController2.CurrentState == AvatarController.State.Dead)
                    {
                        continue;
                    }

                    Vector3 vec2 = (avatarController2.character.transform.position -
                                    bot.avatarController.character.transform.position).normalized;

                    if (Vector3.Dot(vec2, bot.avatarController.LookDirection) > 0.8f)
                    {
                        attackers++;
                    }
                }

                if (attackers > 2)
                {
                    wantFinish = false;
                }
            }

            bool targetStealthed = avatarController.InStealthMode;
            bool targetVisible = !targetStealthed;

            if (targetStealthed)
            {
                for (int i = 0; i < avatarController.stealthAvatarZoneInvisibleIds.Count; i++)
                {
                    int id = avatarController.stealthAvatarZoneInvisibleIds[i];

                    if (bot.avatarController.InInvisibleZone(id))
                    {
                        targetVisible = true;
                        break;
                    }
                }
            }

            if (!wantFinish)
            {
                // Shooting needs a clear eye-to-eye line, a target that is seen or gives itself
                // away by moving, firing or meleeing, and no active Invisibility buff.
                doShoot = !Physics.Linecast(
                    avatarController.character.transform.localPosition + new Vector3(0, avatarController.EyeHeight, 0),
                    bot.avatarController.character.transform.localPosition +
                    new Vector3(0, bot.avatarController.EyeHeight, 0), 1);

                doShoot &= (targetVisible ||
                            avatarController.Velocity.sqrMagnitude > 0.25f ||
                            avatarController.Buttons == Buttons.Fire ||
                            avatarController.Buttons == Buttons.Melee);
                doShoot &= !avatarController.buffs[(int) BuffType.Invisibility].isActive;
            }

            // Between reaction ticks only aim, fire and sprint update. Fire while finishing only
            // within 3 units; otherwise fire within 17 units when shooting is possible.
            if (bot.reactionTimer > 0)
            {
                bot.reactionTimer -= Time.deltaTime;

                if (wantFinish && bot.wantFinish)
                {
                    bot.fire = (distanceToTarget < 3);
                }
                else
                {
                    bot.fire = doShoot && (distanceToTarget < 17);
                }

                bot.look = toTarget.normalized;

                bot.avatarController.TargetId = bot.targetId;
                bot.avatarController.TargetLocked = doShoot;

                bot.wantSprint = !bot.fire && distanceToTarget > 10 &&
                                 (bot.avatarController.stamina > 0.9f ||
                                  bot.avatarController.IsSprint);
                return;
            }

            // The preferred distance is melee range without a primary, in which case movement also
            // replans every frame. With a primary it is 80% of weapon range, and 11 while
            // reloading.
            float preferredDistance = 1.4f;
            bot.reactionTimer = GetReactionTime();

            int primaryWeaponId = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            int secondaryWeaponId = bot.avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);

            if (bot.avatarController.CurrentState != AvatarController.State.Knee)
            {
                if (primaryWeaponId >= 0)
                {
                    preferredDistance =
                        bot.avatarController.attributes.GetCalculatedValue(AttributeType.WeaponRange) *
                        0.8f;
                }
                else
                {
                    bot.reactionTimer = 0;
                }

                if (bot.avatarController.CurWeaponState == AvatarController.WeaponState.Reloading)
                {
                    preferredDistance = 11;
                }

                // Around 11 units, the bot switches weapons when its preference and the actual
                // distance fall on opposite sides, at most every 2 seconds.
                if (bot.switchTimer < 0 && secondaryWeaponId >= 0)
                {
                    if (preferredDistance > 11 && distanceToTarget < 11)
                    {
                        bot.avatarController.SwitchWeapon();
                        bot.switchTimer = 2;
                    }
                    else if (preferredDistance < 11 && distanceToTarget > 11)
                    {
                        bot.avatarController.SwitchWeapon();
                        bot.switchTimer = 2;
                    }
                }
            }

            // With a shot available and no item or finish pending, the bot keeps its distance:
            // closer beyond 1.25× the preferred distance, away inside 0.75×, plus a sideways
            // strafe of 0.7. Example: preferred 16 closes in beyond 20 and backs off below 12.
            if (!bot.wantItem & doShoot && !wantFinish)
            {
                if (distanceToTarget > preferredDistance * 1.25f)
                {
                    bot.offsetVector.x = toTarget.x;
                    bot.offsetVector.z = toTarget.z;
                    bot.offsetVector.Normalize();
                }
                else if (distanceToTarget < preferredDistance * 0.75f)
                {
                    bot.offsetVector.x = -toTarget.x;
                    bot.offsetVector.z = -toTarget.z;
                    bot.offsetVector.Normalize();
                }
                else
                {
                    bot.offsetVector.Set(0, 0, 0);
                }

                Vector3 strafeVec = default;

                if (bot.strafeLeft)
                {
                    strafeVec.x = -toTarget.z;
                    strafeVec.z = toTarget.x;
                }
                else
                {
                    strafeVec.x = toTarget.z;
                    strafeVec.z = -toTarget.x;
                }

                bot.offsetVector += strafeVec.normalized * 0.7f;

                // A wall within 3 units deflects the move along its normal. If a narrower cast
                // still hits, the move is reversed.
                if (Physics.SphereCast(bot.avatarController.character.center.position,
                    0.3f, bot.offsetVector, out RaycastHit hit, 3, collisionMask))
                {
                    ClipVelocity(ref bot.offsetVector, hit.normal, 1.3f);
                }

                if (Physics.SphereCast(bot.avatarController.character.center.position,
                    0.2f, bot.offsetVector, out hit, 3, collisionMask))
                {
                    bot.offsetVector = -bot.offsetVector;
                }

                // Movement is manual, and the target position is kept for reference.
                bot.target = avatarController.character.transform.position;
                bot.navAgent.isStopped = true;
                bot.navEnabled = false;
                bot.fire = doShoot;
            }
            else
            {
                // Otherwise the bot navigates. Non-bot targets are approached through a far way
                // point in their direction, bots and finish targets directly. A pending item
                // target is kept unless finishing.
                if (!bot.wantItem || wantFinish)
                {
                    if (!avatarController.IsBot && !wantFinish)
                    {
                        bot.target = GetFarSpawnPointOnLine(bot, toTarget.normalized);
                    }
                    else
                    {
                        bot.target = avatarController.character.transform.position;
                    }
                }

                // Shifts the destination one unit against the bot's current look direction.
                bot.target -= bot.avatarController.LookDirection;
                bot.navEnabled = true;
                bot.navAgent.isStopped = false;

                NavMeshPath path2 = new NavMeshPath();

                if (bot.navAgent.CalculatePath(bot.target, path2))
                {
                    bot.navAgent.SetPath(path2);
                }
            }

            // Consumable choice without line of sight: 7–15 units gives a grenade (35%) or molotov
            // (25%); beyond 15 units, a turret with 33% chance if held. With line of sight: 5–15
            // units has a 40% chance of molotov, else boulder, else grenade; beyond 15 units, 3%
            // for turret, shield or berserk and 5% for trap or mine.
            if (!doShoot)
            {
                if (distanceToTarget < 15 && distanceToTarget > 7)
                {
                    float r = UnityEngine.Random.value;

                    if (r < 0.35f)
                    {
                        bot.consumable = gameManager.ItemManager.GrenadeItemId;
                    }
                    else if (r < 0.6f)
                    {
                        bot.consumable = gameManager.ItemManager.MolotovItemId;
                    }
                }
                else if (distanceToTarget > 15)
                {
                    if (UnityEngine.Random.value < 0.33f &&
                        bot.avatarController.HasItem(gameManager.ItemManager.TurretItemId))
                    {
                        bot.consumable = gameManager.ItemManager.TurretItemId;
                    }
                }
            }
            else
            {
                if (distanceToTarget < 15 && distanceToTarget > 5)
                {
                    if (UnityEngine.Random.value < 0.4f)
                    {
                        if (bot.avatarController.HasItem(gameManager.ItemManager.MolotovItemId))
                        {
                            bot.consumable = gameManager.ItemManager.MolotovItemId;
                        }
                        else if (bot.avatarController.HasItem(gameManager.ItemManager.BoulderItemId) &&
                                 UnityEngine.Random.value < 0.5f)
                        {
                            bot.consumable = gameManager.ItemManager.BoulderItemId;
                        }
                        else
                        {
                            bot.consumable = gameManager.ItemManager.GrenadeItemId;
                        }
                    }
                }
                else if (distanceToTarget > 15)
                {
                    float k = UnityEngine.Random.value;

                    if (k < 0.03f)
                    {
                        if (bot.avatarController.HasItem(gameManager.ItemManager.TurretItemId))
                        {
                            bot.consumable = gameManager.ItemManager.TurretItemId;
                        }
                        else if (bot.avatarController.HasItem(gameManager.ItemManager.ShieldItemId))
                        {
                            bot.consumable = gameManager.ItemManager.ShieldItemId;
                        }
                        else if (bot.avatarController.HasItem(gameManager.ItemManager.BerserkItemId))
                        {
                            bot.consumable = gameManager.ItemManager.BerserkItemId;
                        }
                    }
                    else if (k < 0.08f)
                    {
                        if (bot.avatarController.HasItem(gameManager.ItemManager.TrapItemId) &&
                            UnityEngine.Random.value < 0.5f)
                        {
                            bot.consumable = gameManager.ItemManager.TrapItemId;
                        }
                        else
                        {
                            bot.consumable = gameManager.ItemManager.MineItemId;
                        }
                    }
                }
            }

            // A gap of more than 7 units beyond the preferred distance queues a roll with 45%
            // chance. Inside 7 units nothing is queued at all.
            if (distanceToTarget - preferredDistance > 7 && UnityEngine.Random.value < 0.45f)
            {
                bot.consumable = gameManager.ItemManager.RollItemId;
            }

            if (distanceToTarget < 7)
            {
                bot.consumable = -1;
            }

            bot.avatarController.TargetId = bot.targetId;
            bot.avatarController.TargetLocked = doShoot;

            bot.look = toTarget.normalized;

            bot.wantSprint = !bot.fire && distanceToTarget > 10 &&
                             (bot.avatarController.stamina > 0.9f || bot.avatarController.IsSprint);
        }

        /// <summary>
        /// Removes the part of velocity going into the surface, scaled by overbounce, and then any
        /// part still going in. Tiny results are zeroed. Example: (1, 0, 1) against normal (-1, 0,
        /// 0) with 1.3 becomes (-0.3, 0, 1), which slides along the wall and eases off it.
        /// </summary>
        void ClipVelocity(ref Vector3 velocity, Vector3 normal, float overbounce)
        {
            float backoff = Vector3.Dot(velocity, normal) * overbounce;
            Vector3 change = normal * backoff;

            velocity = velocity - change;

            float adjust = Vector3.Dot(velocity, normal);

            if (adjust < 0.0f)
            {
                velocity = velocity + (normal * adjust);
            }

            if (velocity.sqrMagnitude < 0.01f)
            {
                velocity.Set(0, 0, 0);
            }
        }

        /// <summary>
        /// Uniform between 0.3 and 0.8 seconds.
        /// </summary>
        float GetReactionTime()
        {
            return 0.55f + UnityEngine.Random.Range(-0.25f, 0.25f);
        }

        /// <summary>
        /// Picks a random way point 5 to 55 units from the local avatar, inside the current zone,
        /// and within about 49° of direction (dot above 0.65). Without a local avatar, distances
        /// are measured from a fixed point. The fallback is the zone centre.
        /// </summary>
        Vector3 GetFarSpawnPointOnLine(BotController bot, Vector3 direction)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0);
            Vector3 zoneCenter = default;
            float zoneRadius = float.MaxValue;

            if (zoneInfo.state != ZoneState.Blue)
            {
                Vector2 center = zoneInfo.curZone.center;
                zoneCenter = new Vector3(gameManager.MapOffset.x + center.x, gameManager.MapOffset.y,
                    gameManager.MapOffset.z + center.y);
                zoneRadius = zoneInfo.curZone.radius;
            }

            int pointsCount = botWayPoints.childCount;
            Vector3 botPos = bot.avatarController.character.transform.position;
            Vector3 playerPos = new Vector3(300, 300, 300);

            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                playerPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            }

            List<Vector3> points = new List<Vector3>(32);

            for (int i = 0; i < pointsCount; i++)
            {
                Vector3 point = botWayPoints.GetChild(i).position;
                Vector3 vec1 = point - botPos;

                vec1.Normalize();

                float difPlayer = (point - playerPos).sqrMagnitude;

                if (difPlayer > 25 && difPlayer < 55 * 55)
                {
                    if ((point - zoneCenter).magnitude < zoneRadius)
                    {
                        if (Vector3.Dot(vec1, direction) > 0.65f)
                        {
                            points.Add(point);
                        }
                    }
                }
            }

            if (points.Count == 0)
            {
                return zoneCenter;
            }

            return points[UnityEngine.Random.Range(0, points.Count)];
        }

        /// <summary>
        /// Returns the first way point, not a random one, that is 25 to 100 units from the target,
        /// inside the current zone, and within about 46° (dot above 0.7) of the line from the bot
        /// to the target. targetId must name an existing avatar.
        /// </summary>
        Vector3 GetFarSpawnPointOnThisLine(BotController bot)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0);
            Vector3 zoneCenter = default;
            float zoneRadius = float.MaxValue;

            if (zoneInfo.state != ZoneState.Blue)
            {
                Vector2 center = zoneInfo.curZone.center;
                zoneCenter = new Vector3(gameManager.MapOffset.x + center.x, gameManager.MapOffset.y,
                    gameManager.MapOffset.z + center.y);
                zoneRadius = zoneInfo.curZone.radius;
            }

            int pointsCount = botWayPoints.childCount;

            Vector3 playerPos = gameManager.AvatarManager.GetAvatar(bot.targetId).character.transform.position;

            Vector3 vec = (playerPos - bot.navAgent.nextPosition).normalized;

            for (int i = 0; i < pointsCount; i++)
            {
                Vector3 point = botWayPoints.GetChild(i).position;
                Vector3 vec1 = point - bot.navAgent.nextPosition;

                vec1.Normalize();

                float difPlayer = (point - playerPos).sqrMagnitude;

                if (difPlayer > 25 * 25 && difPlayer < 100 * 100)
                {
                    if ((point - zoneCenter).magnitude < zoneRadius)
                    {
                        if (Vector3.Dot(vec1, vec) > 0.7f)
                        {
                            return point;
                        }
                    }
                }
            }

            return zoneCenter;
        }

        /// <summary>
        /// Example: 50 units from the next zone's centre, radius 30, speed 5 gives 4 seconds. It
        /// returns 0 inside the zone or while the state is Blue.
        /// </summary>
        float GetTimeToSafeZone(BotController bot)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0);

            if (zoneInfo.state != ZoneState.Blue)
            {
                Vector2 safeZoneCenter = zoneInfo.nextZone.center;
                Vector3 zoneCenter = new Vector3(gameManager.MapOffset.x + safeZoneCenter.x, gameManager.MapOffset.y,
                    gameManager.MapOffset.z + safeZoneCenter.y);
                float zoneRadius = zoneInfo.nextZone.radius;

                Vector3 vec1 = zoneCenter - bot.avatarController.character.transform.position;
                float distanceToZoneEntrance = vec1.magnitude;

                if (distanceToZoneEntrance <= zoneRadius)
                {
                    return 0;
                }

                float speed = bot.avatarController.attributes.GetCalculatedValue(AttributeType.PlayerVelocity);

                return (distanceToZoneEntrance - zoneRadius) / speed;
            }

            return 0;
        }

        /// <summary>
        /// Adds the zone's damage value for each whole second up to time in which the predicted
        /// zone is not Blue and excludes the bot's current position. The bot is assumed not to
        /// move.
        /// </summary>
        float GetExtimatedDamageFromZone(BotController bot, float time)
        {
            float t = 0;
            float d = 0;

            while (t < time)
            {
                ZoneInfo z = gameManager.ZoneInfoProcessor.GetZoneInfo(t);

                if (z.state != ZoneState.Blue)
                {
                    Vector2 center = z.curZone.center;
                    Vector3 zoneCenter = new Vector3(gameManager.MapOffset.x + center.x,
                        gameManager.MapOffset.y, gameManager.MapOffset.z + center.y);
                    float zoneRadius = z.curZone.radius;

                    if ((zoneCenter - bot.avatarController.character.transform.position).magnitude > zoneRadius)
                    {
                        d += z.damage;
                    }

                    t += 1;
                }
            }

            return d;
        }

        /// <summary>
        /// A Blue state counts as safe everywhere.
        /// </summary>
        bool IsInSafeZone(Vector3 pos, float time)
        {
            ZoneInfo z = gameManager.ZoneInfoProcessor.GetZoneInfo(time);

            if (z.state == ZoneState.Blue)
            {
                return true;
            }

            Vector2 center = z.curZone.center;
            Vector3 zoneCenter = new Vector3(gameManager.MapOffset.x + center.x,
                gameManager.MapOffset.y, gameManager.MapOffset.z + center.y);

            float zoneRadius = z.curZone.radius;

            if ((zoneCenter - pos).magnitude > zoneRadius)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 at the next zone's edge and 1 at the current zone's edge, clamped. It is
        /// scaled ×1.5 while the zone shrinks and is 0 while static with more than 15 seconds left.
        /// Example: current radius 100, next 40, bot at 70 gives 0.5, or 0.75 while shrinking.
        /// </summary>
        float GetDistanceToRedZone(BotController bot)
        {
            ZoneInfo z = gameManager.ZoneInfoProcessor.GetZoneInfo(0);

            if (z.state != ZoneState.Blue)
            {
                if (z.state == ZoneState.BlueRedStatic &&
                    z.remainingTime > 15)
                {
                    return 0;
                }

                Vector2 center = z.curZone.center;
                Vector3 zoneCenter = new Vector3(gameManager.MapOffset.x + center.x,
                    gameManager.MapOffset.y, gameManager.MapOffset.z + center.y);
                float zoneRadius = z.curZone.radius;
                float nextZoneRadius = z.nextZone.radius;
                Vector3 vec = zoneCenter - bot.avatarController.character.transform.position;
                float k = Mathf.Clamp01((vec.magnitude - nextZoneRadius) / (zoneRadius - nextZoneRadius));

                if (z.state == ZoneState.BlueRedDynamic)
                {
                    k = Mathf.Clamp01(k * 1.5f);
                }

                return k;
            }

            return 0;
        }

        /// <summary>
        /// Favours unvisited loot points near the line between the bot and the player, skipping any
        /// within 15 units of the player. A point is accepted when 0.85·d1 + d2 is below the stored
        /// best, which is then set to d1 + d2. It must also be inside the zone predicted for 1.5×
        /// its travel time. The fallback is the next zone's centre with idx -1.
        /// </summary>
        Vector3 GetUnvisitedLootPoint(BotController bot, out int idx)
        {
            int pointsCount = botLootPoints.childCount;

            float best = float.MaxValue;

            ZoneInfo z = gameManager.ZoneInfoProcessor.GetZoneInfo(0);

            Vector3 center = new Vector3(
                gameManager.MapOffset.x + z.nextZone.center.x,
                gameManager.MapOffset.y,
                gameManager.MapOffset.z + z.nextZone.center.y);

            idx = (-1);

            Vector3 playerPos = bot.navAgent.nextPosition;

            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                playerPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            }

            for (int i = 0; i < pointsCount; i++)
            {
                if (bot.visitedLootPoints.Contains(i))
                {
                    continue;
                }

                Vector3 point = botLootPoints.GetChild(i).position;

                Vector3 vec = point - bot.navAgent.nextPosition;
                float d1 = vec.magnitude;
                float d2 = (point - playerPos).magnitude;

                if (d2 < 15)
                {
                    continue;
                }

                if (d1 * 0.85f + d2 < best)
                {
                    if (IsInSafeZone(point, (d1 * 1.5f) / bot.navAgent.speed))
                    {
                        best = d1 + d2;
                        center = point;
                        idx = i;
                    }
                }
            }

            return center;
        }

        /// <summary>
        /// Returns the first way point more than 100 units from the bot that lies inside the next
        /// zone, or the zone centre.
        /// </summary>
        Vector3 GetUnstuckPoint(BotController bot)
        {
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0);
            Vector3 zoneCenter = default;
            float zoneRadius = float.MaxValue;

            if (zoneInfo.state != ZoneState.Blue)
            {
                Vector2 nextZoneCenter = zoneInfo.nextZone.center;
                zoneCenter = new Vector3(gameManager.MapOffset.x + nextZoneCenter.x, gameManager.MapOffset.y,
                    gameManager.MapOffset.z + nextZoneCenter.y);
                zoneRadius = zoneInfo.nextZone.radius;
            }

            int pointsCount = botWayPoints.childCount;

            for (int i = 0; i < pointsCount; i++)
            {
                Vector3 r = botWayPoints.GetChild(i).position - bot.navAgent.nextPosition;

                if (r.sqrMagnitude > 100 * 100)
                {
                    if ((zoneCenter - botWayPoints.GetChild(i).position).magnitude < zoneRadius)
                    {
                        return botWayPoints.GetChild(i).position;
                    }
                }
            }

            return zoneCenter;
        }

        /// <summary>
        /// Picks a random bush point inside the next zone, more than 25 units from the local
        /// avatar, and on the side that avatar's WishDirection faces. Without a local avatar the
        /// bot's own position and direction are used. The fallback is the zone centre.
        /// </summary>
        Vector3 GetHidePoint(BotController bot)
        {
            Vector3 botPos = bot.avatarController.character.transform.position;
            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0);
            Vector3 zoneCenter = default;
            float zoneRadius = float.MaxValue;

            if (zoneInfo.state != ZoneState.Blue)
            {
                Vector2 center = zoneInfo.nextZone.center;
                zoneCenter = new Vector3(gameManager.MapOffset.x + center.x, gameManager.MapOffset.y,
                    gameManager.MapOffset.z + center.y);
                zoneRadius = zoneInfo.nextZone.radius;
            }

            float zoneRadiusSqr = zoneRadius * zoneRadius;

            int pointsCount = botBushPoints.Count;


            List<Vector3> points = new List<Vector3>(32);


            Vector3 playerPos = botPos;
            Vector3 playerFace = bot.avatarController.WishDirection;

            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                playerPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                playerFace = gameManager.AvatarManager.LocalAvatar.WishDirection;
            }


            for (int i = 0; i < pointsCount; i++)
            {
                Vector3 point = botBushPoints[i].transform.position;

                if ((zoneCenter - point).sqrMagnitude >= zoneRadiusSqr)
                {
                    continue;
                }

                Vector3 vec1 = point - playerPos;

                if (vec1.magnitude <= 25)
                {
                    continue;
                }

                vec1.Normalize();

                if (Vector3.Dot(vec1, playerFace) <= 0)
                {
                    continue;
                }

                points.Add(point);
            }

            if (points.Count == 0)
            {
                return zoneCenter;
            }

            return points[UnityEngine.Random.Range(0, points.Count)];
        }
    }
}
