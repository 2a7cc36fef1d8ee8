using System;
using System.Collections.Generic;
using Client.Game.Airdrop;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.Chest;
using Client.Game.Evaluation;
using Client.Game.HUD;
using Client.Game.Items;
using Client.Game.Vehicle;
using Client.Game.Zone;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The state and the managers that every game has. Main creates a subclass before the scene
    /// loads, calls Load every frame until InitComplete, then Update and LateUpdate, and Stop when
    /// the game ends. The virtual Request* methods are the game's own rules applied locally; the
    /// multiplayer game also sends them to the server.
    /// </summary>
    internal abstract class GameManager
    {
        internal enum GameMode
        {
            Normal,
            BalanceTest,
            Tutorial,
            SoundTest
        }

        /// <summary>
        /// Weapon id of a finishing hit.
        /// </summary>
        internal const int FinishingWeaponId = -6;

        /// <summary>
        /// How far the aim laser reaches for a weapon without a range.
        /// </summary>
        private const float DefaultLaserRange = 30f;

        internal readonly GameMode gameMode;
        internal readonly RandomXoroshiro random = new RandomXoroshiro();

        /// <summary>
        /// Steps of Load that need the scene, run one a frame in order after the common ones.
        /// </summary>
        protected readonly Queue<Action<GameManager>> LoadingSteps = new Queue<Action<GameManager>>();

        internal HUDView HUD { get; private set; }
        internal AvatarManager AvatarManager { get; private set; }
        internal ItemManager ItemManager { get; private set; }
        internal LootManager LootManager { get; private set; }
        internal EffectManager EffectManager { get; private set; }
        internal GameAudioManager GameAudioManager { get; private set; }
        internal AudibilityManager AudibilityManager { get; private set; }
        internal BushManager BushManager { get; private set; }
        internal FogOfWarManager FogOfWarManager { get; private set; }
        internal NotificationManager NotificationManager { get; private set; }
        internal CameraController CameraController { get; private set; }
        internal VehicleManager VehicleManager { get; private set; }
        internal ZoneInfoProcessor ZoneInfoProcessor { get; private set; }
        internal AirdropManager AirdropManager { get; private set; }
        internal ChestManager ChestManager { get; private set; }
        internal BotManager BotManager { get; private set; }
        internal Laser Laser { get; private set; }
        internal InputManager inputManager;
        internal ConsumablesManager consumablesManger;
        internal GrenadeManager grenadeManager;
        internal MineManager mineManager;

        /// <summary>
        /// The playable area of the map, read from the scene's world bounds.
        /// </summary>
        internal World World { get; private set; }

        /// <summary>
        /// Offset of the map's origin in the scene, its left-bottom corner; network positions and
        /// zone centres are relative to it (ZoneInfoProcessor measures the player from that corner).
        /// </summary>
        internal Vector3 MapOffset { get; private set; }

        internal bool InitComplete { get; private set; }
        internal bool IsEasyMode { get; private protected set; }
        internal bool IsBusy { get; private protected set; }
        internal int alivePlayersCount;

        private readonly FpsEvaluator fpsEvaluator = new FpsEvaluator(15);
        private readonly Dictionary<int, PlayerInfo> localClients = new Dictionary<int, PlayerInfo>();
        private float gameStartTime = -1f;
        private bool commonStepsQueued;

        protected GameManager(GameMode gameMode)
        {
            this.gameMode = gameMode;
            World = new World();
            alivePlayersCount = Settings.Instance.totalPlayerCount;
        }

        /// <summary>
        /// The frame rate averaged over the last 15 seconds of the game.
        /// </summary>
        internal float AverageFpsInLast15Sec { get { return fpsEvaluator.Average; } }

        internal virtual int LocalClientId { get { return 0; } }

        internal virtual PlayerInfo[] Clients
        {
            get
            {
                PlayerInfo[] clients = new PlayerInfo[localClients.Count];
                localClients.Values.CopyTo(clients, 0);
                return clients;
            }
        }

        internal virtual PlayerInfo LocalClient { get { return GetClient(LocalClientId); } }

        /// <summary>
        /// Seconds since the game began; the zone, the airdrops and the consumables run on it.
        /// </summary>
        internal virtual float GameTime
        {
            get { return gameStartTime < 0f ? 0f : Time.timeSinceLevelLoad - gameStartTime; }
        }

        /// <summary>
        /// The match player with the given peer id; a single-player game makes one on first use.
        /// </summary>
        internal PlayerInfo GetClient(int peerId)
        {
            PlayerInfo[] clients = Clients;
            if (clients != null)
            {
                for (int i = 0; i < clients.Length; i++)
                {
                    if (clients[i] != null && clients[i].peerId == peerId)
                    {
                        return clients[i];
                    }
                }
            }

            PlayerInfo client;
            if (!localClients.TryGetValue(peerId, out client))
            {
                client = new PlayerInfo { peerId = peerId, name = "Player " + peerId, lives = 1 };
                localClients[peerId] = client;
            }

            return client;
        }

        /// <summary>
        /// Runs one loading step a call: first the managers that every game has and the map's
        /// chests, then the steps the subclass queued. InitComplete is set once the queue is empty.
        /// </summary>
        internal void Load()
        {
            if (InitComplete)
            {
                return;
            }

            if (!commonStepsQueued)
            {
                commonStepsQueued = true;
                Queue<Action<GameManager>> own = new Queue<Action<GameManager>>(LoadingSteps);
                LoadingSteps.Clear();
                LoadingSteps.Enqueue(gm => gm.LoadWorld());
                LoadingSteps.Enqueue(gm => gm.LoadManagers());
                LoadingSteps.Enqueue(gm => gm.ChestManager.ResetChests());
                LoadingSteps.Enqueue(gm => gm.LoadSceneManagers());
                while (own.Count > 0)
                {
                    LoadingSteps.Enqueue(own.Dequeue());
                }
            }

            // A step that fails (its scene object is missing) stays first and is tried again on
            // the next call.
            if (LoadingSteps.Count > 0)
            {
                LoadingSteps.Peek()(this);
                LoadingSteps.Dequeue();
            }

            if (LoadingSteps.Count == 0)
            {
                InitComplete = true;
                gameStartTime = Time.timeSinceLevelLoad;
            }
        }

        /// <summary>
        /// Reads the map's bounds from the scene object "World" when it is there (its position is
        /// the map's centre, its scale the map's size); the map's origin is the bounds' left-bottom
        /// corner.
        /// </summary>
        private void LoadWorld()
        {
            float height = 0f;
            GameObject worldObject = GameObject.Find("World");
            if (worldObject != null)
            {
                Vector3 center = worldObject.transform.position;
                Vector3 size = worldObject.transform.localScale;
                height = center.y;
                World = new World
                {
                    left = center.x - size.x * 0.5f,
                    right = center.x + size.x * 0.5f,
                    bottom = center.z - size.z * 0.5f,
                    top = center.z + size.z * 0.5f
                };
            }

            MapOffset = new Vector3(World.left, height, World.bottom);
        }

        /// <summary>
        /// The managers that hold the game's rules and need no scene object.
        /// </summary>
        private void LoadManagers()
        {
            ItemManager = new ItemManager();
            AvatarManager = new AvatarManager(this);
            LootManager = new LootManager(this);
            EffectManager = new EffectManager();
            GameAudioManager = new GameAudioManager();
            AudibilityManager = new AudibilityManager(this);
            BushManager = new BushManager();
            FogOfWarManager = new FogOfWarManager(this);
            NotificationManager = new NotificationManager(this);
            CameraController = new CameraController(this);
            Laser = new Laser();
            consumablesManger = new ConsumablesManager(this);
            grenadeManager = new GrenadeManager(this);
            mineManager = new MineManager(this);
            ZoneInfoProcessor = new ZoneInfoProcessor(this, MapOffset);
            ChestManager = new ChestManager(this);
        }

        /// <summary>
        /// The parts that find their objects in the game scene or load its prefabs: the
        /// vehicles, the HUD, the input, the bots and the airdrops.
        /// </summary>
        private void LoadSceneManagers()
        {
            // Each part is made once; a retry after a failure goes on from the one that failed.
            VehicleManager = VehicleManager ?? new VehicleManager(this);
            HUD = HUD ?? new HUDView(this);
            HUD.consumables.useConsumable = ChooseConsumable;
            HUD.consumables.dispose = DisposeConsumable;
            inputManager = inputManager ?? new InputManager(this);
            BotManager = BotManager ?? new BotManager(this);
            AirdropManager = AirdropManager ?? new AirdropManager(this);
        }

        internal virtual void Stop()
        {
            if (AvatarManager != null)
            {
                AvatarManager.Clear();
            }
        }

        internal virtual void Update()
        {
            if (!InitComplete)
            {
                return;
            }

            fpsEvaluator.Frame(Time.unscaledTime);
            inputManager.Update();
            UpdateLaser();
            AvatarManager.Update();
            FogOfWarManager.Update();
            BotManager.Update();
            consumablesManger.Update();
            grenadeManager.Update();
            mineManager.Update();
            LootManager.Update();
            VehicleManager.Update();
            ZoneInfoProcessor.Update();
            AirdropManager.Update();
            ChestManager.Update();
            AudibilityManager.Update();
            NotificationManager.Update();
            UpdateConsumableSlots();
            HUD.Update();
        }

        /// <summary>
        /// Refreshes the HUD's item slots from the local avatar's inventory, by the protocol of
        /// Consumables: its consumables and skills, its passive items; the other slots empty.
        /// </summary>
        private void UpdateConsumableSlots()
        {
            HUD.consumables.UpdateVersion();
            if (AvatarManager.LocalAvatar != null)
            {
                foreach (KeyValuePair<int, int> item in AvatarManager.LocalAvatar.Inventory)
                {
                    SlotType slot = Settings.Instance.itemSettings.Items[item.Key].data.slot;
                    if (slot == SlotType.Consumables)
                    {
                        HUD.consumables.SetConsumableAmount(item.Key, item.Value);
                    }
                    else if (slot == SlotType.PassiveConsumables)
                    {
                        HUD.consumables.SetPassiveConsumable(item.Key);
                    }
                }
            }

            HUD.consumables.Clear();
        }

        /// <summary>
        /// The press of an item's slot: the local avatar aims and uses the item (InputManager).
        /// </summary>
        private void ChooseConsumable(int itemId)
        {
            AvatarManager.LocalAvatar.chosenConsumable = itemId;
            AvatarManager.LocalAvatar.CurWeaponType = AvatarController.WeaponType.Consumable;
        }

        /// <summary>
        /// An item's slot dropped on the dispose area: the item leaves the local avatar's
        /// inventory and is dropped by it.
        /// </summary>
        private void DisposeConsumable(int itemId)
        {
            AvatarController avatar = AvatarManager.LocalAvatar;
            avatar.Inventory.Remove(itemId);
            RequestItemDrop(itemId, avatar.character.transform.position, true);
        }

        internal virtual void LateUpdate()
        {
            if (!InitComplete)
            {
                return;
            }

            CameraController.LateUpdate();
        }

        /// <summary>
        /// Whether this game applies the damage to players itself; where a server does (the
        /// multiplayer game), the health it sends is the truth.
        /// </summary>
        protected virtual bool AppliesPlayerDamage { get { return false; } }

        /// <summary>
        /// Casts the laser from the local avatar's weapon along its shot direction, as far as the
        /// weapon reaches.
        /// </summary>
        private void UpdateLaser()
        {
            AvatarController avatar = AvatarManager.LocalAvatar;
            if (avatar == null || avatar.primaryWeapon == null || avatar.primaryWeapon.bulletSpawn == null)
            {
                return;
            }

            ItemData weapon = Settings.Instance.itemSettings.GetItem(avatar.primaryWeapon.ItemId);
            float range = weapon != null ? weapon.GetBaseValue(AttributeType.WeaponRange) : 0f;
            Vector3 direction = avatar.ShotDirection.sqrMagnitude > 0f ? avatar.ShotDirection : avatar.LookDirection;
            Laser.Update(avatar.primaryWeapon.bulletSpawn.position, direction, range > 0f ? range : DefaultLaserRange);
        }

        /// <summary>
        /// A shot hit a player's avatar: the shield takes the damage first, then the armour, then
        /// the health. A buff of the weapon is applied to a survivor; at zero health the avatar
        /// goes down on its knees when the knee state is on, otherwise it dies.
        /// </summary>
        internal virtual void RequestHitPlayer(int shooterId, int victimInstance, int weaponId, int damage, bool buffApplied)
        {
            AvatarController victim = AvatarManager.GetAvatar(victimInstance);
            if (!AppliesPlayerDamage || victim == null || victim.IsBot)
            {
                return;
            }

            ApplyDamage(shooterId, victim, weaponId, damage, buffApplied);
        }

        /// <summary>
        /// The local avatar picks up a loot instance, by the rule the bots follow too: a weapon
        /// brings three clips of ammunition for its base item (one clip when the avatar already
        /// has that base item); when it is not a variant of a weapon in hand it is equipped in a
        /// free weapon slot, or in the slot the HUD chose, and the weapon there is dropped.
        /// Armour adds to the armour; anything else goes to the inventory. Returns the item id,
        /// or -1 when there is no such instance or no local avatar; pickedUpCount is the new count
        /// of a non-weapon item (0 for a weapon: the HUD counts its ammunition).
        /// </summary>
        internal virtual int RequestItemPickup(int instanceId, out int pickedUpCount)
        {
            pickedUpCount = 0;
            AvatarController avatar = AvatarManager.LocalAvatar;
            LootManager.ItemInstance instance = LootManager.GetLootInstance(instanceId);
            if (avatar == null || instance == null || instance.itemData == null)
            {
                return -1;
            }

            int itemId = instance.itemId;
            ItemData data = instance.itemData;
            LootManager.RemoveLootInstance(instanceId);

            var weapon = data as WeaponItemData;
            if (weapon != null && data.slot == SlotType.PrimaryWeapon)
            {
                PickUpWeapon(avatar, itemId, weapon, instance.position);
            }
            else if (data.slot == SlotType.Armor)
            {
                RequestGiveArmor(Mathf.Max(1, (int)data.GetBaseValue(AttributeType.ArmorAmount)) * instance.count);
            }
            else
            {
                int count;
                avatar.Inventory.TryGetValue(itemId, out count);
                pickedUpCount = count + instance.count;
                avatar.Inventory[itemId] = pickedUpCount;
            }

            avatar.CalculateAttributes();
            return itemId;
        }

        private void PickUpWeapon(AvatarController avatar, int itemId, WeaponItemData weapon, Vector3 position)
        {
            ItemSettings.ItemInfo[] items = Settings.Instance.itemSettings.Items;
            int baseItem = items[itemId].baseItem;
            int ammo = weapon.GetAmmoInClip();
            int reserve;
            avatar.Inventory[baseItem] = avatar.Inventory.TryGetValue(baseItem, out reserve) ? reserve + ammo : 3 * ammo;

            int primary = avatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            int secondary = avatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
            if ((primary >= 0 && items[primary].baseItem == baseItem) ||
                (secondary >= 0 && items[secondary].baseItem == baseItem))
            {
                return;
            }

            EquipmentSlotType slot;
            if (primary < 0)
            {
                slot = EquipmentSlotType.PrimaryWeapon;
            }
            else if (secondary < 0)
            {
                slot = EquipmentSlotType.SecondaryWeapon;
            }
            else
            {
                // The left slot holds the primary weapon when the character carries it on the left.
                slot = LootManager.PickupSlotLeft == avatar.character.isPrimaryOnLeft
                    ? EquipmentSlotType.PrimaryWeapon
                    : EquipmentSlotType.SecondaryWeapon;
            }

            int replaced = avatar.Equipment.EquipItem(itemId, slot);
            if (replaced >= 0)
            {
                RequestItemDrop(replaced, position, true);
            }

            avatar.CalculateAttributes();
            avatar.ResetWeapon(false);
        }

        /// <summary>
        /// Armour picked up: added to the local avatar's armour up to its maximum.
        /// </summary>
        internal virtual void RequestGiveArmor(int armor)
        {
            AvatarController avatar = AvatarManager.LocalAvatar;
            if (avatar != null)
            {
                avatar.Armor = Mathf.Clamp(avatar.Armor + armor, 0, avatar.MaxArmor);
            }
        }

        /// <summary>
        /// An item is dropped on the ground as a new loot instance of the local player.
        /// </summary>
        internal virtual void RequestItemDrop(int itemId, Vector3 position, bool applyParabolicTrajectory = false)
        {
            if (itemId < 0)
            {
                return;
            }

            int instanceId = LocalClientId * 500 + LootManager.instanceOffset++;
            LootManager.SetItem(instanceId, itemId, position);
            if (applyParabolicTrajectory)
            {
                LootManager.ApplyParabolicTrajectory(instanceId);
            }
        }

        /// <summary>
        /// A chest with the given weapons is dropped; returns its id, or -1 outside the normal
        /// game.
        /// </summary>
        internal virtual int RequestChestDrop(Rarity rarity, Vector3 position, int weapon1, int weapon2)
        {
            return ChestManager.AddChest(rarity, position, weapon1, weapon2);
        }

        internal virtual void RequestAirdropOpen(int id)
        {
            AirdropManager.OpenAirdrop(id);
        }

        internal virtual void RequestChestOpen(int id)
        {
            ChestManager.OpenChest(id);
        }

        /// <summary>
        /// The buff of an item is applied to the local avatar.
        /// </summary>
        internal virtual void RequestApplyBuff(int itemId)
        {
            AvatarController avatar = AvatarManager.LocalAvatar;
            if (avatar == null || itemId < 0)
            {
                return;
            }

            ItemData data = Settings.Instance.itemSettings.Items[itemId].data;
            if (data.buff != BuffType.None)
            {
                avatar.AddBuff(data.buff, data.buffTicks, data.buffPeriod, data.buffAmount, data.buffMaxAmount);
            }
        }

        /// <summary>
        /// A mine or turret took damage; one at zero health explodes.
        /// </summary>
        internal virtual void RequestMineHit(int mineId, int shooterId, int damage)
        {
            mineManager.HitMine(mineId, damage);
        }

        /// <summary>
        /// A bot was hit: the bots of this client take the hit through the bot manager's rules.
        /// </summary>
        internal virtual void RequestHitBot(int victimId, int shooterId, int weaponId, int damage, int piercing,
            bool buffApplied)
        {
            AvatarController victim = AvatarManager.GetAvatar(victimId);
            if (victim == null || !victim.IsBot)
            {
                return;
            }

            if (victim.CurrentState == AvatarController.State.Finishing && weaponId != FinishingWeaponId)
            {
                return;
            }

            BotManager.HitBot(shooterId, victim, weaponId, damage, buffApplied, weaponId == FinishingWeaponId);
        }

        /// <summary>
        /// An explosion: every player avatar and mine within the radius takes the damage; the
        /// bots take it through BotManager.ExplodeBots, which the caller runs.
        /// </summary>
        internal virtual void RequestExplosion(int shooterId, int weaponId, Vector3 position, float radius, int damage,
            int ownerId, bool buffApplied)
        {
            float radiusSqr = radius * radius;
            List<AvatarController> avatars = AvatarManager.avatars;
            for (int i = avatars.Count - 1; i >= 0; i--)
            {
                AvatarController avatar = avatars[i];
                if (avatar.IsBot || avatar.Health <= 0)
                {
                    continue;
                }

                if ((avatar.character.transform.position - position).sqrMagnitude <= radiusSqr)
                {
                    RequestHitPlayer(shooterId, avatar.id, weaponId, damage, buffApplied);
                }
            }

            for (int i = mineManager.mines.Count - 1; i >= 0; i--)
            {
                MineManager.Mine mine = mineManager.mines[i];
                if (mine.transform != null && (mine.transform.position - position).sqrMagnitude <= radiusSqr)
                {
                    RequestMineHit(mine.id, shooterId, damage);
                }
            }
        }

        internal virtual void SendAnalyticsUseConsumable(ConsumableItemData consumable)
        {
        }

        internal virtual void SendAnalyticsExitMatch()
        {
        }

        /// <summary>
        /// The finishing blow on a kneeling avatar: it takes what is left of its knee health, and
        /// a killing bot gets the adrenaline buff.
        /// </summary>
        internal virtual void RequestFinishingHit(int killerId, int victimId)
        {
            AvatarController victim = AvatarManager.GetAvatar(victimId);
            if (victim == null)
            {
                return;
            }

            int damage = Mathf.Abs(Settings.Instance.kneeStateSettings.deathHealth) +
                         Settings.Instance.kneeStateSettings.kneeStateMaxHealth;
            if (victim.IsBot)
            {
                RequestHitBot(victimId, killerId, FinishingWeaponId, damage, 1, false);
            }
            else
            {
                ApplyDamage(killerId, victim, FinishingWeaponId, damage, false);
            }

            AvatarController killer = AvatarManager.GetAvatar(killerId);
            if (killer != null && killer.IsBot)
            {
                float buffAmount = Settings.Instance.kneeStateSettings.adrenalineBuffAmount;
                killer.AddBuff(BuffType.FinishingAdrenaline, (int)Settings.Instance.kneeStateSettings.adrenalineBuffTime,
                    1f, buffAmount, buffAmount);
            }
        }

        internal virtual void LocalPlayerKnee()
        {
        }

        internal virtual void LocalPlayerStandup()
        {
        }

        internal virtual void BotKneeByLocalPlayer(int weaponId)
        {
        }

        internal virtual void KnifeButtonPressed()
        {
        }

        /// <summary>
        /// The push a dead avatar's body gets: along the line from the killer, growing with the
        /// damage, or the given fallback when there is no killer.
        /// </summary>
        internal Vector3 GetDeathShotImpulse(AvatarController killer, AvatarController victim, int damage, Vector3 fallback)
        {
            if (killer == null || victim == null || killer == victim)
            {
                return fallback;
            }

            Vector3 direction = victim.character.transform.position - killer.character.transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f)
            {
                return fallback;
            }

            float force = Mathf.Clamp(damage, 0, 100) * Settings.Instance.playerSettings.deathImpulsePerDamage;
            return direction.normalized * force + Vector3.up * force * 0.5f;
        }

        /// <summary>
        /// The local damage rule for a player's avatar (see RequestHitPlayer).
        /// </summary>
        protected void ApplyDamage(int shooterId, AvatarController victim, int weaponId, int damage, bool buffApplied)
        {
            if (victim.Health <= 0 && !victim.HasKneeStateBuff ||
                victim.CurrentState == AvatarController.State.Dead ||
                victim.CurrentState == AvatarController.State.Roll ||
                victim.CurrentState == AvatarController.State.Dash)
            {
                return;
            }

            AvatarController shooter = AvatarManager.GetAvatar(shooterId);
            float amount = damage;
            ItemModifier modifier = null;
            if (shooter != null && shooter.Modifiers.TryGetValue(weaponId, out modifier))
            {
                amount = amount * modifier.relativeDamage + modifier.damage;
            }

            BuffInfo shield = victim.buffs[(int)BuffType.Shield];
            if (shield.isActive)
            {
                float shieldTick = Mathf.Min(amount, shield.amount);
                shield.amount -= shieldTick;
                amount -= shieldTick;
                if (shield.amount <= 0f)
                {
                    shield.isActive = false;
                }
            }

            if (!victim.HasKneeStateBuff && victim.Armor > 0)
            {
                int armorTick = Mathf.Min(victim.Armor, (int)amount);
                victim.Armor -= armorTick;
                amount -= armorTick;
            }

            int prevHealth = victim.Health;
            victim.Health = prevHealth - (int)amount;

            bool kneeing = victim.HasKneeStateBuff;
            if (!kneeing && victim.Health > 0)
            {
                if (buffApplied && weaponId >= 0)
                {
                    ItemData item = Settings.Instance.itemSettings.Items[weaponId].data;
                    victim.AddBuff(item.buff, item.buffTicks, item.buffPeriod, item.buffAmount, item.buffMaxAmount);
                }

                if (modifier != null && modifier.buff != BuffType.None)
                {
                    victim.AddBuff(modifier.buff, modifier.buffTicks, modifier.buffPeriod, modifier.buffAmount,
                        modifier.buffMaxAmount);
                }

                return;
            }

            if (!kneeing && Settings.Instance.kneeStateSettings.enabled && weaponId != FinishingWeaponId)
            {
                victim.AddBuff(BuffType.KneeStateRegen, Settings.Instance.kneeStateSettings.kneeStateTicks, 1f,
                    Settings.Instance.kneeStateSettings.kneeStateRegenDoT, Settings.Instance.kneeStateSettings.kneeStateRegenDoT);
                victim.Health = Mathf.Abs(Settings.Instance.kneeStateSettings.deathHealth);
                victim.SetKneeState();
                return;
            }

            if (victim.Health <= 0)
            {
                victim.buffs[(int)BuffType.KneeStateRegen].isActive = false;
                victim.OnDeath(GetDeathShotImpulse(shooter, victim, damage, Vector3.zero));
                if (victim == AvatarManager.LocalAvatar)
                {
                    OnLocalAvatarDeath(shooterId);
                }
            }
        }

        /// <summary>
        /// An avatar died (AvatarController.OnDeath calls this once a death). Where a server
        /// counts the players alive (the multiplayer game), nothing is done here.
        /// </summary>
        internal virtual void OnAvatarDeath(AvatarController avatar)
        {
        }

        /// <summary>
        /// The local avatar died in a game without a server.
        /// </summary>
        protected virtual void OnLocalAvatarDeath(int killerId)
        {
        }
    }
}
