/*
 * Drives one character in a match: it owns the Character object built from a prefab and keeps its
 * action state, weapon readiness, buffs, stealth, inventory and attributes. Update runs once per
 * frame. It first refreshes stealth, readiness, per-frame speed, damage and protection modifiers
 * and buff effects, then switches on CurrentState to move, aim, fire, use consumables, ride,
 * parachute, kneel or run a finishing move. The local avatar and bots simulated by this client
 * change clips, stealth points and inventory and ask the game manager for authoritative actions;
 * remote avatars mostly replay received buttons and state and produce noise. The expected order is
 * construction, Initialize, then OnSpawn. CalculateAttributes has to run again whenever equipment,
 * passives or the health band changes. A finishing move links two controllers: the killer's
 * FinishingKiller prepares the victim and later starts the victim's death animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Collections;
using Client.Game.Attributes;
using Client.Game.AvatarStates;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.Network.Lobby.Skills;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace Client.Game
{
    public class AvatarController
    {
        /// <summary>
        /// Action states for the switch at the end of Update; the value picks which of Move, Look,
        /// Weapon, Melee and the state-specific handling run in a frame. Dead stays in place until
        /// OnSpawn sets Foot again.
        /// </summary>
        internal enum State : byte
        {
            Dead,
            Foot,
            InVehicle,
            UsingConsumable,
            Dash,
            Stunned,
            Gush,
            Roll,
            Parachute,
            Knee,
            Finishing,
            StaminaRestore,
            None
        }

        /// <summary>
        /// Says whether the hands hold a firearm or a consumable. Assign it through CurWeaponType,
        /// because switching to a consumable may drop weapon readiness.
        /// </summary>
        internal enum WeaponType : byte
        {
            Shoot,
            Consumable
        }

        /// <summary>
        /// Readiness of the held weapon. UpdateWeaponState times the transient values: Preparation
        /// and SwitchPreparation end in Ready, Disarmament ends in NotReady, SwitchDisarment runs
        /// ApplySwitch, and Reloading runs ApplyReload.
        /// </summary>
        public enum WeaponState : byte
        {
            NotReady = 0,
            Preparation = 1,
            Disarmament = 2,
            Ready = 3,
            Reloading = 4,
            SwitchDisarment = 5,
            SwitchPreparation = 6
        }

        /// <summary>
        /// Bit flags for the separate reasons an avatar can be hidden; invisible holds their OR.
        /// Example: FogOfWar and Skill together give 5, and clearing Skill leaves 1, so the avatar
        /// is still not Visible.
        /// </summary>
        [Flags]
        internal enum InvisibleFlags
        {
            FogOfWar = 1,
            StealthZone = 1 << 1,
            Skill = 1 << 2
        }

        /// <summary>
        /// Finishing-move data kept by both participants, each with opponent pointing at the other.
        /// CancelFinishing resets it to default, which also clears inited.
        /// </summary>
        private struct FinishingStateInfo
        {
            public AvatarController opponent;
            public bool isKiller;
            public FinishingAnimWeapon weaponType;
            public Quaternion targetRotation;
            public Vector3 targetPosition;
            public bool animStarted;
            public float animFinishTime;
            public bool isTargetPosition;
            public bool inited;
            public float cameraAngle;
            public float stateTime;
            public bool universalAnim;
            public float animLength;

            /// <summary>
            /// Scales the animation length by the playback speed and moves the finish time earlier
            /// by the time saved. Example: length 2, finish at 10, speed 2 gives length 1 and
            /// finish at 9. Callers then set animFinishTime again from the corrected length.
            /// </summary>
            public void CorrectInfoBySpeed(float speed)
            {
                float animLengthCopy = animLength;
                animLength /= speed;
                animFinishTime -= (animLengthCopy - animLength);
            }
        }
        
        /// <summary>
        /// Pairs a spawned ragdoll root with the spine rigidbody that takes the death impulse in
        /// TryCreateCorpse. The prefab must contain the bone path below; otherwise Find returns
        /// null and the GetComponent call throws.
        /// </summary>
        internal class RagdollObject
        {
            public Transform rootTransform;
            public Rigidbody impulseTargetRigidbody;

            public RagdollObject(Transform rootTransform)
            {
                this.rootTransform = rootTransform;
                impulseTargetRigidbody = rootTransform.Find(
                    "Bip01/Bip01 PelvisBone01/Bip01 Pelvis/Bip01 Spine1/Bip01 Spine2"
                ).GetComponent<Rigidbody>();
            }
        }
        
        /// <summary>
        /// Client-side stacking buff granted by a passive skill, stored in LocalBuffs at the index
        /// of its buffType. AddLocalBuff adds a stack when cooldownTimer has run out, up to
        /// maxCount, and restarts activeTimer. Update clears the stacks once activeTimer goes
        /// negative.
        /// </summary>
        public class LocalBuffInfo
        {
            public LocalBuffType buffType;

            public float activeTimer;
            public float cooldownTimer;
            public int count;
            public float amount;
            public int maxCount;
            public float cooldown;
            public float activeTime;
            public int itemId;
        }
        
        public enum HitType
        {
            Weapon,
            Bow
        }
        
        /// <summary>
        /// Result of ProcessHit; callers play the surface hit sound and impact effect only when the
        /// result is not Avatar.
        /// </summary>
        private enum HitResult
        {
            No,
            Avatar,
            Vehicle,
            Mine
        }
        
        /// <summary>
        /// NameToLayer values are layer indices compared with GameObject.layer; GetMask values are
        /// bit masks for physics queries. hitMask lets shot and stealth rays pass through the
        /// Bounding, Item, Ignore Raycast and laser hit collider layers.
        /// </summary>
        public static readonly int playerLayer = LayerMask.NameToLayer("Player");
        public static readonly int playerHitLayer = LayerMask.NameToLayer("PlayerHitCollider");
        public static readonly int laserHitLayer = LayerMask.NameToLayer("LaserHitCollider");
        public static readonly int playerLayerMask = LayerMask.GetMask("Player");
        public static readonly int playerHitLayerMask = LayerMask.GetMask("PlayerHitCollider");
        public static readonly int laserHitLayerMask = LayerMask.GetMask("LaserHitCollider");
        public static readonly int hitMask =
            ~LayerMask.GetMask("Bounding", "Item", "Ignore Raycast") & ~laserHitLayerMask;

        private static readonly int boundingLayer = LayerMask.NameToLayer("Bounding");
        /// <summary>
        /// While the Shield buff is active, Update moves the bounding sphere from the Bounding
        /// layer onto this layer so hitMask rays stop on it. ProcessHit identifies such hits by the
        /// collider name BoundingSphere and shows the shield effect.
        /// </summary>
        private static readonly int shieldLayer = playerLayer;

        public bool isLocalAvatar;
        /// <summary>
        /// Search radius used by TryEnterInNearestVehicle.
        /// </summary>
        internal const float MaxVehicleEnterDistance = 3.5f;
        internal NavMeshAgent navMeshAgent;

        internal RecoilController recoilController = new RecoilController();
        
        public int packetId = -1;

        /// <summary>
        /// Assigning the current value does nothing, so lastState keeps the state from before the
        /// last real change; the Stunned recovery in Update restores that state. Entering Finishing
        /// zeroes stateTime so the three-second approach timeout counts from entry.
        /// </summary>
        internal AvatarController.State CurrentState
        {
            get => currentState;
            private set
            {
                if (currentState == value)
                    return;
                if (currentState != AvatarController.State.Finishing && value == AvatarController.State.Finishing)
                    finishingStateInfo.stateTime = 0;
                lastState = currentState;
                currentState = value;
            }
        }

        /// <summary>
        /// Switching to Consumable while not already using one resets readiness to NotReady if the
        /// chosen consumable's data asks for it. chosenConsumable must index itemSettings.Items at
        /// that moment; the initial -1 would throw.
        /// </summary>
        internal AvatarController.WeaponType CurWeaponType
        {
            set
            {
                if (value == AvatarController.WeaponType.Consumable && CurrentState != AvatarController.State.UsingConsumable &&
                    ((ConsumableItemData) Settings.Instance.itemSettings.Items[chosenConsumable].data).resetWeaponState)
                    CurWeaponState = AvatarController.WeaponState.NotReady;
                weaponType = value;
            }
            get => weaponType;
        }

        /// <summary>
        /// Clips maps a weapon's base (ammo) item to rounds in the clip. Inventory maps item ids to
        /// counts, with skills and passives stored as 1. Modifiers is keyed by the index of the
        /// item a modifier's skill names, as built in RefreshItemModifiers and read by
        /// GetItemModifier through a base item id.
        /// </summary>
        public readonly Dictionary<int, int> Clips = new Dictionary<int, int>();
        public readonly Dictionary<int, int> Inventory = new Dictionary<int, int>();
        internal readonly Dictionary<int, ItemModifier> Modifiers = new Dictionary<int, ItemModifier>();
        public readonly Equipment Equipment = new Equipment();

        private AvatarController.State lastState = AvatarController.State.Foot;
        private AvatarController.State currentState = AvatarController.State.Foot;
        private AvatarController.FinishingStateInfo finishingStateInfo;
        public readonly List<int> passiveSkills = new List<int>();
        public readonly List<LocalBuffInfo> LocalBuffs = new List<LocalBuffInfo>();
        /// <summary>
        /// Game time before which GetModifiedVelocityAttribute returns zero and the Foot and Knee
        /// branches of Update stop early. Knee entry and exit set it; the Stunned branch pushes it
        /// forward each frame.
        /// </summary>
        private float avatarStoppedTime;
        private CharacterSkinnedMeshCreator.ISkinnedMeshCreateOperation skinCreateOperation;

        private const float dampTime = 0.03f;
        internal readonly AvatarManager avatarManager;
        internal Weapon primaryWeapon;
        internal Weapon secondaryWeapon;
        internal GameObject consumableObject;
        private GameObject consumableEnemyDirectionLine;
        private GameObject laserHitColliderObj;
        /// <summary>
        /// Remembered so a weapon loaded while the character is see-through (LoadWeapon,
        /// LoadSecondaryWeapon) gets the same transparent materials and opacity.
        /// </summary>
        private bool isWeaponTransparent;
        private bool weaponVisible = true;
        private float lastWeaponOpacity;
        /// <summary>
        /// State seen at the previous Update, used to detect a change during a frame. It differs
        /// from lastState, which the CurrentState setter keeps.
        /// </summary>
        private AvatarController.State prevState;

        /// <summary>
        /// Indexed by (int)BuffType. The constructor adds one entry per type so the index always
        /// matches. buffEffects runs in parallel; a null transform means no pooled effect is
        /// attached for that buff.
        /// </summary>
        internal List<BuffInfo> buffs = new List<BuffInfo>((int) BuffType.Count);
        private EffectManager.Effect[] buffEffects = new EffectManager.Effect[(int) BuffType.Count];

        private Drone drone;
        private Animator parachuteAnim;
        private AvatarController.WeaponType weaponType;

        public readonly Character character;
        private CharacterAnimatorFacade animator;
        internal readonly VisibleBehaviour visibleBehaviour;
        
        public Transform autoAimSphere;
        public Transform autoShootSphere;

        internal readonly HashSet<int> markedAvatars = new HashSet<int>();
        /// <summary>
        /// Parallel bags with one entry per hiding zone the avatar is inside. Removal swaps the
        /// last element into the same index of both, so index i in one still matches index i in the
        /// other.
        /// </summary>
        internal readonly FastBag<int> stealthAvatarZoneInvisibleIds = new FastBag<int>(8, "Invisible avatar zone ids");
        private readonly FastBag<StealthAvatarZone> stealthAvatarZones = new FastBag<StealthAvatarZone>(10, "Stealth avatar zones");
        /// <summary>
        /// Enter-minus-exit counters. Any stealth zone forces crouch through FootState and adds the
        /// stealth damage bonus in ProcessHit; only hiding zones allow stealth points to grow in
        /// UpdateVisibilityInStealthZone.
        /// </summary>
        private int stealthAvatarZoneInfluence = 0;
        private int stealthAvatarZoneInvisibleInfluence = 0;
        private AvatarController.WeaponState weaponState = AvatarController.WeaponState.NotReady;

        internal readonly AttributesContainer attributes = new AttributesContainer();
        /// <summary>
        /// CalculateAttributes registers these into attributes, and Update rewrites their values
        /// every frame. Speed, bullet damage and protection therefore follow buffs without
        /// rebuilding the attributes. They must be registered again after each attributes.Clear.
        /// </summary>
        private readonly SmartModifier seatModeVelocityModifier = new SmartModifier();
        private readonly SmartModifier velocityModifier = new SmartModifier();
        private readonly SmartModifier damageModifier = new SmartModifier();
        private readonly SmartModifier protectionModifier = new SmartModifier();
        /// <summary>
        /// Last value passed to UpdateSkillHitData; AbilityHit local buffs are granted only when a
        /// different value arrives.
        /// </summary>
        private int skillHitData = -1;

        internal int id { get; private set; }
        internal int peerId { get; private set; }
        internal List<int> seenAvatars = new List<int>(50);
        /// <summary>
        /// Runs from 0 to 1: sprinting drains 0.2 per second (5 s from full to empty), otherwise it
        /// refills 0.15 per second. Reaching 0 sets requiredStaminaRestore, which clears once
        /// stamina passes 0.25, about 1.7 s later.
        /// </summary>
        public float stamina = 1.0f;

        private readonly CharacterController characterController;
        private readonly Renderer[] renderers;
        private bool isEnabledLocalTransformSimulation = false;

        private readonly List<Collider> savedMeleeHitColliders = new List<Collider>();
        internal AvatarController.RagdollObject ragdoll;
        internal string skinName = "BaseBandit";
        /// <summary>
        /// Rolled once per avatar between the fog-of-war minimum and maximum; UpdateInvisibleEffect
        /// uses it as the length of the gray-then-fade effect.
        /// </summary>
        internal float calculatedInvisibleDelayTime = Random.Range(Settings.Instance.fagOfWarSettings.minInvisibleDelayTime, Settings.Instance.fagOfWarSettings.maxInvisibleDelayTime);
        /// <summary>
        /// Starts at 1. Assign through Health, except OnDeath, which writes the field directly to
        /// skip the heal, stealth and attribute side effects.
        /// </summary>
        private int health = 1;
        public bool isRemoteBot = false;
        private float nextShotTime;
        private int currentShot;
        internal float lastReceivedTime;
        private float seatModeProgress;
        private bool triggerState;
        private int lastWeaponId;
        private int lastSecondaryWeaponId;
        private float meleeHitTimer = 0f;
        private int weaponBeforeGush;
        public int passiveHash = 0;
        private readonly AudioSource stealthZoneInvisibleEnterAudioSource;
        private readonly AudioSource stealthZoneInvisibleExitAudioSource;
        private readonly AudioSource stealthZoneNonInvisibleEnterAudioSource;
        /// <summary>
        /// Counts overlapping zones per kind, so leaving one of two overlapping zones of the same
        /// kind keeps that kind's flag in AudibilityZone.
        /// </summary>
        private Dictionary<AudibilityZone.Kind, int> audibilityZonesInfluence = new Dictionary<AudibilityZone.Kind, int>();
        private float moveNoiseRecheckTime;

        internal bool isLeftFootprint;
        internal Vector3 lastFootprintPos;
        public bool inAim = false;
        public bool requiredStaminaRestore = false;

        /// <summary>
        /// -1 means none. chosenConsumable indexes itemSettings.Items and must be valid while in
        /// UsingConsumable or Gush. pendingConsumable goes back to -1 when a use resolves.
        /// </summary>
        internal int chosenConsumable = -1;
        internal int pendingConsumable = -1;
        /// <summary>
        /// Built by ApplyGush from the gush item alone; Gush reads fire rate, spread, range, damage
        /// and recoil from here rather than from the weapon attributes.
        /// </summary>
        internal readonly AttributesContainer consumableAttributes = new AttributesContainer();

        private Vector3 wishDirection;
        internal int attackConumablesUsed;
        public Vector3 ShotDirection;
        public bool HealthInited;
        private float lastBleedTime;
        private float lastBurnTime;
        private bool gushLeftShot;
        internal float consumableUseStartTime;
        internal float consumableUseEndTime;
        internal int consumableInApply;
        internal float consumableApplyEndTime;
        private bool delayAfterUsage;
        /// <summary>
        /// Incremented on every UseConsumable; as a byte it wraps from 255 to 0.
        /// </summary>
        internal byte consumableUsageIndex;
        public float dashEndTime;
        private float timeSinceWeaponStateStart;

        /// <summary>
        /// Adds one BuffInfo per BuffType and a null LocalBuffs slot per LocalBuffType so both
        /// lists can be indexed by enum value. It then builds the character from the prefab named
        /// after the character type and keeps it inactive until Initialize.
        /// </summary>
        internal AvatarController(AvatarManager avatarManager, CharacterType characterType)
        {
            prevState = CurrentState;
            for (int i = 0; i < (int) BuffType.Count; i++)
                buffs.Add(new BuffInfo { buffType = (BuffType) i });
            for (int i = 0; i < (int) LocalBuffType.Count; i++)
                LocalBuffs.Add(null);

            CharacterType = characterType;
            character = UnityEngine.Object.Instantiate(
                Resources.Load<Character>("Prefabs/Characters/" + characterType), Vector3.zero, Quaternion.identity);
            character.gameObject.SetActive(false);
            character.transform.Find("HitCollider").gameObject.SetActive(true);
            character.transform.Find("HitColliderKnee").gameObject.SetActive(false);
            laserHitColliderObj = character.transform.Find("LaserHitCollider").gameObject;
            character.avatar = this;
            navMeshAgent = character.GetComponent<NavMeshAgent>();
            // Look writes the transform rotation itself, so the agent must not turn the character.
            navMeshAgent.updateRotation = false;
            visibleBehaviour = UnityEngine.Object.Instantiate(
                Resources.Load<VisibleBehaviour>("Prefabs/CharacterVisibilityChecker"), Vector3.zero, Quaternion.identity);
            if (Settings.Instance.playerSettings.showDebugCircles)
            {
                autoAimSphere = UnityEngine.Object.Instantiate(Resources.Load<Transform>("AutoAimSphere"), character.transform);
                autoShootSphere = UnityEngine.Object.Instantiate(Resources.Load<Transform>("AutoShootSphere"), character.transform);
            }

            this.avatarManager = avatarManager;
            characterController = character.GetComponent<CharacterController>();
            animator = character.GetComponent<CharacterAnimatorFacade>();
            renderers = character.GetComponentsInChildren<Renderer>();
            TurnSpeed = Settings.Instance.playerSettings.turnSpeed;
            character.EffectManager = avatarManager.gameManager.EffectManager;
            // lastWeaponId is set to the knife before loading it, so a later ResetWeapon that
            // resolves to the knife returns early instead of loading it again.
            lastWeaponId = avatarManager.gameManager.ItemManager.knifeItemId;
            LoadWeapon(avatarManager.gameManager.ItemManager.knifeItemId);

            // Stealth-zone sounds are children of the character at its origin, so they play from
            // the avatar's position.
            stealthZoneInvisibleEnterAudioSource = UnityEngine.Object.Instantiate(
                Resources.Load<GameObject>("Prefabs/Audio/Game/Environment/StealthZone/Invisible/Enter"),
                character.transform).GetComponent<AudioSource>();
            stealthZoneInvisibleEnterAudioSource.transform.localPosition = Vector3.zero;
            stealthZoneInvisibleExitAudioSource = UnityEngine.Object.Instantiate(
                Resources.Load<GameObject>("Prefabs/Audio/Game/Environment/StealthZone/Invisible/Exit"),
                character.transform).GetComponent<AudioSource>();
            stealthZoneInvisibleExitAudioSource.transform.localPosition = Vector3.zero;
            stealthZoneNonInvisibleEnterAudioSource = UnityEngine.Object.Instantiate(
                Resources.Load<GameObject>("Prefabs/Audio/Game/Environment/StealthZone/NonInvisible/Enter"),
                character.transform).GetComponent<AudioSource>();
            stealthZoneNonInvisibleEnterAudioSource.transform.localPosition = Vector3.zero;
            lastFootprintPos = character.transform.position;
        }

        /// <summary>
        /// The first call starts a skinned-mesh creation and keeps the operation; later calls reuse
        /// it through RequestReplace. skinName is also kept for the ragdoll's skin.
        /// </summary>
        internal void SetSkin(string name)
        {
            skinName = name;
            if (skinCreateOperation == null)
            {
                skinCreateOperation = CharacterSkinnedMeshCreator.RequestCreate(character.transform, name, false);
                return;
            }

            CharacterSkinnedMeshCreator.RequestReplace(skinCreateOperation, name, false);
        }

        internal void Initialize(int avatarId, int peerId, SkillSet activeSkills, SkillSet passiveSkills)
        {
            // A client with no skin gets its type's base skin. Types outside the four listed keep
            // the empty value.
            string skin = avatarManager.gameManager.GetClient(peerId).skin;
            if (string.IsNullOrEmpty(skin))
            {
                switch (CharacterType)
                {
                    case CharacterType.Bandit:
                        skin = "BaseBandit";
                        break;
                    case CharacterType.BigGuy:
                        skin = "BaseBigGuySkin";
                        break;
                    case CharacterType.Scout:
                        skin = "BaseScoutSkin";
                        break;
                    case CharacterType.SpecialForce:
                        skin = "BaseSpecialForceSkin";
                        break;
                }
            }

            LookDirection = character.transform.forward;
            WishDirection = character.transform.forward;
            character.gameObject.SetActive(true);
            SetSkin(skin);
            character.name = "Player ID: " + avatarId;
            id = avatarId;
            this.peerId = peerId;

            // A passive slot counts only if it holds an item id of 0 or more, is typed Passive and
            // its data casts to PassiveSkill; anything else is skipped, with a warning for the
            // last two cases.
            if (passiveSkills != null)
            {
                for (int i = 0; i < passiveSkills.SlotsCount; i++)
                {
                    Skill skill = passiveSkills.GetSkill(i);
                    if (skill == null || skill.itemId < 0)
                        continue;
                    ItemData itemData = Settings.Instance.itemSettings.GetItem(skill.itemId);
                    if (skill.type != SkillType.Passive)
                    {
                        Debug.LogWarning("Not passive skill in passive skill set!");
                        continue;
                    }

                    PassiveSkill passiveSkill = itemData as PassiveSkill;
                    if (passiveSkill == null)
                    {
                        Debug.LogWarning("Can't cast itemData to passive skill data!");
                        continue;
                    }

                    // Either health-band condition makes the Health setter recompute attributes
                    // whenever health crosses a tenth of MaxHealth.
                    healthDependentAttributes |= passiveSkill.condition == PassiveSkill.Condition.HealthDecreasedBy10Percent;
                    healthDependentAttributes |= passiveSkill.condition == PassiveSkill.Condition.HealthDecreasedBy70Percent;
                    this.passiveSkills.Add(skill.itemId);
                    // Local buff type 0 is not registered. maxCount is the number of whole
                    // buffAmount steps that fit in buffMaxAmount: a maximum of 30 with amount 10
                    // gives 3.
                    int localBuffIndex = (int) passiveSkill.localBuffType;
                    if (localBuffIndex > 0)
                    {
                        LocalBuffs[localBuffIndex] = new LocalBuffInfo
                        {
                            buffType = passiveSkill.localBuffType,
                            activeTimer = 0f,
                            cooldownTimer = 0f,
                            count = 0,
                            cooldown = passiveSkill.Cooldown,
                            activeTime = passiveSkill.buffPeriod * passiveSkill.buffTicks,
                            amount = itemData.buffAmount,
                            maxCount = Mathf.FloorToInt(itemData.buffMaxAmount / itemData.buffAmount),
                            itemId = skill.itemId
                        };
                    }

                    Inventory[skill.itemId] = 1;
                }
            }

            if (activeSkills != null)
            {
                for (int i = 0; i < activeSkills.SlotsCount; i++)
                {
                    Skill skill = activeSkills.GetSkill(i);
                    // Empty slots are skipped.
                    if (skill == null)
                        continue;
                    if (skill.type != SkillType.Active)
                    {
                        Debug.LogWarning("Not active skill in active skill set!");
                        continue;
                    }

                    // Active skills in the drone slot are equipped at once; ResetWeapon later
                    // spawns the drone for it. Every active skill gets an inventory count of 1.
                    if (Settings.Instance.itemSettings.GetItem(skill.itemId).slot == SlotType.Drone)
                        Equipment.EquipItem(skill.itemId, EquipmentSlotType.None);
                    Inventory[skill.itemId] = 1;
                }
            }

            // SpecialForce starts with a grenade and Scout with a medkit.
            switch (CharacterType)
            {
                case CharacterType.SpecialForce:
                    Inventory[avatarManager.gameManager.ItemManager.GrenadeItemId] = 1;
                    break;
                case CharacterType.Scout:
                    Inventory[avatarManager.gameManager.ItemManager.MedkitItemId] = 1;
                    break;
            }

            // RefreshItemModifiers reads the Inventory filled above, and CalculateAttributes reads
            // passiveSkills and Equipment, so these two calls must come last.
            RefreshItemModifiers();
            CalculateAttributes();
        }

        /// <summary>
        /// Applies the flag to the primary weapon and both back bags at once. Code that writes only
        /// the weaponVisible field takes effect at the next SetInvisibleFlag or LoadWeapon, and
        /// Update calls SetInvisibleFlag every frame.
        /// </summary>
        private bool WeaponVisible
        {
            set
            {
                weaponVisible = value;
                primaryWeapon.IsVisible = value;
                character.weaponBagOnBackLeft.gameObject.SetActive(value);
                character.weaponBagOnBackRight.gameObject.SetActive(value);
            }
        }

        public bool IsEnabledLocalTransformSimulation
        {
            get => isEnabledLocalTransformSimulation;
            set
            {
                if (isEnabledLocalTransformSimulation == value)
                    return;
                isEnabledLocalTransformSimulation = value;
            }
        }

        /// <summary>
        /// True only when no invisibility bit is set. Drawing the local avatar uses a check that
        /// ignores the Skill bit.
        /// </summary>
        internal bool Visible => invisible == 0;
        public bool IsBot { get; set; }
        internal bool Audible { get; private set; }
        internal bool VisibleOnMap { get; set; }
        internal Vector3 NetworkVelocity { get; set; }
        internal Vector3 Velocity { get; set; }

        internal Vector3 WishDirection
        {
            // A zero vector is replaced by the character's forward so later LookRotation calls
            // never get a zero direction.
            set => wishDirection = value != Vector3.zero ? value : character.transform.forward;
            get => wishDirection;
        }

        internal Vector3 TargetPosition { get; set; }
        internal bool TargetLocked { get; set; }
        internal int TargetId { get; set; }
        internal float TurnSpeed { get; set; }
        internal int VehicleId { get; private set; }
        internal int VehicleSeatId { get; private set; }
        internal float Protection => attributes.GetCalculatedValue(AttributeType.Protection);
        /// <summary>
        /// Sums the absolute per-axis differences between the normalized wish and the look
        /// direction. Example: (0.05, 0, 0.05) sums to 0.1, which still counts as directed;
        /// anything above 0.1 does not.
        /// </summary>
        internal bool IsDirectedToTarget
        {
            get
            {
                Vector3 diff = WishDirection.normalized - LookDirection;
                diff.x = Mathf.Abs(diff.x);
                diff.y = Mathf.Abs(diff.y);
                diff.z = Mathf.Abs(diff.z);
                if (diff.x + diff.y + diff.z > 0.1f)
                    return false;
                return true;
            }
        }
        internal Buttons Buttons { get; set; }
        internal Vector3 LookDirection { get; private set; }

        private Vector3 lastPos;
        private bool inStealthMode = false;
        public bool IsMeleeHit { get; private set; }
        public float DeathTime { get; private set; }

        public bool IsSprint { get; private set; }
        public float CrouchProgress { get; private set; }
        internal float DistanceTraveled { get; private set; }
        internal float StealthPoints { get; private set; }

        /// <summary>
        /// While in stealth the laser hit collider is switched off, so queries on the laser layer
        /// miss this avatar.
        /// </summary>
        internal bool InStealthMode
        {
            get => inStealthMode;
            private set
            {
                inStealthMode = value;
                laserHitColliderObj.gameObject.SetActive(!inStealthMode);
            }
        }
        
        public Client.MonoBehaviours.AudibilityZone.Kind AudibilityZone { get; private set; }

        /// <summary>
        /// A rise in health shows a heal label (only after the first assignment, tracked by
        /// HealthInited) and plays a sound above 15 points. This happens only outside Knee,
        /// Finishing and the knee regen buff, and the label needs the avatar to be local or
        /// Visible.
        /// </summary>
        internal int Health
        {
            set
            {
                if (health < value && CurrentState != State.Knee &&
                    CurrentState != State.Finishing && !HasKneeStateBuff)
                {
                    int deltaHealth = value - health;
                    if (isLocalAvatar || Visible)
                    {
                        if (HealthInited)
                            avatarManager.gameManager.EffectManager.CreateHealingLabel(character.head.position, deltaHealth);
                    }

                    if (HealthInited && deltaHealth > 15)
                        avatarManager.gameManager.GameAudioManager.PlayHealSound(character.head.position, CharacterType);
                }

                if (isLocalAvatar && health > value)
                    avatarManager.gameManager.CameraController.UpdateLastMoveTime();

                // Any damage costs stealth points; DecreaseStealthPoints changes nothing for
                // remote avatars.
                if (health > value)
                    DecreaseStealthPoints(Settings.Instance.stealthSettings.decreaseStealthPointsCountByDamage);

                // Compares integer tenths of MaxHealth. Example with MaxHealth 100: 55 gives band
                // 5 and 48 gives band 4, so attributes are recomputed. health is assigned first
                // because CalculateAttributes reads it.
                if (healthDependentAttributes)
                {
                    int prevPercent = (10 * health) / MaxHealth;
                    int newPercent = (10 * value) / MaxHealth;
                    if (prevPercent != newPercent)
                    {
                        health = value;
                        CalculateAttributes();
                    }
                }

                health = value;
                HealthInited = true;
            }
            get => health;
        }

        private bool healthDependentAttributes;

        /// <summary>
        /// While the knee regen buff is active, the absolute knee death health is subtracted first.
        /// Example: health 80, offset 50, MaxHealth 100 gives 0.3.
        /// </summary>
        internal float HealthRelative => (float) (!HasKneeStateBuff
            ? health
            : (health - Math.Abs(Settings.Instance.kneeStateSettings.deathHealth))) / MaxHealth;

        internal int MaxHealth => (int) attributes.GetCalculatedValue(AttributeType.MaxHealth);
        internal int MaxArmor => (int) attributes.GetCalculatedValue(AttributeType.MaxArmor);
        internal int Armor { get; set; }

        internal float ArmorRelative => (float) Armor / MaxArmor;

        private int invisible = 0;
        internal float LastVisibleTime;

        /// <summary>
        /// Restores opaque materials on the character and weapons, then destroys the character and
        /// any ragdoll.
        /// </summary>
        internal void Destroy()
        {
            MakeCharacterOpaque();
            isWeaponTransparent = false;
            UnityEngine.Object.Destroy(character.gameObject);
            if (ragdoll != null)
                UnityEngine.Object.Destroy(ragdoll.rootTransform.gameObject);
        }

        public void OnDeath(Vector3 impulse)
        {
            // Computed before the early return: the victim of a finished finishing move that has
            // played to its end skips the death sound and the ragdoll, because its death animation
            // is already showing.
            bool isFinishDeath = finishingStateInfo.inited && !finishingStateInfo.isKiller &&
                                 Time.time >= finishingStateInfo.animFinishTime;
            bool playDeathSound = !isFinishDeath;
            // A second death call, or one on an inactive character, does nothing.
            if (!character.gameObject.activeSelf || CurrentState == AvatarController.State.Dead)
                return;

            health = 0;

            // Must come before the state becomes Dead, because LeaveFromVehicle throws unless the
            // state is InVehicle.
            if (CurrentState == AvatarController.State.InVehicle)
                LeaveFromVehicle();

            CurrentState = AvatarController.State.Dead;
            avatarManager.gameManager.OnAvatarDeath(this);
            characterController.enabled = false;
            character.transform.Find("HitCollider").gameObject.SetActive(false);
            character.transform.Find("HitColliderKnee").gameObject.SetActive(false);
            if (playDeathSound)
            {
                if (!isLocalAvatar)
                    avatarManager.gameManager.GameAudioManager.PlayEnemyDeathSound(character.transform.position, CharacterType);
                else
                    avatarManager.gameManager.GameAudioManager.PlayLocalPlayerDeathSound(CharacterType);
            }

            DeathTime = Time.unscaledTime;
            if (drone != null)
            {
                UnityEngine.Object.Destroy(drone.gameObject);
                drone = null;
            }

            if (isFinishDeath) return;
            // A ragdoll copied from the current pose replaces the animated character. The
            // materials are made opaque and zone influence is cleared so the dead avatar counts in
            // no zone.
            if (TryCreateCorpse(impulse)) {
                MakeCharacterOpaque();
                isWeaponTransparent = false;
                animator.Enabled = false;
                ResetZonesInfluence();
            }
            else
                animator.SetDeathState(); 
        }

        public void ForceSetLookDirection(Vector3 direction)
        {
            LookDirection = direction;
        }

        /// <summary>
        /// Called on the victim by the killer with the killer's playback speed, so both animations
        /// end together. Setting inited marks the death as a finishing death for OnDeath.
        /// </summary>
        public void PlayFinishingDeath(CharacterType killerType, FinishingAnimWeapon killerWeapon, float speed)
        {
            finishingStateInfo.CorrectInfoBySpeed(speed);
            finishingStateInfo.animFinishTime = Time.time + finishingStateInfo.animLength;
            animator.PlayFinishAnim(false, killerType, killerWeapon, speed, finishingStateInfo.universalAnim);
            finishingStateInfo.inited = true;
            finishingStateInfo.animStarted = true;
        }

        /// <summary>
        /// Zone counters and bags are cleared because no exit events arrive for zones entered
        /// before death. lastRotation is reset so the first stealth rotation check does not see a
        /// jump.
        /// </summary>
        public void OnSpawn()
        {
            CurrentState = AvatarController.State.Foot;
            ResetZonesInfluence();
            stealthAvatarZoneInvisibleIds.Clear(false);
            stealthAvatarZones.Clear(false);
            character.transform.gameObject.SetActive(true);
            lastRotation = character.transform.rotation.eulerAngles.y;
            delayBeforeRandomBushEffect = Random.Range(Settings.Instance.stealthSettings.minRandomBushEffectTime, Settings.Instance.stealthSettings.maxRandomBushEffectTime);
        }

        /// <summary>
        /// Only remote avatars cancel a running consumable here; the local avatar notifies the game
        /// manager instead. ConfigureAnimator runs after the state change because speed depends on
        /// Knee. Movement stays blocked for setKneeStateTime.
        /// </summary>
        public void SetKneeState()
        {
            if (CurrentState == State.Knee)
                return;
            if (isLocalAvatar)
                avatarManager.gameManager.LocalPlayerKnee();
            else if (CurrentState == State.UsingConsumable)
                StopUsingConsumable();

            CurrentState = State.Knee;
            ConfigureAnimator();
            weaponVisible = false;
            CurWeaponType = WeaponType.Shoot;
            avatarStoppedTime = Time.time + Settings.Instance.kneeStateSettings.setKneeStateTime;
        }

        /// <summary>
        /// Blocks movement for riseFromKneeTime and clears the knee regen buff on this client.
        /// </summary>
        public void RiseFromKnees()
        {
            if (CurrentState != State.Knee)
                return;
            CurrentState = State.Foot;
            ConfigureAnimator();
            weaponVisible = true;
            avatarStoppedTime = Time.time + Settings.Instance.kneeStateSettings.riseFromKneeTime;
            buffs[(int) BuffType.KneeStateRegen].isActive = false;
        }

        /// <summary>
        /// Copies the pose recursively into the ragdoll, hides the character and raises the ragdoll
        /// 0.1 so it does not start inside the ground. Only impulses longer than 1 are applied. The
        /// shown body returns true in every case.
        /// </summary>
        public bool TryCreateCorpse(Vector3 impulse)
        {
            ragdoll = InstantiateNewRagdoll();
            CopyObjTransformParams(character.transform, ragdoll.rootTransform);
            character.gameObject.SetActive(false);
            ragdoll.rootTransform.position += new Vector3(0, 0.1f, 0);
            ragdoll.rootTransform.gameObject.SetActive(true);
            if (impulse.magnitude > 1.0f)
                ragdoll.impulseTargetRigidbody.AddForce(impulse, ForceMode.Impulse);
            return true;
        }

        /// <summary>
        /// Unpacks up to four passive ids, one per byte, each stored as id plus one so 0 means
        /// empty. Example: 0x0A03 yields items 2 and 9, and the upper bytes give -1 and are
        /// skipped.
        /// </summary>
        internal void InitPassives(int passiveHash)
        {
            passiveSkills.Clear();
            Modifiers.Clear();
            for (int i = 0; i < 4; i++)
            {
                int item = ((passiveHash >> (i * 8)) & 0xFF) - 1;
                if (item >= 0)
                {
                    passiveSkills.Add(item);
                    Inventory[item] = 1;
                }
            }

            RefreshItemModifiers();
            CalculateAttributes();
            this.passiveHash = passiveHash;
        }

        /// <summary>
        /// Maps elapsed time onto two halves of calculatedInvisibleDelayTime: grayness rises over
        /// the first half and opacity falls over the second. Example with a delay of 2 s: at 1 s
        /// gray is 1 and opacity 1; at 1.5 s opacity is 0.5; at 2 s it is 0.
        /// </summary>
        internal void UpdateInvisibleEffect(float elapsedTime)
        {
            float timeScaled = elapsedTime / calculatedInvisibleDelayTime * 2f;
            float grayValue = Mathf.Min(timeScaled, 1f);
            float opacity = Mathf.Max(timeScaled - 1f, 0f);
            foreach (Material material in character.materials)
            {
                material.SetFloat("_GrayFactor", grayValue);
                material.SetFloat("_Opacity", 1f - opacity);
            }

            if (primaryWeapon != null)
                foreach (Material material in primaryWeapon.materials)
                {
                    material.SetFloat("_GrayFactor", grayValue);
                    material.SetFloat("_Opacity", 1f - opacity);
                }

            if (secondaryWeapon != null)
                foreach (Material material in secondaryWeapon.materials)
                {
                    material.SetFloat("_GrayFactor", grayValue);
                    material.SetFloat("_Opacity", 1f - opacity);
                }
        }

        /// <summary>
        /// Weapon visibility is refreshed on every call. Renderers and buff particles change only
        /// when the mask changes. Hidden remote avatars have their particles cleared, while the
        /// local avatar only stops emitting.
        /// </summary>
        internal void SetInvisibleFlag(InvisibleFlags flag, bool enabled)
        {
            int prevInvisible = invisible;
            if (enabled)
                invisible |= (int) flag;
            else
                invisible &= ~(int) flag;
            // For the local avatar, the Skill flag is masked out so the player still sees their own
            // character and weapon while the skill hides them from others.
            bool isDrawn = (isLocalAvatar ? (invisible & ~(int) InvisibleFlags.Skill) : invisible) == 0;
            primaryWeapon.IsVisible = weaponVisible && isDrawn;
            if (secondaryWeapon != null)
                secondaryWeapon.IsVisible = weaponVisible && isDrawn;
            character.weaponBagOnBackLeft.gameObject.SetActive(primaryWeapon.IsVisible);
            character.weaponBagOnBackRight.gameObject.SetActive(primaryWeapon.IsVisible);
            if (prevInvisible != invisible)
            {
                foreach (Renderer r in renderers)
                    r.enabled = isDrawn;

                if (isDrawn)
                    EnableBuffEffects();
                else
                    DisableBuffEffects(!isLocalAvatar);
            }
        }

        /// <summary>
        /// For each inventory item whose data is an ItemModifier, finds the first item whose data
        /// name equals the modifier's skill and stores the modifier under that item's index,
        /// recording the owning inventory id in m.item. If two modifiers name the same skill,
        /// Dictionary.Add throws.
        /// </summary>
        private void RefreshItemModifiers()
        {
            Modifiers.Clear();
            foreach (KeyValuePair<int, int> item in Inventory)
            {
                ItemModifier m = Settings.Instance.itemSettings.Items[item.Key].data as ItemModifier;
                if (m == null)
                    continue;

                for (int i = 0; i < Settings.Instance.itemSettings.Items.Length; i++)
                {
                    if (Settings.Instance.itemSettings.Items[i].data.name == m.skill)
                    {
                        m.item = item.Key;
                        Modifiers.Add(i, m);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while dead; it restarts particles only for buffs that are active, shown by
        /// an inactiveTime of 0.
        /// </summary>
        private void EnableBuffEffects()
        {
            if (CurrentState == State.Dead)
                return;
            for (int i = 0; i < buffEffects.Length; i++)
            {
                if (buffEffects[i].particleSystems != null && buffs[i].inactiveTime == 0f)
                {
                    for (int j = 0; j < buffEffects[i].particleSystems.Length; j++)
                    {
                        buffEffects[i].particleSystems[j].Play();
                    }
                }
            }
        }

        private void DisableBuffEffects(bool clear)
        {
            ParticleSystemStopBehavior stopBehavior =
                clear ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting;

            for (int i = 0; i < buffEffects.Length; i++)
            {
                if (buffEffects[i].particleSystems != null)
                {
                    for (int j = 0; j < buffEffects[i].particleSystems.Length; j++)
                    {
                        buffEffects[i].particleSystems[j].Stop(false, stopBehavior);
                    }
                }
            }
        }
        
        /// <summary>
        /// Zero while stopped or stunned. Extra weight slows the avatar and extra strength never
        /// speeds it up: strength 20, weight 50, velocity 5 gives (-30)*0.01*5 = -1.5, so the speed
        /// is 3.5. Any weapon state except NotReady subtracts the DecelerationInReadiness fraction,
        /// and aiming then keeps 70 percent.
        /// </summary>
        internal float GetModifiedVelocityAttribute()
        {
            if (avatarStoppedTime > Time.time || buffs[(int)BuffType.Stun].isActive)
                return 0.0f;
            float strength = attributes.GetCalculatedValue(AttributeType.Strength);
            float weight = attributes.GetCalculatedValue(AttributeType.Weight);
            float velocity = attributes.GetCalculatedValue(AttributeType.PlayerVelocity);
            float velocityDelta = Mathf.Clamp((strength - weight) * 0.01f * velocity, -velocity, 0.0f);
            velocity += velocityDelta;
            if (CurrentState == State.Knee)
                velocity *= Settings.Instance.kneeStateSettings.kneeStateMovementSpeed;
            else if (CurrentState != State.Finishing)
            {
                float decrease = 0.0f;
                switch (weaponState)
                {
                    case WeaponState.Reloading:
                    case WeaponState.Preparation:
                    case WeaponState.Disarmament:
                    case WeaponState.Ready:
                    case WeaponState.SwitchDisarment:
                    case WeaponState.SwitchPreparation:
                        decrease = velocity * attributes.GetCalculatedValue(AttributeType.DecelerationInReadiness);
                        break;
                }

                velocity -= decrease;
            }
            if (inAim)
                velocity *= 0.7f;
            return velocity;
        }

        /// <summary>
        /// Target speed is zero while using a consumable or stunned. Two chained Lerps with factor
        /// deltaTime*10 smooth the change: at 60 fps each frame moves NetworkVelocity about a sixth
        /// of the way to the target, and Velocity trails NetworkVelocity.
        /// </summary>
        internal void CalculateVelocityByInput(Vector3 input, bool sprint)
        {
            Vector3 targetVelocity = default(Vector3);
            if (CurrentState != State.UsingConsumable && CurrentState != State.Stunned)
            {
                float movementSpeed = GetModifiedVelocityAttribute();
                targetVelocity = input * movementSpeed;
                animator.MaxVelocity = movementSpeed;
            }

            NetworkVelocity = Vector3.Lerp(NetworkVelocity, targetVelocity, Time.deltaTime * 10.0f);
            Velocity = Vector3.Lerp(Velocity, NetworkVelocity, Time.deltaTime * 10.0f);
            IsSprint = sprint;
        }
        
        /// <summary>
        /// Every zone counts toward crouching. Hiding zones also trigger the bush effect and enter
        /// sound, raise the invisible counter and are added to both bags.
        /// </summary>
        internal void AddStealthAvatarZoneInfluence(StealthAvatarZone stealthAvatarZone, bool hide)
        {
            stealthAvatarZoneInfluence++;
            if (hide)
            {
                avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZone);
                if (!stealthZoneInvisibleEnterAudioSource.isPlaying)
                    stealthZoneInvisibleEnterAudioSource.Play();

                stealthAvatarZoneInvisibleInfluence++;
                stealthAvatarZoneInvisibleIds.Add(stealthAvatarZone.Id);
                stealthAvatarZones.Add(stealthAvatarZone);
            }
            else if (!stealthZoneNonInvisibleEnterAudioSource.isPlaying)
                stealthZoneNonInvisibleEnterAudioSource.Play();
        }

        /// <summary>
        /// Leaving a hiding zone also triggers the bush effect and exit sound. The first entry with
        /// the zone id is removed from both bags at the same index, so a zone entered twice needs
        /// two exits.
        /// </summary>
        internal void RemoveStealthAvatarZoneInfluence(StealthAvatarZone stealthAvatarZone, bool hide)
        {
            stealthAvatarZoneInfluence--;
            if (hide)
            {
                avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZone);
                if (!stealthZoneInvisibleExitAudioSource.isPlaying)
                    stealthZoneInvisibleExitAudioSource.Play();
                
                stealthAvatarZoneInvisibleInfluence--;
                for (int i = 0; i < stealthAvatarZoneInvisibleIds.Count; i++)
                {
                    if (stealthAvatarZoneInvisibleIds[i] == stealthAvatarZone.Id)
                    {
                        stealthAvatarZoneInvisibleIds.TryReplaceByLastElement(i);
                        stealthAvatarZones.TryReplaceByLastElement(i);
                        break;
                    }
                }
            }
        }

        internal bool InInvisibleZone(int zoneId)
        {
            for (int i = 0; i < stealthAvatarZoneInvisibleIds.Count; i++)
            {
                if (stealthAvatarZoneInvisibleIds[i] == zoneId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the kind's bit and counts how many zones of that kind overlap the avatar.
        /// </summary>
        internal void AddAudibilityZoneInfluence(AudibilityZone.Kind kind)
        {
            AudibilityZone |= kind;
            if (audibilityZonesInfluence.ContainsKey(kind))
                audibilityZonesInfluence[kind]++;
            else
                audibilityZonesInfluence.Add(kind, 1);
        }

        /// <summary>
        /// The bit is toggled off with XOR once the count reaches 0. Removing a kind that was never
        /// added throws KeyNotFoundException.
        /// </summary>
        internal void RemoveAudibilityZoneInfluence(AudibilityZone.Kind kind)
        {
            audibilityZonesInfluence[kind]--;
            if (audibilityZonesInfluence[kind] <= 0)
                AudibilityZone ^= kind;
        }

        /// <summary>
        /// Leaves the zone bags alone; callers clear them separately, as OnSpawn and EnterInVehicle
        /// do.
        /// </summary>
        private void ResetZonesInfluence()
        {
            stealthAvatarZoneInfluence = 0;
            stealthAvatarZoneInvisibleInfluence = 0;
            audibilityZonesInfluence.Clear();
            AudibilityZone = Client.MonoBehaviours.AudibilityZone.Kind.None;
        }

        /// <summary>
        /// The ragdoll prefab is chosen by character type and receives the same skin as the live
        /// character.
        /// </summary>
        private AvatarController.RagdollObject InstantiateNewRagdoll()
        {
            var ragdoll = UnityEngine.Object.Instantiate(Resources.Load<Transform>("Prefabs/Characters/Ragdoll/" + CharacterType));
            CharacterSkinnedMeshCreator.RequestCreate(ragdoll, skinName, true);
            ragdoll.name = "CharacterRagdoll";
            return new AvatarController.RagdollObject(ragdoll);
        }

        /// <summary>
        /// Copies local transforms down the hierarchy, matching children by name through Find;
        /// children missing from the target are skipped.
        /// </summary>
        private void CopyObjTransformParams(Transform copyFrom, Transform copyTo)
        {
            copyTo.localPosition = copyFrom.localPosition;
            copyTo.localRotation = copyFrom.localRotation;
            for (int i = 0; i < copyFrom.transform.childCount; i++)
            {
                Transform copyToChild = copyTo.Find(copyFrom.GetChild(i).name);
                if (copyToChild == null)
                    continue;
                CopyObjTransformParams(copyFrom.GetChild(i), copyToChild);
            }
        }

        /// <summary>
        /// Does nothing if the slot is empty or its cooldown is still running. Otherwise it adds
        /// one stack up to maxCount and restarts the cooldown and active timers. Example with
        /// maxCount 3: the third stack reaches the cap, and only calls below the cap clear the HUD
        /// cooldown.
        /// </summary>
        internal void AddLocalBuff(LocalBuffType localBuffType)
        {
            int index = (int) localBuffType;
            if (LocalBuffs[index] != null)
            {
                LocalBuffInfo localBuff = LocalBuffs[index];
                if (localBuff.cooldownTimer <= 0)
                {
                    localBuff.count =
                        Mathf.Min(localBuff.count + 1,
                            localBuff.maxCount);
                    localBuff.cooldownTimer = localBuff.cooldown;
                    localBuff.activeTimer = localBuff.activeTime;
                    if (localBuff.count < localBuff.maxCount)
                        avatarManager.gameManager.HUD.consumables.SetCooldown(
                            localBuff.itemId,
                            0f);
                }
            }
        }

        /// <summary>
        /// Kneeling avatars use their own, separate auto-aim angles.
        /// </summary>
        internal float GetAvatarNewAutoAimMaxAngle()
        {
            return CurrentState != State.Knee
                ? Settings.Instance.playerSettings.newAutoAimMaxAngle
                : Settings.Instance.playerSettings.newAutoAimMaxAngleForKnee;
        }

        internal float GetAvatarNewAutoAimShootAngle()
        {
            return CurrentState != State.Knee
                ? Settings.Instance.playerSettings.newAutoAimShootAngle
                : Settings.Instance.playerSettings.newAutoAimShootAngleForKnee;
        }

        internal void Update()
        {
            UpdateRandomBushEffects();
            
            // The visibility checker follows the avatar at eye height, which depends on state and
            // crouch.
            visibleBehaviour.transform.position = character.transform.position +
                                                   new Vector3(0.0f, EyeHeight, 0.0f);

            // Only walking counts toward DistanceTraveled; lastPos is still updated in other
            // states so leaving a vehicle adds no jump.
            if (CurrentState == State.Foot)
            {
                DistanceTraveled += Utility.DistanceXZ(lastPos, character.transform.position);
                lastPos = character.transform.position;
            }
            else
                lastPos = character.transform.position;

            if (Settings.Instance.playerSettings.showDebugCircles)
            {
                if (isLocalAvatar)
                {
                    autoAimSphere.gameObject.SetActive(false);
                    autoShootSphere.gameObject.SetActive(false);
                }
                else
                {
                    autoAimSphere.Rotate(0f, 180f * Time.deltaTime, 0f);
                    autoShootSphere.Rotate(0f, -180f * Time.deltaTime, 0f);
                    // The debug spheres are scaled to twice the auto-aim angles of remote avatars.
                    autoAimSphere.localScale = Vector3.one * GetAvatarNewAutoAimMaxAngle() * 2f;
                    autoShootSphere.localScale = Vector3.one * GetAvatarNewAutoAimShootAngle() * 2f;
                }
            }

            // For remote avatars the shot direction follows the received wish direction.
            if (!isLocalAvatar)
                ShotDirection = WishDirection;

            if (FootState == FootState.Crouch)
            {
                // CrouchProgress moves 4 per second, so a full crouch or stand takes 0.25 s.
                CrouchProgress += Time.deltaTime * 4.0f;
                if (CrouchProgress > 1.0f)
                    CrouchProgress = 1.0f;
            }
            else
            {
                CrouchProgress -= Time.deltaTime * 4.0f;
                if (CrouchProgress < 0.0f)
                    CrouchProgress = 0.0f;
            }

            if (IsSprint)
            {
                stamina -= Time.deltaTime * 0.2f;
                if (stamina < 0.0f)
                {
                    stamina = 0.0f;
                    requiredStaminaRestore = true;
                }
            }
            else
            {
                stamina += Time.deltaTime * 0.15f;
                if (stamina > 1.0f)
                    stamina = 1.0f;
                if (stamina > 0.25f)
                    requiredStaminaRestore = false;
            }

            // Once out of Parachute and grounded (bots skip the ground check), the canopy is
            // detached and destroyed after 2 s. Clearing parachuteAnim makes this run only once.
            if (parachuteAnim != null && CurrentState != State.Parachute)
            {
                if (IsBot || characterController.isGrounded)
                {
                    if (parachuteAnim.transform.parent != null)
                    {
                        parachuteAnim.transform.SetParent(null, true);
                        UnityEngine.Object.Destroy(parachuteAnim.gameObject, 2.0f);
                        parachuteAnim = null;
                    }
                }
            }

            // Compared against 0.9 s in the Foot branch before melee mode may be switched off.
            meleeHitTimer += Time.deltaTime;
            
            for (int i = 0; i < LocalBuffs.Count; i++)
            {
                if (LocalBuffs[i] != null)
                {
                    bool prevActive = LocalBuffs[i].count > 0;
                    // A timer at 500 or more is not decremented, so its stacks never expire on
                    // time. Cooldowns count down into negative values, which AddLocalBuff accepts.
                    if (LocalBuffs[i].activeTimer < 500.0f)
                    {
                        LocalBuffs[i].activeTimer -= Time.deltaTime;
                    }

                    LocalBuffs[i].cooldownTimer -= Time.deltaTime;
                    if (prevActive && LocalBuffs[i].activeTimer < 0f)
                    {
                        LocalBuffs[i].count = 0;
                    }
                }
            }

            if (isLocalAvatar &&
                Input.GetKeyDown(KeyCode.V) && CurrentState != State.InVehicle)
            {
                var vehicle = avatarManager.gameManager.VehicleManager.vehicles.Values.FirstOrDefault((v) => v.GetSeat(1).avatarId == 0);
                if (vehicle != null)
                {
                    if (Vector3.Distance(vehicle.gameObject.transform.position, character.transform.position) <= 10f)
                    {
                        avatarManager.gameManager.VehicleManager.DestroyVehicle(vehicle.Id);
                    }
                    else
                    {
                        EnterInVehicle(vehicle, 0);
                    }
                }
            }
            
            if (isLocalAvatar)
            {
                if (!Hidden)
                {
                    // While not hidden, the Ambush cooldown is held at full so no stack can be
                    // added, and kneeling clears existing stacks.
                    LocalBuffInfo ambushState = LocalBuffs[(int) LocalBuffType.Ambush];
                    if (ambushState != null)
                    {
                        ambushState.cooldownTimer = ambushState.cooldown;
                        if (CurrentState == State.Knee)
                            ambushState.count = 0;
                    }
                }
                else
                {
                    // While hidden, Ambush gets a stack each time its cooldown expires, and its
                    // active timer is refilled every frame so stacks last as long as the avatar
                    // stays hidden.
                    AddLocalBuff(LocalBuffType.Ambush);
                    LocalBuffInfo ambushState = LocalBuffs[(int) LocalBuffType.Ambush];
                    if (ambushState != null)
                        ambushState.activeTimer = ambushState.activeTime;
                }
                
            }

            if (drone != null)
                drone.IsDroneActive = buffs[(int)BuffType.Drone].isActive;
            
            // States set outside Update, such as by UseConsumable, are detected on the next Update
            // by comparing with prevState. The UsingConsumable branch relies on this to spawn its
            // objects once.
            bool isStateChange = !(prevState == CurrentState);
            State stateBeforeUpdate = prevState;
            prevState = CurrentState;

            // Audible when moving inside an audibility zone or holding fire, unless the
            // Invisibility buff is active.
            Audible = ((Velocity != Vector3.zero && AudibilityZone != Client.MonoBehaviours.AudibilityZone.Kind.None) ||
                      (Buttons & Buttons.Fire) != 0) && !buffs[(int) BuffType.Invisibility].isActive;

            if (isLocalAvatar && isStateChange && stateBeforeUpdate == State.Knee && currentState == State.Foot)
                avatarManager.gameManager.LocalPlayerStandup();

            // Swaps between the standing and kneeling hit colliders on each state change. The dead
            // case is skipped because OnDeath switched both off.
            if (CurrentState != State.Dead && isStateChange)
            {
                character.transform.Find("HitCollider").gameObject
                    .SetActive(CurrentState != State.Knee);
                character.transform.Find("HitColliderKnee").gameObject
                    .SetActive(CurrentState == State.Knee);
            }

            if (!isLocalAvatar)
            {
                // Remote avatars moving faster than 1 unit per second roll for a run or crouch
                // noise each recheck interval. The noise appears only while they are not Visible,
                // so hidden movers still show up on the noise map.
                var velocity = Velocity;
                if (velocity.sqrMagnitude < 1.0f)
                    moveNoiseRecheckTime = 0f;
                else
                {
                    moveNoiseRecheckTime += Time.deltaTime;
                    if (moveNoiseRecheckTime >= (FootState == FootState.Normal
                        ? Settings.Instance.audibilitySettings.runNoiseRecheckTime
                        : Settings.Instance.audibilitySettings.crouchNoiseRecheckTime))
                    {
                        moveNoiseRecheckTime = 0f;
                        if (!Visible && Random.Range(0f, 100f) <=
                            (FootState == FootState.Normal
                                ? Settings.Instance.audibilitySettings.runNoiseChance
                                : Settings.Instance.audibilitySettings.crouchNoiseChance))
                        {
                            avatarManager.gameManager.AudibilityManager.AddNoise(
                                FootState == FootState.Normal
                                    ? AudibilityManager.NoiseType.Run
                                    : AudibilityManager.NoiseType.Crouch, character.transform.position, false);
                        }
                    }
                }
            }

            // These run before the speed modifiers below because UpdatePlayerVelocity sets the
            // crouch modifier, and readiness affects the speed used elsewhere.
            UpdateStealthModeInvisible();
            UpdateReadinessStatus();
            UpdatePlayerVelocity();

            // The velocity modifier is rebuilt from the active buffs every frame. Slow and Speed
            // are percentages, while Injury is a fraction.
            velocityModifier.value = 0;
            
            // Example with PlayerVelocity 5: Slow 20 subtracts 1 and Speed 10 adds 0.5. Injury is
            // multiplied directly, so 0.2 subtracts 1.
            if (buffs[(int) BuffType.Slow].isActive)
                velocityModifier.value -= attributes.GetCalculatedValue(AttributeType.PlayerVelocity) *
                                          (buffs[(int) BuffType.Slow].amount * 0.01f);
            
            if (buffs[(int) BuffType.Speed].isActive)
                velocityModifier.value += attributes.GetCalculatedValue(AttributeType.PlayerVelocity) *
                                          (buffs[(int) BuffType.Speed].amount * 0.01f);
            if (buffs[(int) BuffType.Injury].isActive)
                velocityModifier.value -= attributes.GetCalculatedValue(AttributeType.PlayerVelocity) *
                                          buffs[(int) BuffType.Injury].amount;
            if (LocalBuffs[(int) LocalBuffType.Withdraw] != null && LocalBuffs[(int) LocalBuffType.Withdraw].count > 0)
                velocityModifier.value += attributes.GetCalculatedValue(AttributeType.PlayerVelocity) *
                                          LocalBuffs[(int) LocalBuffType.Withdraw].amount * 0.01f;
            if (LocalBuffs[(int) LocalBuffType.Coward] != null && LocalBuffs[(int) LocalBuffType.Coward].count > 0)
                velocityModifier.value += attributes.GetCalculatedValue(AttributeType.PlayerVelocity) *
                                          LocalBuffs[(int) LocalBuffType.Coward].amount * 0.01f;
                                          
            // value collects a fraction of base bullet damage; Berserk and Bloodthirst amounts are
            // added as they are, with no percent scaling.
            float value = 0f;
            float armor = 0f;
            if (buffs[(int) BuffType.Berserk].isActive)
                value += buffs[(int) BuffType.Berserk].amount;
            if (buffs[(int) BuffType.Bloodthirst].isActive)
                value += buffs[(int) BuffType.Bloodthirst].amount;

            LocalBuffInfo posture;
            if (LocalBuffs[(int) LocalBuffType.Ambush] != null)
            {
                posture = LocalBuffs[(int) LocalBuffType.Ambush];
                // Ambush and Evolve add amount * count percent of base bullet damage.
                // Evolve also adds protection at 0.6 times that rate.
                if (LocalBuffs[(int) LocalBuffType.Ambush].count > 0)
                   value += posture.amount * posture.count * 0.01f;                               
            }                                
            

            if (LocalBuffs[(int) LocalBuffType.Evolve] != null)
            {
                posture = LocalBuffs[(int) LocalBuffType.Evolve];
                if (LocalBuffs[(int) LocalBuffType.Evolve].count > 0){
                    value += posture.amount * posture.count * 0.01f;
                    armor += posture.amount * posture.count * 0.006f;
                }
            }

            // The damage bonus comes from damage without smart modifiers so this modifier does not
            // feed into itself. Example: base 20 and Evolve amount 5 with 2 stacks gives 0.1, so
            // +2 damage and +0.06 protection.
            damageModifier.value = attributes.GetCalculatedValueWithoutSmartModifier(AttributeType.WeaponBulletDamage) * value;
            protectionModifier.value = armor;
            // Emits a blood effect once per buff period while bleeding or burning.
            if (buffs[(int) BuffType.Bleed].isActive && lastBleedTime < Time.time)
            {
                lastBleedTime = Time.time + buffs[(int) BuffType.Bleed].period;
                avatarManager.gameManager.EffectManager.EmitFromPool("Meat", character.transform.localPosition,
                    new Quaternion(0.7071068f, 0, 0, 0.7071068f));
            }

            if (buffs[(int) BuffType.Burn].isActive && lastBurnTime < Time.time)
            {
                lastBurnTime = Time.time + buffs[(int) BuffType.Burn].period;
                avatarManager.gameManager.EffectManager.EmitFromPool("Meat", character.transform.localPosition,
                    new Quaternion(0.7071068f, 0, 0, 0.7071068f));
            }

            // State changes are blocked while dead or finishing. While using a consumable they are
            // blocked only if its buff is Berserk.
            bool canSetState = CurrentState != State.Dead &&
                               !(CurrentState == State.Finishing);
            if (CurrentState == State.UsingConsumable)
                canSetState =
                    !(Settings.Instance.itemSettings.Items[chosenConsumable].data.buff ==
                      BuffType.Berserk);

            if (buffs[(int) BuffType.Shield].isActive && character.boundingSphere.layer == boundingLayer)
                character.boundingSphere.layer = shieldLayer;
            else if (!buffs[(int) BuffType.Shield].isActive && character.boundingSphere.layer == shieldLayer)
                character.boundingSphere.layer = boundingLayer;

            if (canSetState)
            {
                if (buffs[(int) BuffType.Stun].isActive)
                    CurrentState = State.Stunned;
                else if (CurrentState == State.Stunned)
                {
                    // The field is written directly so lastState is not overwritten. Knee is then
                    // re-entered if the regen buff is still active (SetKneeState returns at once
                    // if the restored state was Knee); otherwise the avatar stands and goes to
                    // Foot.
                    currentState = lastState;
                    if (HasKneeStateBuff)
                        SetKneeState();
                    else
                    {
                        RiseFromKnees();
                        CurrentState = State.Foot;
                    }
                }
            }

            if (isLocalAvatar)
            {
                // HUD consumables can be used only while on foot or kneeling.
                avatarManager.gameManager.HUD.consumables.SetStunned(CurrentState == State.Stunned);
                avatarManager.gameManager.HUD.consumables.SetEnabled(CurrentState == State.Foot ||
                                                                     CurrentState == State.Knee);
            }

            // An active buff without an effect pops one from the pool only while Visible; the
            // parent depends on the buff type. A buff that comes back before its effect is
            // returned restarts the particles. Once inactive, particles stop on the first frame
            // and the effect goes back to the pool after 0.7 s so the last particles can finish.
            for (int i = 0; i < buffs.Count; i++)
            {
                if (buffs[i] != null)
                {
                    if (buffs[i].isActive && CurrentState != State.Dead)
                    {
                        if (buffEffects[i].transform == null)
                        {
                            if (Visible)
                            {
                                avatarManager.gameManager.EffectManager.PopEffect((BuffType) (byte) i,
                                    out buffEffects[i].transform, out buffEffects[i].particleSystems,
                                    out buffEffects[i].audioSource);
                                if (buffEffects[i].transform != null)
                                {
                                    if (i == (int) BuffType.Stun)
                                        buffEffects[i].transform.SetParent(character.head.GetChild(0), false);
                                    else if (i == (int) BuffType.KneeStateRegen)
                                    {
                                        buffEffects[i].transform.SetParent(character.transform);
                                        Vector3 pos = character.transform.position;
                                        pos.y = 0.1f;
                                        buffEffects[i].transform.position = pos;
                                    }
                                    else if (i == (int) BuffType.FinishingAdrenaline)
                                    {
                                        buffEffects[i].transform.SetParent(character.transform);
                                        buffEffects[i].transform.position = character.transform.position + Vector3.up * 0.2f;
                                    }
                                    else
                                    {
                                        buffEffects[i].transform.SetParent(character.effectTransform, false);
                                        buffEffects[i].transform.localPosition = Vector3.zero;
                                    }

                                    buffEffects[i].transform.gameObject.SetActive(true);
                                }
                            }
                        }
                        else
                        {
                            if (buffs[i].inactiveTime != 0f && buffEffects[i].particleSystems != null && Visible)
                            {
                                for (int j = 0; j < buffEffects[i].particleSystems.Length; j++)
                                {
                                    buffEffects[i].particleSystems[j].Play();
                                }
                            }
                        }

                        buffs[i].inactiveTime = 0f;
                    }
                    else
                    {
                        if (buffs[i].inactiveTime == 0f && buffEffects[i].particleSystems != null)
                        {
                            for (int j = 0; j < buffEffects[i].particleSystems.Length; j++)
                            {
                                buffEffects[i].particleSystems[j].Stop();
                            }
                        }

                        buffs[i].inactiveTime += Time.deltaTime;
                        if (buffEffects[i].transform != null && buffs[i].inactiveTime > 0.7f)
                        {
                            avatarManager.gameManager.EffectManager.PushEffect((BuffType) (byte) i,
                                buffEffects[i].transform, buffEffects[i].particleSystems, buffEffects[i].audioSource);
                            buffEffects[i].transform = null;
                            buffEffects[i].particleSystems = null;
                        }
                    }
                }
            }

            // Keeps the Skill invisibility bit equal to the Invisibility buff. This is also where
            // earlier writes to weaponVisible take effect.
            SetInvisibleFlag(InvisibleFlags.Skill, buffs[(int) BuffType.Invisibility].isActive);

            switch (CurrentState)
            {
                case State.Foot:

                    CheckStealthEnemy();

                    animator.SetFootState(FootState == FootState.Crouch);

                    // While movement is blocked, everything below in this branch is skipped,
                    // including weapon handling.
                    if (Time.time < avatarStoppedTime)
                        return;

                    Move();
                    Look();

                    bool isMeleeHitKey = (Buttons & Buttons.Melee) != 0;
                    bool canExecute = CanFinishEnemy != null && CanFinishEnemy.CurrentState == State.Knee && CanFinishEnemy.character != null;

                    // Runs when an execution is available or the melee key changed. Leaving melee
                    // mode waits until 0.9 s after the last toggle. Attributes are rebuilt because
                    // equipment modifiers depend on IsMeleeHit.
                    if (canExecute || isMeleeHitKey != IsMeleeHit && (!IsMeleeHit || meleeHitTimer >= 0.9f))
                    {
                        meleeHitTimer = 0f;
                        IsMeleeHit = !canExecute && isMeleeHitKey;
                        CalculateAttributes();
                        ResetWeapon(true);
                    }

                    weaponVisible = true;

                    if (canExecute)
                        FinishingKiller(CanFinishEnemy);
                    else
                    {
                        // The Weapon path requires an equipped primary weapon, because it indexes
                        // the item table with the primary id.
                        if (!IsMeleeHit && Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) >= 0)
                            Weapon();
                        else
                            Melee();
                    }
                    
                    UpdateVisibilityInStealthZone();

                    break;
                case State.InVehicle:
                    // Inside a vehicle the avatar sits at its seat with weapons hidden and cannot
                    // count as hidden by a stealth zone.
                    WeaponVisible = false;
                    animator.SetInVehicleState();
                    UpdateInVehicle();
                    SetInvisibleFlag(InvisibleFlags.StealthZone, false);
                    break;
                case State.UsingConsumable:

                    UpdateVisibilityInStealthZone();
                    
                    CheckStealthEnemy();
                             
                    ConsumableItemData cd = Settings.Instance.itemSettings.Items[chosenConsumable]
                        .data as ConsumableItemData;
                    Move();

                    // Aims the body while the consumable is used: Direction consumables face the
                    // wish direction at once, others turn over the shorter of the use time and 0.5
                    // s. Example: start 10, end 11, so requiredTime is 0.5 and at 10.25 t is 0.5.
                    if (cd.target != ConsumableTarget.Self)
                    {
                        float requiredTime =
                            Mathf.Min(consumableUseEndTime - consumableUseStartTime, 0.5f);
                        float t = Mathf.Min(1f,
                            (avatarManager.gameManager.GameTime - consumableUseStartTime) / requiredTime);
                        if (t > 1f)
                            t = 1f;
                        Vector3 lookDirection;
                        if (cd.target == ConsumableTarget.Direction)
                            lookDirection = WishDirection;
                        else
                            lookDirection = Vector3.Slerp(LookDirection, WishDirection, t);
                        character.transform.localRotation =
                            Quaternion.LookRotation(lookDirection);
                    }

                    // Runs once on entering the state. The weapon stays visible only for the Roll
                    // animation, the item's prefab is attached to the weapon hand if it exists,
                    // and remote users of marked items get an enemy direction line.
                    if (isStateChange)
                    {
                        animator.SetUsingConsumableState(cd.animationType);
                        WeaponVisible = cd.animationType == ConsumableAnimationType.Roll;
                        GameObject cdPrefab = Resources.Load<GameObject>("Prefabs/Consumables/" + cd.name);
                        if (cdPrefab != null)
                            consumableObject =
                                UnityEngine.Object.Instantiate(cdPrefab, character.weapon);
                        if (cd.showEnemyDirectionLine && !isLocalAvatar)
                            consumableEnemyDirectionLine =
                                UnityEngine.Object.Instantiate(
                                    Resources.Load<GameObject>("Prefabs/RocketEnemyZone"),
                                    character.transform, false);
                        DecreaseStealthPoints(cd.usageStealthPointDecrease);
                    }

                    // Resolves the use when its end time is reached. On the first pass the item is
                    // spent for the local avatar (skills are not consumed) and the HUD cooldown
                    // comes from any modifier. If the item has a post-use delay, the end time is
                    // pushed back; otherwise use stops. The next pass stops it.
                    if (consumableUseEndTime <= avatarManager.gameManager.GameTime)
                    {
                        LookDirection = WishDirection;
                        ConsumableItemData cui = Settings.Instance.itemSettings.Items[chosenConsumable].data as ConsumableItemData;
                        if (cui.usageNoiseInStealthMode && InStealthMode)
                        {
                            avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
                        }
                        if (!delayAfterUsage)
                        {
                            if (isLocalAvatar)
                            {
                                avatarManager.gameManager.SendAnalyticsUseConsumable(cui);
                                if(!cui.Skill)
                                    Inventory[chosenConsumable]--;

                                float cooldown = 0;
                                ItemModifier consM;
                                if (GetItemModifier(chosenConsumable, out consM))
                                    cooldown = consM.cooldown;
                                avatarManager.gameManager.HUD.consumables.SetCooldown(chosenConsumable, cooldown);
                            }

                            if (cui.DelayAfterUsage > 0f)
                            {
                                consumableUseEndTime = avatarManager.gameManager.GameTime + cui.DelayAfterUsage;
                                delayAfterUsage = true;
                                if (cui.name == "Rocket")
                                {
                                    PlayRocketEffects();
                                }
                            }
                            else
                                StopUsingConsumable();
                        }
                        else
                        {
                            StopUsingConsumable();
                        }

                        // ApplyGush switches to Gush, firing until the use end time plus the
                        // effect duration.
                        if (cui.effect == ConsumableEffect.Gush)
                        {
                            ApplyGush(chosenConsumable, consumableUseEndTime + cui.EffectDuration);
                        }

                        if (cui.target == ConsumableTarget.Self)
                        {
                            // Self-target effects apply only for the local avatar or bots. A bot
                            // owned by the local peer heals directly. Buffs are requested from the
                            // game manager for the local avatar, and bots have them set directly.
                            // Damage effects request an explosion and also explode nearby bots.
                            if (isLocalAvatar || IsBot)
                            {
                                if (IsBot && peerId == avatarManager.LocalAvatarId && cui.effect == ConsumableEffect.Healing)
                                    Health = Mathf.Clamp(Health + (int) cui.EffectHealth, 0, MaxHealth);
                                
                                if (cui.buff != BuffType.None && cui.effect == ConsumableEffect.Healing)
                                {
                                    if (isLocalAvatar)
                                    {
                                        avatarManager.gameManager.RequestApplyBuff(chosenConsumable);
                                        if (GetItemModifier(chosenConsumable, out ItemModifier consumableModifier) &&
                                            consumableModifier.buff != BuffType.None)
                                            avatarManager.gameManager.RequestApplyBuff(consumableModifier.item);
                                    }
                                    else if (IsBot)
                                        SetBuffDuration(cui.buff, cui.buffTicks, cui.buffPeriod,
                                            cui.buffAmount);
                                }
                                else if (cui.effect == ConsumableEffect.Damage)
                                {
                                    avatarManager.gameManager.RequestExplosion(id, chosenConsumable, 
                                        character.transform.localPosition, cui.EffectRadius, 
                                        (int) cui.EffectHealth, id, cui.buff != BuffType.None);
                                    avatarManager.gameManager.BotManager.ExplodeBots (id, 
                                        character.transform.localPosition, cui.EffectRadius, (int) cui.EffectHealth,
                                        cui.buff, cui.buffAmount, cui.buffPeriod, cui.buffTicks, cui.buffMaxAmount);
                                }
                            }
                        }

                        // Direction damage consumables that are not projectiles are resolved at
                        // once by a sphere cast through Shoot, with the bow hit sound.
                        if (cui.target == ConsumableTarget.Direction && cui.effect == ConsumableEffect.Damage &&
                            !cui.Projectile)
                        {
                            Shoot(chosenConsumable, (int) cui.EffectHealth,
                                cui.ReachDistance, character.center.transform.position, HitType.Bow);

                            animator.WeaponState = CurWeaponState;
                        }

                        if (cui.target == ConsumableTarget.Self &&
                            cui.effect == ConsumableEffect.Drone && isLocalAvatar)
                            avatarManager.gameManager.RequestApplyBuff(chosenConsumable);
                        pendingConsumable = -1;
                    }

                    break;
                case State.Dash:
                    animator.SetUsingConsumableState(ConsumableAnimationType.Dash);
                    if (dashEndTime <= avatarManager.gameManager.GameTime)
                        CurrentState = State.Foot;
                    break;
                case State.Roll:
                    // The roll animation plays until 0.7 s before the end, then the foot animation
                    // takes over while the roll finishes.
                    if (avatarManager.gameManager.GameTime < dashEndTime - .7f)
                    {
                        animator.SetUsingConsumableState(ConsumableAnimationType.Roll);
                    }
                    else
                        animator.SetFootState(FootState == FootState.Crouch);

                    if (dashEndTime <= avatarManager.gameManager.GameTime)
                        CurrentState = State.Foot;
                    break;
                case State.Stunned:
                    animator.SetStunState();
                    // Pushing the stop time forward in step with the clock keeps any movement
                    // delay left from before the stun from running out during it.
                    avatarStoppedTime += Time.deltaTime;
                    break;
                case State.Gush:
                    CheckStealthEnemy();
                    Move();
                    Look();

                    weaponVisible = true;

                    UpdateVisibilityInStealthZone();
                    Gush();
                    // When the gush ends, the weapon saved by SetGushWeapon is reloaded and the
                    // consumable selection cleared.
                    if (consumableApplyEndTime <= avatarManager.gameManager.GameTime)
                    {
                        CurrentState = State.Foot;
                        chosenConsumable = -1;
                        pendingConsumable = -1;
                        LoadWeapon(weaponBeforeGush);
                    }

                    break;
                case State.Parachute:
                    animator.SetParachute();
                    // Parachute movement is simulated only where this client owns the transform.
                    // Layer mask 1 is Unity's Default layer.
                    if (isEnabledLocalTransformSimulation)
                    {
                        if (IsBot)
                        {
                            navMeshAgent.enabled = false;
                            // Bots fall at 9.8 per second within 3 m of ground, or at height 3 or
                            // below, and at 1.65 per second otherwise. They land on ground found
                            // within 0.65 m or at height 0.23, and only the locally owned bot gets
                            // its agent back.
                            if (Physics.Raycast(character.transform.position, Vector3.down, 3.0f, 1) ||
                                character.transform.position.y <= 3.0f)
                            {
                                character.transform.Translate(new Vector3(0, -9.8f * Time.deltaTime, 0));
                                animator.SetFootState(false);
                                parachuteAnim.SetBool("End", true);
                            }
                            else
                            {
                                character.transform.Translate(new Vector3(0, -1.65f * Time.deltaTime, 0));
                            }

                            if (Physics.Raycast(character.transform.position, Vector3.down, out RaycastHit hit, 0.65f,
                                1))
                            {
                                character.transform.position = hit.point + Vector3.up * 0.05f;
                                CurrentState = State.Foot;
                                if (peerId == avatarManager.LocalAvatarId)
                                    navMeshAgent.enabled = true;
                            }
                            else
                            {
                                if (character.transform.position.y <= 0.23f)
                                {
                                    Vector3 pos = character.transform.position;
                                    pos.y = 0.05f;
                                    character.transform.position = pos;
                                    CurrentState = State.Foot;
                                    if (peerId == avatarManager.LocalAvatarId)
                                        navMeshAgent.enabled = true;
                                }
                            }
                        }
                        else
                        {
                            // Non-bot avatars descend through the CharacterController and land
                            // once ground is within 3 m.
                            characterController.Move(new Vector3(0, -1.65f * Time.deltaTime, 0));
                            if (Physics.Raycast(character.transform.position, Vector3.down, 3.0f, 1))
                            {
                                parachuteAnim.SetBool("End", true);
                                animator.SetFootState(false);
                                CurrentState = State.Foot;
                            }
                        }
                    }

                    break;
                case State.Knee:
                    CheckStealthEnemy();
                    animator.SetKneeState();
                    // A kneeling avatar loses Invisibility on this client and cannot keep a target
                    // lock.
                    buffs[(int) BuffType.Invisibility].isActive = false;
                    TargetLocked = false;

                    if (Time.time < avatarStoppedTime)
                        return;

                    Move();
                    Look();
                    UpdateVisibilityInStealthZone();
                    break;
                case State.Finishing:

                    // If the opponent is gone or dead, the finishing move is cancelled for this
                    // side.
                    if (finishingStateInfo.opponent == null || finishingStateInfo.opponent.character == null ||
                        finishingStateInfo.opponent.currentState == State.Dead)
                    {
                        CancelFinishing();
                        break;
                    }

                    Buttons &= ~Buttons.Move;
                    Buttons &= ~Buttons.Fire;
                    if (!finishingStateInfo.isKiller)
                        animator.SetMovement(0.0f, 0.0f);

                    finishingStateInfo.stateTime += Time.deltaTime;

                    if (isLocalAvatar)
                    {
                        // The camera yaw is the target yaw plus the animation's camera angle; the
                        // victim's camera turns 180 degrees and centers on the victim.
                        float cameraAngle = finishingStateInfo.targetRotation.eulerAngles.y +
                                            finishingStateInfo.cameraAngle;
                        Vector3 target = finishingStateInfo.opponent.character.transform.position;
                        if (!finishingStateInfo.isKiller)
                        {
                            cameraAngle += 180;
                            target = character.transform.position;
                        }

                        avatarManager.gameManager.CameraController.StartFinishing(cameraAngle,
                            target);
                    }

                    animator.SetFinishingState();

                    // Only the killer starts in the approach phase: it turns toward the victim and
                    // walks to the start point with the nav agent, feeding the agent's velocity to
                    // the animator. After 3 s it snaps to the path end. Arrival requires an exact
                    // position match.
                    if (!finishingStateInfo.isTargetPosition)
                    {
                        Vector3 diff = finishingStateInfo.opponent.character.transform.position -
                                       character.transform.position;
                        diff.y = 0.0f;
                        Quaternion rotation = Quaternion.LookRotation(diff);
                        character.transform.rotation = Quaternion.Slerp(character.transform.rotation,
                            rotation, Time.deltaTime * 10.0f);
                        float velocityForward = Vector3.Dot(navMeshAgent.velocity, character.transform.forward);
                        float velocityRight = Vector3.Dot(navMeshAgent.velocity, character.transform.right);
                        animator.SetMovement(velocityForward, velocityRight);

                        if (finishingStateInfo.stateTime > 3f && !finishingStateInfo.isTargetPosition)
                            character.transform.position = navMeshAgent.pathEndPosition;
                        finishingStateInfo.isTargetPosition =
                            character.transform.position == navMeshAgent.pathEndPosition;
                        navMeshAgent.enabled = true;
                        navMeshAgent.isStopped = false;
                        animator.SetWeaponType(finishingStateInfo.weaponType);
                    }
                    else
                    {
                        if (finishingStateInfo.isKiller && !finishingStateInfo.animStarted)
                        {
                            if (!IsBot)
                                navMeshAgent.enabled = false;
                            animator.SetMovement(0.0f, 0.0f);
                            // The killer turns until its yaw is within 15 degrees of the target
                            // before the animation starts.
                            if (Math.Abs(character.transform.eulerAngles.y -
                                         finishingStateInfo.targetRotation.eulerAngles.y) > 15.0f)
                            {
                                character.transform.rotation = Quaternion.Lerp(character.transform.rotation,
                                    finishingStateInfo.targetRotation, Time.deltaTime * 10.0f);
                                break;
                            }

                            character.transform.SetPositionAndRotation(finishingStateInfo.targetPosition,
                                finishingStateInfo.targetRotation);
                            float dangerCheckRadius = Settings.Instance.kneeStateSettings.dangerCheckRadius;
                            float executionSpeed;
                            // Any attacking avatar inside the danger radius switches to the danger
                            // execution speed; otherwise the speed is 1.
                            if (avatarManager.CheckAttackingAvatar(character.transform.position, dangerCheckRadius,
                                out _))
                                executionSpeed = Settings.Instance.kneeStateSettings.finishingSpeedOnDanger;
                            else
                                executionSpeed = 1.0f;
                            finishingStateInfo.CorrectInfoBySpeed(executionSpeed);
                            character.transform.rotation = finishingStateInfo.targetRotation;
                            animator.PlayFinishAnim(true, CharacterType, finishingStateInfo.weaponType,
                                executionSpeed, finishingStateInfo.universalAnim);
                            animator.ApplyRootMotion = true;
                            // The victim's death animation starts with the same speed, so both
                            // sides share the corrected length.
                            finishingStateInfo.opponent.PlayFinishingDeath(CharacterType,
                                finishingStateInfo.weaponType, executionSpeed);
                            // The weapon is hidden only for a non-universal Bandit or Scout pistol
                            // animation.
                            WeaponVisible = finishingStateInfo.universalAnim || (CharacterType != CharacterType.Bandit &&
                                CharacterType != CharacterType.Scout ||
                                finishingStateInfo.weaponType != FinishingAnimWeapon.Pistol);
                            if (finishingStateInfo.universalAnim)
                            {
                                LoadWeapon(Equipment.PeekItem(EquipmentSlotType.MeleeWeapon));
                                animator.SetWeaponType(Items.WeaponType.Machete);
                            }
                            else
                            {
                                LoadCurrentWeapon();
                                animator.SetWeaponType(finishingStateInfo.weaponType);
                            }

                            finishingStateInfo.animStarted = true;
                            finishingStateInfo.animFinishTime = Time.time + finishingStateInfo.animLength;
                        }

                        if (!finishingStateInfo.animStarted || Time.time < finishingStateInfo.animFinishTime)
                            break;

                        animator.ApplyRootMotion = false;

                        // The killer returns to Knee or Foot, restores collision with the victim
                        // and its weapon, and requests the finishing hit when it is local or a bot
                        // owned by the local peer.
                        if (finishingStateInfo.isKiller)
                        {
                            WishDirection = character.transform.forward;
                            CanFinishEnemy = null;
                            CurrentState = HasKneeStateBuff ? State.Knee : State.Foot;
                            Physics.IgnoreCollision(characterController,
                                finishingStateInfo.opponent.characterController, false);
                            WeaponVisible = true;
                            LoadCurrentWeapon();
                            AvatarController opponent = finishingStateInfo.opponent;
                            if (isLocalAvatar || peerId == avatarManager.LocalAvatarId)
                                avatarManager.gameManager.RequestFinishingHit(id, opponent.id);
                        }
                        else if (Time.time - finishingStateInfo.animFinishTime > 2f)
                            avatarManager.gameManager.RequestFinishingHit(finishingStateInfo.opponent.id, id);
                    }

                    break;
            }
        }
        /// <summary>
        /// Remote avatars in stealth trigger bush effects in all their zones at random intervals
        /// between the stealth minimum and maximum times.
        /// </summary>
        private void UpdateRandomBushEffects()
        {
            if (!InStealthMode || isLocalAvatar)
                return;

            delayBeforeRandomBushEffect -= Time.deltaTime;
            if (delayBeforeRandomBushEffect <= 0)
            {
                delayBeforeRandomBushEffect = Random.Range(Settings.Instance.stealthSettings.minRandomBushEffectTime, Settings.Instance.stealthSettings.maxRandomBushEffectTime);
                for (int i = 0; i < stealthAvatarZones.Count; i++)
                    avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZones[i]);
            }
        }

        /// <summary>
        /// Runs only for the local avatar and remote bots, throttled by the check interval. A ray
        /// from 0.3 m up along the wish direction reveals the zones of any character it hits.
        /// </summary>
        private void CheckStealthEnemy()
        {
            if (!isLocalAvatar && !isRemoteBot)
                return;
            if (nextStealthEnemyDirectCheckTime > Time.time)
                return;

            nextStealthEnemyDirectCheckTime = Time.time + Settings.Instance.stealthSettings.stealthEnemyDirectCheckTime;
            if (Physics.Raycast(character.transform.position + new Vector3(0, 0.3f, 0), WishDirection, out RaycastHit hit, Settings.Instance.stealthSettings.maxStealthEnemyDirectCheckDistance, hitMask))
            {
                Character enemyCharacter = hit.transform.parent?.GetComponent<Character>();
                if(enemyCharacter == null)
                    return;
                AvatarController enemyAvatar = enemyCharacter.avatar;
                for (int i = 0; i < enemyAvatar.stealthAvatarZones.Count; i++)
                    avatarManager.gameManager.BushManager.AddEffect(enemyAvatar.stealthAvatarZones[i]);
            }
        }

        /// <summary>
        /// Requires consumableObject, because it is read before any null check. The particles are
        /// detached so they outlive the object.
        /// </summary>
        private void PlayRocketEffects()
        {
            Transform handleTransform = consumableObject.transform.Find("Handle");
            if (handleTransform != null)
                UnityEngine.Object.Destroy(handleTransform.gameObject);

            Transform particlesTransform = consumableObject.transform.Find("Particles");
            if (particlesTransform != null)
            {
                particlesTransform.SetParent(null, true);
                particlesTransform.gameObject.SetActive(true);
            }

            CameraShake.Shake(0.2f, 0.1f);
        }

        /// <summary>
        /// Overwrites the buff with authoritative values, including the amount, and shows effects
        /// based on how the tick count changed.
        /// </summary>
        internal void SetBuffDuration(BuffType type, int remainingTicks, float period, float amount)
        {
            int index = (int) type;
            buffs[index].isActive = remainingTicks > 0;
            buffs[index].buffType = type;
            buffs[index].period = period;
            buffs[index].amount = amount;
            int lastRemainingTicks = buffs[index].remainingTicks;
            buffs[index].remainingTicks = remainingTicks;
            ShowBuffEffect(type, (int) amount, remainingTicks, lastRemainingTicks);
        }

        /// <summary>
        /// While kneeling, only knee regen, stun, bleed and burn are accepted. Amounts stack up to
        /// maxAmount, which is raised to at least amount. Example: active amount 10, add 10 with
        /// max 15, giving 15.
        /// </summary>
        internal void AddBuff(BuffType type, int remainingTicks, float period, float amount, float maxAmount)
        {
            if (CurrentState == State.Knee &&
                type != BuffType.KneeStateRegen && type != BuffType.Stun && type != BuffType.Bleed && type != BuffType.Burn)
                return;
            int index = (int) type;
            if (!buffs[index].isActive)
                buffs[index].amount = 0f;
            buffs[index].isActive = remainingTicks > 0;
            buffs[index].buffType = type;
            buffs[index].period = period;
            if (maxAmount < amount)
                maxAmount = amount;
            buffs[index].amount = Mathf.Min(buffs[index].amount + amount, maxAmount);
            int lastRemainingTicks = buffs[index].remainingTicks;
            buffs[index].remainingTicks = remainingTicks;
            ShowBuffEffect(type, (int) amount, remainingTicks, lastRemainingTicks);
        }
        
        /// <summary>
        /// Bleed and burn show a damage-over-time label when the tick count falls. Any rise in
        /// ticks plays the effect named after the buff type plus Start.
        /// </summary>
        private void ShowBuffEffect(BuffType type, int amount, int remainingTicks, int lastRemainingTicks)
        {
            if (type == BuffType.Bleed || type == BuffType.Burn)
            {
                if (remainingTicks < lastRemainingTicks)
                {
                    if (!isLocalAvatar || Visible)
                    {
                        avatarManager.gameManager.EffectManager.CreateDotLabel(character.head.position, amount);
                    }
                }
            }

            if (remainingTicks > lastRemainingTicks)
                avatarManager.gameManager.EffectManager.TryCreateEffect(
                    type.ToString() + "Start", character.transform, -1f);
        }
        
        internal BuffInfo GetBuffInfo(BuffType type)
        {
            return buffs[(int)type];
        }

        /// <summary>
        /// Does nothing when the id is already loaded. The old weapon goes back to the pool opaque.
        /// The new one is placed in the hand with the visibility rule from SetInvisibleFlag and the
        /// current transparency, and recoil restarts.
        /// </summary>
        private void LoadWeapon(int weaponId)
        {
            if (primaryWeapon != null && primaryWeapon.ItemId == weaponId)
                return;
            if (primaryWeapon != null)
            {
                primaryWeapon.gameObject.SetActive(false);
                primaryWeapon.transform.SetParent(null, false);
                TransparencyManager.MakeOpaque(primaryWeapon.materials);
                avatarManager.PushWeapon(primaryWeapon);
            }

            primaryWeapon = avatarManager.PopWeapon(weaponId);
            primaryWeapon.transform.SetParent(character.weapon, false);
            primaryWeapon.gameObject.SetActive(true);
            bool isDrawn = (isLocalAvatar ? (invisible & ~(int) InvisibleFlags.Skill) : invisible) == 0;
            primaryWeapon.IsVisible = weaponVisible && isDrawn;
            character.weaponBagOnBackLeft.gameObject.SetActive(primaryWeapon.IsVisible);
            character.weaponBagOnBackRight.gameObject.SetActive(primaryWeapon.IsVisible);
            character.currentWeapon = primaryWeapon;
            if (isWeaponTransparent)
            {
                TransparencyManager.MakeTransparent(primaryWeapon.materials);
                TransparencyManager.SetOpacity(primaryWeapon.materials, lastWeaponOpacity);
            }

            recoilController.Reset();
        }

        /// <summary>
        /// After the shared setup the secondary weapon is moved onto the back bag on the side
        /// opposite the primary, with its own offset and rotation.
        /// </summary>
        private void LoadSecondaryWeapon(int weaponId)
        {
            if (secondaryWeapon != null)
            {
                secondaryWeapon.transform.SetParent(null, false);
                TransparencyManager.MakeOpaque(secondaryWeapon.materials);
                secondaryWeapon.gameObject.SetActive(false);
                avatarManager.PushWeapon(secondaryWeapon);
            }

            secondaryWeapon = avatarManager.PopWeapon(weaponId);
            secondaryWeapon.gameObject.SetActive(true);
            secondaryWeapon.transform.SetParent(character.weapon, false);
            bool isDrawn = (isLocalAvatar ? (invisible & ~(int) InvisibleFlags.Skill) : invisible) == 0;
            secondaryWeapon.IsVisible = weaponVisible && isDrawn;
            character.weaponBagOnBackLeft.gameObject.SetActive(secondaryWeapon.IsVisible);
            character.weaponBagOnBackRight.gameObject.SetActive(secondaryWeapon.IsVisible);
            character.secondaryWeapon = secondaryWeapon;
            if (isWeaponTransparent)
            {
                TransparencyManager.MakeTransparent(secondaryWeapon.materials);
                TransparencyManager.SetOpacity(secondaryWeapon.materials, lastWeaponOpacity);
            }

            secondaryWeapon.transform.SetParent(character.isPrimaryOnLeft
                ? character.weaponBagOnBackRight
                : character.weaponBagOnBackLeft, false);
            secondaryWeapon.transform.localPosition = character.secondaryWeapon.backBagPositionOffset;
            secondaryWeapon.transform.localRotation = Quaternion.Euler(character.secondaryWeapon.backBagRotation);
        }

        /// <summary>
        /// Spawns the drone once if one is equipped. Melee mode or an empty primary slot resolves
        /// to the melee weapon. The secondary is reloaded only when its id changed. If the main
        /// weapon did not change, it returns here and readiness is kept.
        /// </summary>
        internal void ResetWeapon(bool isSwitch = false)
        {
            if (Equipment.PeekItem(EquipmentSlotType.Drone) >= 0 && drone == null)
            {
                GameObject droneObject = Resources.Load<GameObject>("Prefabs/Drone");
                drone = UnityEngine.Object.Instantiate<GameObject>(droneObject).GetComponent<Drone>();
                drone.transform.position = character.transform.position;
                drone.owner = character;
            }

            int weaponId = -1;
            int baseItem = -1;

            if (!IsMeleeHit)
            {
                weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            }

            if (weaponId >= 0)
                baseItem = Settings.Instance.itemSettings.Items[weaponId].baseItem;
            else
                weaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);

            int secondaryWeaponId = Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
            if (lastSecondaryWeaponId != secondaryWeaponId)
            {
                if (secondaryWeaponId >= 0)
                    LoadSecondaryWeapon(secondaryWeaponId);
                else if (secondaryWeapon != null)
                {
                    secondaryWeapon.transform.SetParent(null, false);
                    TransparencyManager.MakeOpaque(secondaryWeapon.materials);
                    secondaryWeapon.gameObject.SetActive(false);
                    avatarManager.PushWeapon(secondaryWeapon);
                    secondaryWeapon = null;
                }
            }

            lastSecondaryWeaponId = secondaryWeaponId;

            if (lastWeaponId == weaponId)
                return;

            if (CurWeaponState == WeaponState.Reloading)
                CancelReloadWeapon();

            // The first time a base item is used, its clip is filled from WeaponAmmoInClip for
            // bots, remote players and local players with more than one reserve round.
            if (baseItem >= 0 && !Clips.ContainsKey(baseItem))
            {
                if ((Inventory.ContainsKey(baseItem) && Inventory[baseItem] > 1) || IsBot)
                {
                    Clips[baseItem] =
                        (int) attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
                }
                else if (!isLocalAvatar && !IsBot)
                {
                    Clips[baseItem] =
                        (int) attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
                }
            }

            nextShotTime = 0.0f;
            currentShot = 0;
            if (lastWeaponId != weaponId)
                character.changeWeaponAudioSource.Play();
            if (weaponId < 0)
                weaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
            LoadWeapon(weaponId);
            lastWeaponId = weaponId;
            WeaponItemData weaponData = Settings.Instance.itemSettings.Items[weaponId].data as WeaponItemData;
            animator.SetWeaponType(weaponData.weaponType);
            // Readiness starts again from NotReady, so UpdateReadinessStatus moves the new weapon
            // through Preparation.
            CurWeaponState = WeaponState.NotReady;
            animator.WeaponState = WeaponState.NotReady;
        }

        internal void SwitchWeapon()
        {
            StartSwitch();
        }

        /// <summary>
        /// Remembers the current weapon id so the Gush branch can restore it.
        /// </summary>
        internal void SetGushWeapon()
        {
            weaponBeforeGush = lastWeaponId;
            LoadWeapon(avatarManager.gameManager.ItemManager.BarrageFireItemId);
        }

        private WeaponState lastRemoteWeaponState = WeaponState.NotReady;

        /// <summary>
        /// Remote avatars make a stealth noise when they start reloading inside stealth.
        /// </summary>
        internal void SetRemoteWeaponState(WeaponState currentRemoteWeaponteState)
        {
            if (lastRemoteWeaponState != currentRemoteWeaponteState)
            {
                if (currentRemoteWeaponteState == WeaponState.Reloading && InStealthMode)
                        avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
            }
            
            lastRemoteWeaponState = currentRemoteWeaponteState;
        }

        /// <summary>
        /// Reloading can start only from Ready or NotReady, outside melee mode and with enough
        /// reserve ammo. The stealth cost and noise come before the state change.
        /// </summary>
        internal void ReloadWeapon()
        {
            if (weaponState != WeaponState.Ready && weaponState != WeaponState.NotReady)
                return;

            if (IsMeleeHit)
                return;

            if (CanReload)
            {
                int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                ItemData weaponItem = Settings.Instance.itemSettings.GetItem(weaponId);
                WeaponItemData weaponData = (WeaponItemData) weaponItem;
                DecreaseStealthPoints(weaponData.reloadStealthPointDecrease);
                if (InStealthMode)
                {
                    avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
                }
                CurWeaponState = WeaponState.Reloading;

                if (primaryWeapon == null)
                {
                    Debug.LogError("weapon is null");
                    return;
                }

                primaryWeapon.PlayReloadingStart();
            }
        }

        /// <summary>
        /// Cancelling adds a 0.5 s delay before the next shot.
        /// </summary>
        internal void CancelReloadWeapon()
        {
            if (weaponState == WeaponState.Reloading)
            {
                if(isLocalAvatar)
                    primaryWeapon.PlayCancelReloading();
                nextShotTime = Time.time + 0.5f; 
                CurWeaponState = WeaponState.Ready;
            }
        }

        /// <summary>
        /// Crouching moves seatModeProgress toward 1 at the stealth-zone rate, and the crouch speed
        /// modifier blends from 0 to stealMovementSpeedAdd. Example: rate 2 reaches the full bonus
        /// in 0.5 s.
        /// </summary>
        private void UpdatePlayerVelocity()
        {
            if (FootState == FootState.Crouch)
            {
                seatModeProgress += Time.deltaTime * Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
                if (seatModeProgress > 1.0f)
                    seatModeProgress = 1.0f;
            }
            else
            {
                seatModeProgress -= Time.deltaTime * Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
                if (seatModeProgress < 0.0f)
                    seatModeProgress = 0.0f;
            }

            seatModeVelocityModifier.value = Mathf.Lerp(0.0f,
                Settings.Instance.playerSettings.stealMovementSpeedAdd, seatModeProgress);
        }

        private float characterTransparencyProgress = 0.0f;

        /// <summary>
        /// The local avatar on foot with Skill invisibility or stealth switches to transparent
        /// materials on the first frame (progress exactly 0), then fades toward
        /// transparencyInStealthZone. Example: target 0.3 at progress 0.5 gives opacity 0.65.
        /// </summary>
        private void UpdateStealthModeInvisible()
        {
            if (isLocalAvatar && CurrentState == State.Foot)
            {
                if ((invisible & (int) InvisibleFlags.Skill) != 0 || InStealthMode)
                {
                    if (characterTransparencyProgress.Equals(0))
                    {
                        MakeCharacterTransparent();
                        DisableBuffEffects(false);
                        isWeaponTransparent = true;
                    }

                    characterTransparencyProgress =
                        characterTransparencyProgress + Time.deltaTime * Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
                    if (characterTransparencyProgress > 1.0f)
                        characterTransparencyProgress = 1.0f;
                    lastWeaponOpacity = Mathf.Lerp(1.0f, Settings.Instance.playerSettings.transparencyInStealthZone, characterTransparencyProgress);
                    SetCharacterOpacity(lastWeaponOpacity);
                    return;
                }
            }

            // Otherwise progress falls, and opaque materials and buff effects come back on the
            // frame it drops below zero.
            bool makeCharacterOpaque = characterTransparencyProgress > 0;
            characterTransparencyProgress -= Time.deltaTime * Settings.Instance.playerSettings.stealthZoneVelocityApplySpeed;
            if (characterTransparencyProgress < 0.0f)
                characterTransparencyProgress = 0.0f;
            else
                makeCharacterOpaque = false;

            if (makeCharacterOpaque)
            {
                MakeCharacterOpaque();
                EnableBuffEffects();
                isWeaponTransparent = false;
            }
            else
            {
                lastWeaponOpacity = Mathf.Lerp(1.0f, Settings.Instance.playerSettings.transparencyInStealthZone, characterTransparencyProgress);
                SetCharacterOpacity(lastWeaponOpacity);
            }
        }

        /// <summary>
        /// Stealth points are kept only for the local avatar and bots simulated here; reaching 0
        /// ends stealth mode.
        /// </summary>
        internal void DecreaseStealthPoints(float value)
        {
            if (isLocalAvatar || (IsBot && !isRemoteBot))
            {
                StealthPoints -= value;
                if (StealthPoints <= 0)
                {
                    StealthPoints = 0;
                    InStealthMode = false;
                }
            }
        }

        /// <summary>
        /// Leaving stealth on a remote avatar triggers the bush effect in each zone it is in.
        /// </summary>
        internal void SetRemoteStealthMode(bool value)
        {
            if (InStealthMode && !value)
                for (int i = 0; i < stealthAvatarZones.Count; i++)
                    avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZones[i]);
            InStealthMode = value;
        }

        private float delayBeforeRandomBushEffect;
        private float delayBeforeNextStealthNoise;
        private float nextStealthEnemyDirectCheckTime;
        private bool otherAvatarIsDirected;
        private bool otherAvatarIsNear;
        private void UpdateVisibilityInStealthZone()
        {
            if (isLocalAvatar || (IsBot && !isRemoteBot))
            {
                // Every fourth frame, other avatars on foot or kneeling within the check distance
                // whose forward ray hits this character drain points. The per-second rate is
                // multiplied by a single frame's deltaTime.
                if (Time.frameCount % 4 == 0)
                {
                    otherAvatarIsDirected = false;
                    float maxStealthEnemyDirectCheckDistanceSqr =
                        Settings.Instance.stealthSettings.maxStealthEnemyDirectCheckDistance;
                    maxStealthEnemyDirectCheckDistanceSqr *= maxStealthEnemyDirectCheckDistanceSqr;
                    foreach (AvatarController context in avatarManager.avatars)
                    {
                        if (context != this)
                        {
                            if (context.CurrentState == State.Foot ||
                                context.CurrentState == State.Knee)
                            {
                                if ((character.transform.position - context.character.transform.position).sqrMagnitude <=
                                    maxStealthEnemyDirectCheckDistanceSqr)
                                {
                                    if (Physics.Raycast(
                                        context.character.transform.position + new Vector3(0, 0.3f, 0),
                                        context.WishDirection,
                                        out RaycastHit hit,
                                        Settings.Instance.stealthSettings.maxStealthEnemyDirectCheckDistance, hitMask))
                                    {
                                        if (hit.transform.parent?.GetComponent<Character>() == character)
                                        {
                                            otherAvatarIsDirected = true;
                                            DecreaseStealthPoints(Settings.Instance.stealthSettings
                                                                      .decreaseStealthPointsCountPerSecByEnemyDirect *
                                                                  Time.deltaTime);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Any other living avatar closer than minDistanceToDetect drains the maximum
                    // points at once, ending stealth.
                    float minDistanceToDetectSqr = Settings.Instance.stealthSettings.minDistanceToDetect;
                    minDistanceToDetectSqr *= minDistanceToDetectSqr;
                    otherAvatarIsNear = false;
                    foreach (AvatarController context in avatarManager.avatars)
                    {
                        if (context != this && context.CurrentState != State.Dead)
                        {
                            if ((context.character.transform.position - character.transform.position)
                                .sqrMagnitude < minDistanceToDetectSqr)
                            {
                                DecreaseStealthPoints(Settings.Instance.stealthSettings.maxStealthPoints);
                                otherAvatarIsNear = true;
                                break;
                            }
                        }
                    }
                }

                // Moving faster than 0.5 per second drains points continuously.
                bool isMoving = Velocity.sqrMagnitude > 0.25f;
                if (isMoving)
                    DecreaseStealthPoints(Settings.Instance.stealthSettings
                                              .decreaseStealthPointsCountPerSecByMove *
                                          Time.deltaTime);

                // Inside a hiding zone, standing still and unobserved raises points, and stealth
                // starts at the maximum. Outside every hiding zone, points reset to 0 and stealth
                // ends.
                if (stealthAvatarZoneInvisibleInfluence > 0)
                {
                    if (!isMoving && !otherAvatarIsNear && !otherAvatarIsDirected)
                    {
                        StealthPoints += Settings.Instance.stealthSettings.stealthPointIncreaseSpeed * Time.deltaTime;
                        if (StealthPoints >= Settings.Instance.stealthSettings.maxStealthPoints)
                        {
                            StealthPoints = Settings.Instance.stealthSettings.maxStealthPoints;
                            InStealthMode = true;
                        }
                    }
                }
                else
                {
                    StealthPoints = 0;
                    if (InStealthMode)
                        for (int i = 0; i < stealthAvatarZones.Count; i++)
                            avatarManager.gameManager.BushManager.AddEffect(stealthAvatarZones[i]);
                    InStealthMode = false;
                }
            }
            // Turning at least the minimum angle in one frame while in stealth makes a stealth
            // noise, at most once every 0.3 s.
            float currentRotation = character.transform.rotation.eulerAngles.y;
            bool isRotating = Mathf.Abs(Mathf.DeltaAngle(lastRotation, currentRotation)) >= Settings.Instance.stealthSettings.minRotationDiffForNoise;
            lastRotation = currentRotation;
            delayBeforeNextStealthNoise -= Time.deltaTime;
            if (delayBeforeNextStealthNoise <= 0 & isRotating && InStealthMode)
            {
                delayBeforeNextStealthNoise = 0.3f;
                if (InStealthMode)
                {
                    avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
                }
            } 
                

            // Only remote avatars in stealth are hidden by the StealthZone bit; the local avatar
            // becomes translucent instead.
            SetInvisibleFlag(InvisibleFlags.StealthZone, !isLocalAvatar && InStealthMode);
        }

        private float lastRotation;

        /// <summary>
        /// The controller moves the character only where this client simulates it. The animator
        /// gets the horizontal velocity split into forward and right components.
        /// </summary>
        private void Move()
        {
            if (isEnabledLocalTransformSimulation && characterController.enabled)
                characterController.SimpleMove(Velocity);
            Vector3 velocity = new Vector3(Velocity.x, 0.0f, Velocity.z);
            float velocityForward = Vector3.Dot(character.transform.forward, velocity);
            float velocityRight = Vector3.Dot(character.transform.right, velocity);
            animator.SetMovement(velocityForward, velocityRight);
        }

        /// <summary>
        /// Rebuilds every attribute from scratch: base values and speed modifiers, the character's
        /// passive abilities, conditional passive skills, then equipment. Recalculation can also
        /// add local buff stacks through AddLocalBuff.
        /// </summary>
        public void CalculateAttributes()
        {
            attributes.Clear();
            attributes.AddBaseAttributeValue(AttributeType.CameraHeightOffset, 0f);
            attributes.AddBaseAttributeValue(AttributeType.WeaponPreparationTime, 0f);
            attributes.AddBaseAttributeValue(AttributeType.WeaponDisarmamentTime, 0f);
            attributes.AddSmartModifier(AttributeType.PlayerVelocity, velocityModifier);
            attributes.AddSmartModifier(AttributeType.PlayerVelocity, seatModeVelocityModifier);

            ItemData characterItem =
                Settings.Instance.GetCharacterSettings(CharacterType).passiveAbilities;
            attributes.AddModifiers(characterItem);
            for (int i = 0; i < passiveSkills.Count; i++)
            {
                ItemData itemData = Settings.Instance.itemSettings.Items[passiveSkills[i]].data;
                if (itemData is PassiveSkill skillData)
                {
                    switch (skillData.condition)
                    {
                        // Kill passives are not applied here. Rifle passives need an assault rifle
                        // or Uzi as primary.
                        case PassiveSkill.Condition.Kill:
                            continue;
                        case PassiveSkill.Condition.Always:
                            attributes.AddModifiers(itemData);
                            AddLocalBuff(skillData.localBuffType);
                            continue;
                        case PassiveSkill.Condition.RifleEquip:
                            int primaryWeaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                            if (primaryWeaponId != avatarManager.gameManager.ItemManager.assaultRifleItemId
                                && primaryWeaponId != avatarManager.gameManager.ItemManager.uziItemId)
                                continue;
                            attributes.AddModifiers(itemData);
                            AddLocalBuff(skillData.localBuffType);
                            continue;
                        case PassiveSkill.Condition.HealthDecreasedBy10Percent:
                            // One modifier level per tenth of health lost: health 64 of 100 gives
                            // 10 - 6.4 = 3.6, truncated to 3.
                            int modLevels = (int) (10f - (10f * health) / MaxHealth);
                            if (modLevels <= 0)
                                continue;
                            attributes.AddModifiers(itemData, modLevels);
                            AddLocalBuff(skillData.localBuffType);
                            continue;
                        case PassiveSkill.Condition.HealthDecreasedBy70Percent:
                            if (health > MaxHealth * 0.3f)
                                continue;
                            attributes.AddModifiers(itemData);
                            AddLocalBuff(skillData.localBuffType);
                            continue;
                        default:
                            continue;
                    }
                }

                attributes.AddModifiers(itemData);
            }

            Equipment.AddModifiers(attributes, IsMeleeHit);

            // Runs after equipment so the animator sees the new speed and preparation times.
            ConfigureAnimator();

            attributes.AddSmartModifier(AttributeType.WeaponBulletDamage, damageModifier);
            attributes.AddSmartModifier(AttributeType.Protection, protectionModifier);
            attributes.AddBaseAttributeValue(AttributeType.ReloadAmmoAmount, 0.0f);
            attributes.AddBaseAttributeValue(AttributeType.WeaponAmmoInClip, 0.0f);

            // A zero reload amount becomes the clip size, so such weapons refill the whole clip in
            // one reload step.
            if ((int) attributes.GetCalculatedValue(AttributeType.ReloadAmmoAmount) == 0)
            {
                int clipSize = (int) attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
                attributes.AddBaseAttributeValue(AttributeType.ReloadAmmoAmount, clipSize);
            }
        }

        private void ConfigureAnimator()
        {
            float modifiedVelocity = GetModifiedVelocityAttribute();
            float weaponPreparationTime = attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
            float weaponDisarmamentTime = attributes.GetCalculatedValue(AttributeType.WeaponDisarmamentTime);
            float riseFromKneeTime = Settings.Instance.kneeStateSettings.riseFromKneeTime;
            animator.Configure(modifiedVelocity, weaponPreparationTime, weaponDisarmamentTime, riseFromKneeTime);
        }
        
        /// <summary>
        /// Rotation freezes while the weapon is raised. The yaw comes from the flattened wish
        /// direction, and LookDirection keeps its vertical part: wish (0, 0.5, 1) gives look (0,
        /// 0.5, 1) normalized.
        /// </summary>
        private void Look()
        {
            Vector3 direction = WishDirection;
            if (weaponState == WeaponState.Preparation)
                return;
            Vector3 lookDir = direction;
            LookDirection = lookDir;
            lookDir.y = 0;
            Quaternion rotation = Quaternion.LookRotation(lookDir, Vector3.up);
            character.transform.rotation = rotation;

            lookDir = character.transform.forward * lookDir.magnitude;
            LookDirection = new Vector3(lookDir.x, LookDirection.y, lookDir.z).normalized;
        }

        /// <summary>
        /// Fires the gush weapon using consumableAttributes for recoil, spread, range, damage and
        /// fire rate. Shots alternate between bulletSpawn and bulletSpawn2 when a second muzzle
        /// exists.
        /// </summary>
        private void Gush()
        {
            recoilController.SetRecoilParams(
                consumableAttributes.GetCalculatedValue(AttributeType.WeaponRecoilReturn),
                consumableAttributes.GetCalculatedValue(AttributeType.WeaponRecoilMaxError));
            CurWeaponState = WeaponState.Ready;
            if (nextShotTime <= Time.time)
            {
                if (isLocalAvatar)
                    avatarManager.gameManager.CameraController.Fire(consumableAttributes);
                gushLeftShot = !gushLeftShot;
                primaryWeapon.PlayShot();
                EffectManager effectManager = avatarManager.gameManager.EffectManager;
                Vector3 tracerStart, direction;
                float spread, range;

                Vector3 tracerEnd, bulletEndPosition;
                if (Visible || isLocalAvatar)
                {
                    Vector3 muzzlePos = primaryWeapon.bulletSpawn.position;
                    Quaternion muzzleRot = primaryWeapon.bulletSpawn.rotation;
                    if (primaryWeapon.bulletSpawn2 != null && !gushLeftShot)
                    {
                        muzzlePos = primaryWeapon.bulletSpawn2.position;
                        muzzleRot = primaryWeapon.bulletSpawn2.rotation;
                    }
                    effectManager.Emit(primaryWeapon.muzzleEffect, muzzlePos, muzzleRot, 1);
                    effectManager.Emit(primaryWeapon.shellEffect, primaryWeapon.shellSpawn.position,
                        primaryWeapon.shellSpawn.rotation, 1);
                }

                tracerStart = primaryWeapon.bulletSpawn.position;
                direction = ShotDirection;

                if (primaryWeapon.bulletSpawn2 != null && !gushLeftShot)
                {
                    tracerStart = primaryWeapon.bulletSpawn2.position;
                }

                spread = consumableAttributes.GetCalculatedValue(AttributeType.WeaponSpread);
                if (inAim) spread *= 0.7f;
                direction = CalculateBulletDirection(direction, spread);
                range = consumableAttributes.GetCalculatedValue(AttributeType.WeaponRange);

                if (isLocalAvatar)
                    avatarManager.gameManager.CameraController.UpdateLastMoveTime();
                
                if (avatarManager.RaycastAvatarSphere(primaryWeapon.bulletSpawn.position + direction * 0.5f, direction,
                        out RaycastHit hit, out GameObject cur, range))
                {
                    tracerEnd = hit.point;
                    bulletEndPosition = hit.point;
                    Quaternion rotation = Quaternion.LookRotation(hit.normal);

                    float damage = consumableAttributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);
                    float criticalDamageChance =
                        consumableAttributes.GetCalculatedValue(AttributeType.CriticalDamageChance) * 0.01f;
                    // Crit chance adds the attribute and any modifier for the chosen consumable,
                    // both in percent.
                    if (GetItemModifier(chosenConsumable, out ItemModifier consumableModifier))
                        criticalDamageChance += consumableModifier.critChance * 0.01f;
                    bool isCritical = criticalDamageChance >= Random.value;
                    if (isCritical)
                        damage *= consumableAttributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) *
                                  0.01f;
                    float piercing = consumableAttributes.GetCalculatedValue(AttributeType.ArmorPiercing) * 0.01f;

                    HitResult hitResult = ProcessHit(hit, bulletEndPosition, direction, rotation,
                        chosenConsumable, damage, piercing, isCritical, out AvatarController victimAvatar);

                    if (hitResult != HitResult.Avatar)
                    {
                        PhysicMaterial pm = hit.collider.sharedMaterial;
                        avatarManager.gameManager.GameAudioManager.PlayHitSound(pm == null ? null : pm.name, hit.point, false);
                        if (pm != null)
                            effectManager.EmitFromPool(pm.name, hit.point, primaryWeapon.bulletSpawn.rotation);
                    }
                }
                else
                {
                    tracerEnd = primaryWeapon.bulletSpawn.position + direction * 40;
                }

                if (Visible || isLocalAvatar)
                {
                    float distance = hit.distance;
                    effectManager.Emit(primaryWeapon.tracerEffect, tracerStart, tracerEnd, 1,
                        distance);
                }
                else
                    avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Shot,
                        character.transform.position, isLocalAvatar);

                recoilController.AddRecoil(consumableAttributes.GetCalculatedValue(AttributeType.WeaponRecoil));
                // Fire rate is in shots per minute: 600 gives 0.1 s between shots.
                nextShotTime = Time.time + 60f / consumableAttributes.GetCalculatedValue(AttributeType.WeaponFireRate);
            }
        }

        /// <summary>
        /// Treats spread as a cone angle: the unit direction is scaled by 1/tan(spread/2) and a
        /// random point in the unit sphere is added. Example: spread 10 gives a scale of about
        /// 11.43, so the deviation stays within about 5 degrees.
        /// </summary>
        public static Vector3 CalculateBulletDirection(Vector3 originalDirection, float spread)
        {
            if (spread <= 0) return originalDirection;

            float halfFov = spread;
            Vector3 spherePoint = Random.insideUnitSphere;
            var radius = 1f / Mathf.Tan(halfFov * 0.5f * Mathf.Deg2Rad);
            return (originalDirection * radius + spherePoint).normalized;
        }

        /// <summary>
        /// Handles the firearm each frame: load, readiness, aim, auto reload or switch, then firing
        /// with spread, recoil, bursts and auto-aim tracers.
        /// </summary>
        private void Weapon()
        {
            WeaponItemData weaponData = Settings.Instance.itemSettings
                .Items[Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon)]
                .data as WeaponItemData;
            LoadWeapon(Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon));
            animator.SetWeaponType(weaponData.weaponType);
            UpdateWeaponState();
            if (isLocalAvatar && weaponState == WeaponState.Ready)
            {
                Vector3 diff = avatarManager.gameManager.Laser.TargetPoint -
                               character.currentWeapon.transform.position;
                diff.y = 0.0f;
                character.currentWeapon.transform.rotation = Quaternion.LookRotation(diff);
            }

            int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            int baseItem = weaponId >= 0 ? Settings.Instance.itemSettings.Items[weaponId].baseItem : -1;
            if (!Clips.ContainsKey(baseItem))
                return;

            // For the local avatar, balance test or locally owned bots, an empty clip in the Ready
            // state reloads from reserve, or switches to a secondary that has ammo.
            if (avatarManager.LocalAvatar == this ||
                avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest ||
                (IsBot && peerId == avatarManager.LocalAvatarId))
            {
                if (CurWeaponState == WeaponState.Ready && Clips[baseItem] == 0)
                {
                    if (Inventory[baseItem] > 0)
                        ReloadWeapon();
                    else
                    {
                        int secondaryWeaponID = Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
                        if (GetHasAmmo(secondaryWeaponID))
                            SwitchWeapon();
                    }
                }
            }

            recoilController.SetRecoilParams(
                attributes.GetCalculatedValue(AttributeType.WeaponRecoilReturn),
                attributes.GetCalculatedValue(AttributeType.WeaponRecoilMaxError));
            // An empty clip stops firing only where ammo is counted; remote avatars keep firing
            // from their received buttons.
            if ((isLocalAvatar || (IsBot && peerId == avatarManager.LocalAvatarId)) && Clips[baseItem] == 0)
            {
                currentShot = 0;
                return;
            }

            bool triggered = (Buttons & Buttons.Fire) != 0;
            if (primaryWeapon.shotLoopAudioSource != null)
            {
                if (triggered && !primaryWeapon.shotLoopAudioSource.isPlaying)
                    primaryWeapon.shotLoopAudioSource.Play();
                else if (!triggered)
                    primaryWeapon.shotLoopAudioSource.Stop();
            }

            // Semi-auto fires only on the press edge. A burst in progress keeps firing without the
            // trigger.
            if (weaponData.fireMode == FireMode.Semi)
                triggered &= !triggerState;
            triggerState = (Buttons & Buttons.Fire) != 0;
            
            if (CurWeaponState == WeaponState.Ready && (triggered || currentShot > 0))
            {
                if (nextShotTime <= Time.time)
                {
                    float range = attributes.GetCalculatedValue(AttributeType.WeaponRange);
                    AvatarController target = null;

                    if (TargetLocked && TargetId >= 0)
                    {
                        target = avatarManager.GetAvatar(TargetId);
                    }

                    if (isLocalAvatar)
                        avatarManager.gameManager.CameraController.Fire(attributes);

                    animator.PlayShot();

                    primaryWeapon.PlayShot();
                    DecreaseStealthPoints(weaponData.shotStealthPointDecrease);

                    EffectManager effectManager = avatarManager.gameManager.EffectManager;
                    Vector3 tracerStart = primaryWeapon.bulletSpawn.position;
                    var bulletRotation = primaryWeapon.bulletSpawn.rotation;
                    if (Visible || isLocalAvatar)
                    {
                        effectManager.Emit(primaryWeapon.muzzleEffect,
                            tracerStart, bulletRotation, 1);
                        effectManager.Emit(primaryWeapon.shellEffect, primaryWeapon.shellSpawn.position,
                            primaryWeapon.shellSpawn.rotation, 1);
                    }

                    float bulletsCountPerShot = attributes.GetCalculatedValue(AttributeType.WeaponBulletsCountPerShot);

                    if (isLocalAvatar)
                        avatarManager.gameManager.CameraController.UpdateLastMoveTime();

                    for (int bulletIndex = 0; bulletIndex < bulletsCountPerShot; ++bulletIndex)
                    {
                        Vector3 direction = ShotDirection;
                        float spread = attributes.GetCalculatedValue(AttributeType.WeaponSpread);
                        if (inAim) spread *= 0.7f;
                        bool poofBot = false;
                        // Bots shooting at a locked non-bot miss outright with probability 1 -
                        // BotPowerMultiplier and gain extra spread. Example: multiplier 0.8 gives
                        // 20 percent misses and +1.7 degrees.
                        if (IsBot)
                        {
                            if (target != null && !target.IsBot)
                                poofBot = Random.value < 1.0f - avatarManager.gameManager.BotManager.BotPowerMultiplier;
                            spread +=
                                (1.0f - avatarManager.gameManager.BotManager.BotPowerMultiplier) * 8.5f;
                        }

                        direction = CalculateBulletDirection(direction, spread + recoilController.Recoil);
                        Vector3 tracerEnd;
                        float distanceTraveled = range;
                        Vector3 pos = primaryWeapon.bulletSpawn.position + direction * 0.5f;
                        if (Physics.Raycast(pos, direction, out RaycastHit hit, range, hitMask) && !poofBot)
                        {
                            distanceTraveled = hit.distance;
                            BulletReceiver br = hit.transform.GetComponent<BulletReceiver>();
                            if (br != null)
                                br.OnAvatarBulletReceived?.Invoke(this);

                            tracerEnd = hit.point;
                            Vector3 bulletEndPosition = hit.point;
                            Quaternion rotation = Quaternion.LookRotation(hit.normal);

                            float damage = attributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);

                            bool isCritical = false;
                            // A hit on the locked target is critical when the shot passes within
                            // the critical radius: radius 0.5 at distance 5 gives asin(0.1), about
                            // 5.7 degrees.
                            if (target != null)
                            {
                                if (hit.collider.gameObject == target.character.gameObject ||
                                    (hit.collider.gameObject.transform.parent != null && 
                                    hit.collider.gameObject.transform.parent.gameObject ==
                                     target.character.gameObject))
                                {
                                    Vector3 shotForwardFlat = direction;
                                    shotForwardFlat.y = 0f;
                                    shotForwardFlat.Normalize();
                                    Vector3 diff = target.character.transform.position - pos;
                                    diff.y = 0f;
                                    float angle = Vector3.Angle(shotForwardFlat, diff.normalized);
                                    float criticalAutoAimAngle = Mathf.Asin(Settings.Instance.playerSettings.newAutoAimCriticalRadius / diff.magnitude) *
                                                            Mathf.Rad2Deg;
                                    isCritical = angle < criticalAutoAimAngle;
                                }
                            }

                            if (isCritical)
                                damage *= attributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) *
                                          0.01f;
                            if (inAim) damage *= 1.5f;
                            float piercing =
                                attributes.GetCalculatedValue(AttributeType.ArmorPiercing) * 0.01f;

                            HitResult hitResult =
                                ProcessHit(hit, bulletEndPosition, direction, rotation, weaponId,
                                    damage, piercing, isCritical, out AvatarController victimAvatar);

                            if (hitResult != HitResult.Avatar)
                            {
                                PhysicMaterial pm = hit.collider.sharedMaterial;
                                // A lock-on miss makes up to 10 randomized tries toward the target
                                // so the tracer and impact land on an avatar sphere. ProcessHit is
                                // not called in these tries.
                                if (hitResult == HitResult.No && target != null)
                                {
                                    pm = null;
                                    int shotCounter = 0;
                                    Vector3 targetPos = target.character.transform.position;
                                    Vector3 origin = primaryWeapon.bulletSpawn.position + ShotDirection * 0.5f;

                                    while (shotCounter++ < 10)
                                    {
                                        float sphereRadius = Mathf.Max(Mathf.Clamp01((spread + recoilController.Recoil) / 30f) * 3f, 1.5f);
                                        Vector2 rndForSphere = UnityEngine.Random.insideUnitCircle * sphereRadius;
                                        Vector3 dir = (targetPos + new Vector3(rndForSphere.x, 0, rndForSphere.y) - ShotDirection * sphereRadius
                                            - origin).normalized;

                                        if (avatarManager.RaycastAvatarSphere(origin, dir, out RaycastHit hitAvatarSphere, out GameObject curAvatarSphere, range))
                                        {
                                            float damageToCur = 0f;
                                            if (!avatarManager.CheckHitAvatar(curAvatarSphere, id, weaponId, ref damageToCur, false,
                                                out _, false, false))
                                            {
                                                distanceTraveled = hitAvatarSphere.distance;
                                                tracerEnd = hitAvatarSphere.point;
                                                pm = hitAvatarSphere.collider.sharedMaterial;
                                                break;
                                            }
                                        }
                                    }
                                }

                                avatarManager.gameManager.GameAudioManager.PlayHitSound(pm == null ? null : pm.name, hit.point, false);
                                if (pm != null)
                                    effectManager.EmitFromPool(pm.name, tracerEnd,
                                        primaryWeapon.bulletSpawn.rotation);
                            }
                        }
                        else
                        {
                            tracerEnd = primaryWeapon.bulletSpawn.position + direction * 40;
                            if (target != null)
                            {
                                int shotCounter = 0;
                                var distance = (target.character.transform.position - character.transform.position).magnitude;
                                Vector3 targetPos = primaryWeapon.bulletSpawn.position + LookDirection * distance;
                                targetPos.y = target.character.transform.position.y - 0.35f;
                                Vector3 origin = primaryWeapon.bulletSpawn.position + ShotDirection * 0.5f;
                                while (shotCounter++ < 10)
                                {
                                    float sphereRadius = Mathf.Max(Mathf.Clamp01((spread + recoilController.Recoil) / 30f) * 3f, 1.5f);
                                    Vector2 rndForSphere = UnityEngine.Random.insideUnitCircle * sphereRadius;
                                    Vector3 dir = (targetPos + new Vector3(rndForSphere.x, 0, rndForSphere.y)
                                                    - origin).normalized;

                                    if (avatarManager.RaycastAvatarSphere(origin, dir, out RaycastHit hitAvatarSphere, out GameObject curAvatarSphere, range))
                                    {
                                        float damageToCur = 0f;
                                        if (!avatarManager.CheckHitAvatar(curAvatarSphere, id, weaponId, ref damageToCur, false,
                                            out _, false, false))
                                        {
                                            distanceTraveled = hitAvatarSphere.distance;
                                            tracerEnd = hitAvatarSphere.point;
                                            PhysicMaterial pm = hitAvatarSphere.collider.sharedMaterial;
                                            avatarManager.gameManager.GameAudioManager.PlayHitSound(pm == null ? null : pm.name, hit.point, false);
                                            if (pm != null)
                                                effectManager.EmitFromPool(pm.name, tracerEnd,
                                                    primaryWeapon.bulletSpawn.rotation);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        effectManager.Emit(primaryWeapon.tracerEffect, tracerStart, tracerEnd,
                                1, distanceTraveled);

                        recoilController.AddRecoil(attributes.GetCalculatedValue(AttributeType.WeaponRecoil));
                        if (!Visible && !isLocalAvatar)
                            avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Shot, character.transform.position, isLocalAvatar);
                    }

                    // Clips are spent only where ammo is counted. A full burst waits 60 divided by
                    // the fire rate; shots inside a burst use the burst fire rate.
                    if (isLocalAvatar ||
                        (IsBot && peerId == avatarManager.LocalAvatarId) ||
                        avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest)
                        --Clips[baseItem];
                    ++currentShot;
                    int burstLength = (int) attributes.GetCalculatedValue(AttributeType.WeaponBurstLength);
                    if (currentShot >= burstLength)
                    {
                        currentShot = 0;
                        nextShotTime = Time.time + 60f/attributes.GetCalculatedValue(AttributeType.WeaponFireRate);
                    }
                    else
                        nextShotTime = Time.time + 60f/attributes.GetCalculatedValue(AttributeType.WeaponBurstFireRate);
                }
            }
        }

        /// <summary>
        /// Only skill consumables count. The first AbilityHit passive decides: DeathMark records
        /// the victim, and any other action stops the search.
        /// </summary>
        public void DeathMark(int victimAvatarId, int weaponId)
        {
            ItemData itemData = Settings.Instance.itemSettings.GetItem(weaponId);
            if (itemData == null || itemData.slot != SlotType.Consumables || !((ConsumableItemData) itemData).Skill)
                return;
            for (int i = 0; i < passiveSkills.Count; i++)
            {
                ItemData itemData2 = Settings.Instance.itemSettings.Items[passiveSkills[i]].data;
                if (itemData2 is PassiveSkill skillData && skillData.condition == PassiveSkill.Condition.AbilityHit)
                {
                    if (skillData.action != PassiveSkill.Action.DeathMark)
                        break;
                    markedAvatars.Add(victimAvatarId);
                    return;
                }
            }
        }

        /// <summary>
        /// Sphere-casts with radius 1 and passes piercing 1 and critical true to ProcessHit, so the
        /// label shows full damage and critical effects. Tracers appear only for the Weapon hit
        /// type.
        /// </summary>
        public void Shoot(int weaponId, int damage, float range, Vector3 bulletSpawnPosition, HitType hitType)
        {
            Vector3 direction = ShotDirection;
            Vector3 tracerEnd;
            EffectManager effectManager = avatarManager.gameManager.EffectManager;
            if (isLocalAvatar)
                avatarManager.gameManager.CameraController.UpdateLastMoveTime();
            if (Physics.SphereCast(bulletSpawnPosition, 1f, direction, out RaycastHit hit, range, hitMask))
            {
                tracerEnd = hit.point;
                Vector3 bulletEndPosition = hit.point;
                Quaternion rotation = Quaternion.LookRotation(hit.normal);
                var hitResult = ProcessHit(hit, bulletEndPosition, direction, rotation, weaponId, damage, 1f, true, out _);
                PhysicMaterial pm = hit.collider.sharedMaterial;
                switch (hitType)
                {
                    case HitType.Weapon:
                        if (hitResult != HitResult.Avatar)
                            avatarManager.gameManager.GameAudioManager.PlayHitSound(pm == null ? null : pm.name, hit.point, false);
                        break;
                    case HitType.Bow:
                        avatarManager.gameManager.GameAudioManager.PlayHitSound("BowHit", hit.point, true);
                        break;
                }
            }
            else
                tracerEnd = bulletSpawnPosition + direction * 40;

            if (hitType == HitType.Weapon)
            {
                if (Visible || isLocalAvatar)
                {
                    float distance = hit.distance;
                    effectManager.Emit(EffectManager.EffectType.Tracer, bulletSpawnPosition, tracerEnd,
                        1,
                        distance);
                    effectManager.Emit(EffectManager.EffectType.TracerGlow,
                        bulletSpawnPosition - new Vector3(0f, 1.5f, 0f),
                        tracerEnd,
                        1, distance);
                }
            }
        }

        /// <summary>
        /// Adds colliders near the center that are within knife range and angle of the camera's
        /// horizontal direction, skipping duplicates. The shared buffer caps the count.
        /// </summary>
        private void SaveMeleeTargets()
        {
            int mask = hitMask & ~playerLayerMask;
            int colliderCount = Physics.OverlapSphereNonAlloc(character.center.position,
                Settings.Instance.playerSettings.maxKnifeDistance, PhysicsUtility.castColliderBuffer, mask);
            float maxKnifeDistance = Settings.Instance.playerSettings.maxKnifeDistance;
            maxKnifeDistance *= maxKnifeDistance;
            Vector3 meleeHitForward = avatarManager.gameManager.CameraController.DirectionHorizontal;
            meleeHitForward.y = 0f;
            meleeHitForward.Normalize();
            for (int i = 0; i < colliderCount; ++i)
            {
                Collider cl = PhysicsUtility.castColliderBuffer[i];
                if (!savedMeleeHitColliders.Contains(cl))
                {
                    Vector3 diff = cl.transform.position - character.transform.position;
                    if (diff.sqrMagnitude > maxKnifeDistance)
                        continue;
                    diff.y = 0.0f;
                    diff.Normalize();
                    if (Vector3.Angle(meleeHitForward, diff) > Settings.Instance.playerSettings.maxKnifeAngle)
                        continue;
                    savedMeleeHitColliders.Add(cl);
                }
            }
        }

        /// <summary>
        /// Refreshes targets, then rolls one critical for all of them. Each target is checked again
        /// for range and angle because it may have moved since the swing. Non-avatar colliders
        /// other than the avatar itself go to the mine manager. The list is emptied at the end.
        /// </summary>
        internal void ProcessMeleeHit()
        {
            SaveMeleeTargets();
            EffectManager effectManager = avatarManager.gameManager.EffectManager;
            float maxKnifeDistance = Settings.Instance.playerSettings.maxKnifeDistance;
            maxKnifeDistance *= maxKnifeDistance;
            Vector3 meleeHitForward = avatarManager.gameManager.CameraController.DirectionHorizontal;
            meleeHitForward.y = 0f;
            meleeHitForward.Normalize();

            float damage = attributes.GetCalculatedValue(AttributeType.WeaponBulletDamage);
            bool isCritical = attributes.GetCalculatedValue(AttributeType.CriticalDamageChance) * 0.01f >=
                              UnityEngine.Random.value;
            if (isCritical)
                damage *= attributes.GetCalculatedValue(AttributeType.CriticalDamageModifier) * 0.01f;

            foreach (Collider c in savedMeleeHitColliders)
            {
                if (c == null)
                    continue;
                Vector3 diff = c.transform.position - character.transform.position;
                if (diff.sqrMagnitude > maxKnifeDistance)
                    continue;
                diff.y = 0.0f;
                diff.Normalize();
                if (Vector3.Angle(meleeHitForward, diff) > Settings.Instance.playerSettings.maxKnifeAngle)
                    continue;
                if (avatarManager.CheckHitAvatar(c.gameObject, id,
                    Equipment.PeekItem(EquipmentSlotType.MeleeWeapon), ref damage, isCritical, out AvatarController target,
                    true, true))
                {
                    Vector3 bulletCorrectedPos = target.character.center.position;
                    Vector3 bulletCorrectedDir = character.center.transform.position - bulletCorrectedPos;
                    Quaternion hitRot = Quaternion.LookRotation(bulletCorrectedDir);
                    if (target.Visible || target.isLocalAvatar)
                    {
                        if (target.buffs[(int) BuffType.Shield].isActive)
                        {
                            bulletCorrectedPos += bulletCorrectedDir;
                            effectManager.Emit(EffectManager.EffectType.ShieldHit, bulletCorrectedPos, hitRot, 1);
                            effectManager.Emit(EffectManager.EffectType.ShieldHitGlow, bulletCorrectedPos, hitRot, 1);
                        }
                        else
                        {
                            effectManager.EmitFromPool("Meat", bulletCorrectedPos, hitRot);
                            if (isLocalAvatar || avatarManager.gameManager.gameMode ==
                                           GameManager.GameMode.BalanceTest)
                                effectManager.CreateDamageLabel(character.transform.position, c.transform.position, (int) damage, isCritical);
                        }
                    }
                }
                else if (c.gameObject != character.gameObject)
                    avatarManager.gameManager.mineManager.ProcessHit(c.gameObject, id, damage);
            }

            savedMeleeHitColliders.Clear();
        }

        /// <summary>
        /// A melee press starts a swing, gated by fire rate, and records the targets in reach at
        /// that moment.
        /// </summary>
        private void Melee()
        {
            int weaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
            LoadWeapon(weaponId);
            animator.SetWeaponType(Items.WeaponType.Machete);
            UpdateWeaponState();

            if ((Buttons & Buttons.Melee) != 0 && nextShotTime <= Time.time)
            {
                primaryWeapon.PlayShot();
                animator.PlayShot();
                savedMeleeHitColliders.Clear();
                SaveMeleeTargets();
                nextShotTime = Time.time + 60f / attributes.GetCalculatedValue(AttributeType.WeaponFireRate);
            }
        }

        private HitResult ProcessHit(RaycastHit hitInfo, Vector3 position, Vector3 direction, Quaternion rotation,
            int curWeapon, float damage, float piercing, bool isCritical, out AvatarController victimAvatar)
        {
            // Standing in any stealth zone adds the stealth damage bonus: 20 damage with a 50
            // percent bonus becomes 30.
            if (stealthAvatarZoneInfluence != 0)
            {
                damage += damage *
                          attributes.GetCalculatedValue(AttributeType.RelativeStealthDamageBonus) * 0.01f;
            }

            EffectManager effectManager = avatarManager.gameManager.EffectManager;
            if (avatarManager.CheckHitAvatar(hitInfo.collider.gameObject, id, curWeapon, ref damage, isCritical,
                out victimAvatar, false, true))
            {
                if (hitInfo.collider.gameObject.name == "BoundingSphere")
                {
                    effectManager.Emit(EffectManager.EffectType.ShieldHit, position, rotation,
                        1);
                    effectManager.Emit(EffectManager.EffectType.ShieldHitGlow,
                        position, rotation, 1);
                }
                else
                {
                    if(isCritical)
                        effectManager.EmitFromPool("Meat_crit", victimAvatar.character.center.transform.position,
                            Quaternion.LookRotation(-direction));
                    else
                        effectManager.EmitFromPool("Meat", victimAvatar.character.center.transform.position,
                            Quaternion.LookRotation(direction));

                    // For the label: the piercing part ignores armor, and the rest loses a flat
                    // armor amount. Example: 40 damage, piercing 0.25, armor 20 gives 10 + (30 -
                    // 20) = 20, plus any Injury amount.
                    float finalDamage = damage * piercing;
                    float damageLeft = damage - finalDamage;
                    int armor = victimAvatar.Armor;
                    if (damageLeft > armor)
                        finalDamage += damageLeft - armor;
                    BuffInfo injuryBuff = victimAvatar.GetBuffInfo(BuffType.Injury);
                    if (injuryBuff.isActive)
                        finalDamage += injuryBuff.amount;
                    
                    if (isLocalAvatar || avatarManager.gameManager.gameMode == GameManager.GameMode.BalanceTest)
                        effectManager.CreateDamageLabel(character.transform.position, position, (int) finalDamage, isCritical);
                    
                    if (victimAvatar.isLocalAvatar)
                        avatarManager.gameManager.CameraController.AimPunch(direction);
                }

                return HitResult.Avatar;
            }

            if (avatarManager.gameManager.VehicleManager.ProcessVehicleHit(hitInfo.collider.gameObject, id,
                (int) damage))
            {
                effectManager.Emit(EffectManager.EffectType.Dust, position, rotation, 4);
                effectManager.Emit(EffectManager.EffectType.Concrete, position, rotation, 5);
                return HitResult.Vehicle;
            }

            if (avatarManager.gameManager.mineManager.ProcessHit(hitInfo.collider.gameObject, id, damage))
            {
                effectManager.Emit(EffectManager.EffectType.Dust, position, rotation, 4);
                effectManager.Emit(EffectManager.EffectType.Concrete, position, rotation, 5);
                return HitResult.Mine;
            }

            return HitResult.No;
        }

        /// <summary>
        /// Pins the character to its seat transform every frame.
        /// </summary>
        private void UpdateInVehicle()
        {
            Transform seat = avatarManager.gameManager.VehicleManager.GetVehicle(VehicleId).GetSeat(VehicleSeatId)
                .transform;
            character.transform.position = seat.position;
            character.transform.rotation = seat.rotation;
        }

        internal void TryEnterInNearestVehicle()
        {
            Client.Game.Vehicle.Vehicle v = avatarManager.gameManager.VehicleManager.GetNearestVehicleInRange(
                character.transform.position, MaxVehicleEnterDistance);
            if (v == null)
                return;
            EnterInVehicle(v);
        }

        /// <summary>
        /// Throws unless the avatar is on foot. Seat 0 means any free seat, and avatarId 0 marks a
        /// seat as empty.
        /// </summary>
        internal void EnterInVehicle(Client.Game.Vehicle.Vehicle vehicle, int seatId = 0)
        {
            if (CurrentState != State.Foot)
                throw new Exception("EnterInVehicle allowed only in Foot state! Current state: " + CurrentState);

            if (vehicle.Destroyed)
                return;

            vehicle.headlights.SetActive(true);

            if (seatId == 0)
            {
                Client.Game.Vehicle.Vehicle.Seat freeSeat = vehicle.TryGetEmptySeat();
                if (freeSeat == null)
                    return;

                freeSeat.avatarId = id;
                VehicleSeatId = freeSeat.id;
            }
            else
            {
                Client.Game.Vehicle.Vehicle.Seat requiredSeat = vehicle.GetSeat(seatId);
                if (requiredSeat.avatarId == 0)
                {
                    requiredSeat.avatarId = id;
                    VehicleSeatId = seatId;
                }
                else
                {
                    // An occupant with a higher id keeps the seat; a lower or equal id is put out.
                    if (requiredSeat.avatarId > id)
                        return;
                    avatarManager.GetAvatar(requiredSeat.avatarId).LeaveFromVehicle();
                    requiredSeat.avatarId = id;
                    VehicleSeatId = seatId;
                }
            }

            CurrentState = State.InVehicle;
            VehicleId = vehicle.Id;
            ResetZonesInfluence();
            stealthAvatarZoneInvisibleIds.Clear(false);
            stealthAvatarZones.Clear(false);
        }

        /// <summary>
        /// Throws on the wrong state or a seat owned by someone else. In Tutorial mode leaving a
        /// vehicle kills the avatar; OnDeath does not call back here because the state is already
        /// Foot.
        /// </summary>
        internal void LeaveFromVehicle()
        {
            if (CurrentState != State.InVehicle)
                throw new Exception("LeaveFromVehicle allowed only in InVehicle state!");

            Client.Game.Vehicle.Vehicle v =
                avatarManager.gameManager.VehicleManager.GetVehicle(VehicleId);
            v.headlights.SetActive(false);

            Client.Game.Vehicle.Vehicle.Seat seat = v.GetSeat(VehicleSeatId);
            if (seat.avatarId != id)
                throw new Exception("Invalid player vehicle data!");

            characterController.enabled = true;
            seat.avatarId = 0;

            CurrentState = State.Foot;
            VehicleId = 0;
            VehicleSeatId = 0;

            character.transform.position = seat.exitTransform.position;
            WishDirection = seat.exitTransform.forward;
            
            if (avatarManager.gameManager.gameMode == GameManager.GameMode.Tutorial)
            {
                Health = 0;
                OnDeath(Vector3.zero);
            }
        }

        /// <summary>
        /// chosenConsumable must be set first. The start time comes from game time so it matches
        /// endTime.
        /// </summary>
        internal void UseConsumable(float endTime)
        {
            CurrentState = State.UsingConsumable;
            consumableUseStartTime = avatarManager.gameManager.GameTime;
            consumableUseEndTime = endTime;
            delayAfterUsage = false;
            consumableUsageIndex++;
            ConsumableItemData consumableData =
                Settings.Instance.itemSettings.Items[chosenConsumable].data as ConsumableItemData;
            if (consumableData.effect == ConsumableEffect.Damage || consumableData.effect == ConsumableEffect.Mine
                || consumableData.effect == ConsumableEffect.Turret || consumableData.effect == ConsumableEffect.Gush)
                attackConumablesUsed++;

            if (consumableData.usageAudioClip != null)
            {
                character.useConsumableAudioSource.clip = consumableData.usageAudioClip;
                character.useConsumableAudioSource.Play();
            }
        }

        /// <summary>
        /// Builds consumableAttributes from the item alone and swaps in the barrage weapon.
        /// </summary>
        internal void ApplyGush(int itemId, float endTime)
        {
            CurrentState = State.Gush;
            consumableInApply = itemId;
            consumableApplyEndTime = endTime;
            consumableAttributes.Clear();
            ItemData item = Settings.Instance.itemSettings.Items[itemId].data;
            consumableAttributes.AddModifiers(item);
            SetGushWeapon();
        }

        public Vector3 DashEndPosition { get; protected set; }

        /// <summary>
        /// The dash effect appears only when entering the dash while alive and drawn, and lasts for
        /// the remaining time.
        /// </summary>
        internal void Dash(float endTime, Vector3 endPosition)
        {
            dashEndTime = endTime;
            DashEndPosition = endPosition;
            bool isDrawn = (isLocalAvatar ? (invisible & ~(int) InvisibleFlags.Skill) : invisible) == 0;
            if (CurrentState != State.Dash && CurrentState != State.Dead && isDrawn)
                avatarManager.gameManager.EffectManager.CreateEffect("Dash", character.effectTransform,
                    endTime - avatarManager.gameManager.GameTime);
            CurrentState = State.Dash;
        }

        /// <summary>
        /// A repeat within 0.25 s of the current end time while already rolling only updates the
        /// end position.
        /// </summary>
        internal void Roll(float endTime, Vector3 endPosition)
        {
            DashEndPosition = endPosition;
            if (CurrentState == State.Roll && Mathf.Abs(dashEndTime - endTime) < 0.25f)
                return;
            dashEndTime = endTime;

            CurrentState = State.Roll;
        }

        /// <summary>
        /// The canopy is created once. Non-bots get their parachute texture unless the name starts
        /// with Default.
        /// </summary>
        internal void Parachute()
        {
            if (parachuteAnim == null)
            {
                GameObject parachute = UnityEngine.Object.Instantiate(
                    Resources.Load<GameObject>("Prefabs/parachute"), character.transform);

                String parachuteSkin = avatarManager.gameManager.GetClient(peerId).parachute;
                if (!IsBot && !string.IsNullOrEmpty(parachuteSkin) && !parachuteSkin.StartsWith("Default"))
                {
                    parachute.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture =
                        Resources.Load<Texture>("Textures/Parachutes/" + parachuteSkin);
                }

                parachute.transform.localPosition = Vector3.zero;
                parachute.SetActive(true);
                parachuteAnim = parachute.GetComponent<Animator>();
            }

            CurrentState = State.Parachute;
        }

        /// <summary>
        /// Returns to Knee or Foot and destroys the consumable and direction line objects.
        /// </summary>
        internal void StopUsingConsumable()
        {
            if (HasKneeStateBuff)
                CurrentState = State.Knee;
            else
                CurrentState = State.Foot;
            if (consumableObject != null)
            {
                UnityEngine.Object.Destroy(consumableObject);
                consumableObject = null;
            }

            if (consumableEnemyDirectionLine != null)
            {
                UnityEngine.Object.Destroy(consumableEnemyDirectionLine);
                consumableEnemyDirectionLine = null;
            }
        }

        /// <summary>
        /// Recoil updates in every state, but timed weapon states advance only on foot. A zero
        /// duration gives infinity, which Clamp01 turns into 1, so such a state ends on its first
        /// update.
        /// </summary>
        private void UpdateWeaponState()
        {
            if (weaponState != WeaponState.Reloading)
                primaryWeapon.StopReloadingStartSound();
            recoilController.Update();
            if (CurrentState != State.Foot)
                return;

            timeSinceWeaponStateStart += Time.deltaTime;
            float weaponStateTime;
            switch (CurWeaponState)
            {
                case WeaponState.Reloading:
                    weaponStateTime = attributes.GetCalculatedValue(AttributeType.WeaponReloadDuration);
                    break;
                case WeaponState.Preparation:
                    weaponStateTime = attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
                    break;
                case WeaponState.Disarmament:
                    weaponStateTime = attributes.GetCalculatedValue(AttributeType.WeaponDisarmamentTime);
                    break;
                case WeaponState.Ready:
                    weaponStateTime = 0.0f;
                    break;
                case WeaponState.SwitchDisarment:
                    weaponStateTime = attributes.GetCalculatedValue(AttributeType.WeaponDisarmamentTime);
                    break;
                case WeaponState.SwitchPreparation:
                    weaponStateTime = attributes.GetCalculatedValue(AttributeType.WeaponPreparationTime);
                    break;
                default:
                    return;
            }

            weaponStateProgress = Mathf.Clamp01(timeSinceWeaponStateStart / weaponStateTime);
            if (weaponStateProgress == 1.0f)
            {
                switch (CurWeaponState)
                {
                    case WeaponState.Ready:
                        break;
                    case WeaponState.Reloading:
                        ApplyReload();
                        break;
                    case WeaponState.Preparation:
                        CurWeaponState = WeaponState.Ready;
                        break;
                    case WeaponState.Disarmament:
                        CurWeaponState = WeaponState.NotReady;
                        break;
                    case WeaponState.SwitchDisarment:
                        ApplySwitch();
                        break;
                    case WeaponState.SwitchPreparation:
                        CurWeaponState = WeaponState.Ready;
                        break;
                }
            }
        }

        /// <summary>
        /// Adds one reload step capped at capacity and takes the step from the reserve. Reloading
        /// continues unless the clip is full, the reserve is below a step, or a target lock cancels
        /// it. Example: capacity 8, step 1 adds one round per period.
        /// </summary>
        private void ApplyReload()
        {
            int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            int baseItem = Settings.Instance.itemSettings.Items[weaponId].baseItem;
            int reloadStep = (int) attributes.GetCalculatedValue(AttributeType.ReloadAmmoAmount);
            int clipCapacity = (int) attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
            currentShot = 0;
            Clips[baseItem] = Mathf.Min(clipCapacity, Clips[baseItem] + reloadStep);
            primaryWeapon.PlayLoadBulletsSound();
            if (Inventory.ContainsKey(baseItem) && Inventory[baseItem] >= reloadStep)
                Inventory[baseItem] -= reloadStep;
            else
                Debug.LogWarning("no clips in inventory");
            if (Clips[baseItem] == clipCapacity || Inventory[baseItem] < reloadStep)
            {
                CurWeaponState = WeaponState.Ready;
                primaryWeapon.PlayReloadingFinished();
            }
            else if (TargetLocked)
                CancelReloadWeapon();
            else
            {
                weaponStateProgress = 0.0f;
                timeSinceWeaponStateStart = 0.0f;
            }
            if (InStealthMode)
            {
                avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
            }
        }

        private void ApplySwitch()
        {
            SwitchLogic();
            CurWeaponState = WeaponState.SwitchPreparation;
            if (InStealthMode)
            {
                avatarManager.gameManager.AudibilityManager.AddNoise(AudibilityManager.NoiseType.Stealth, character.transform.position, isLocalAvatar);
            }
        }

        /// <summary>
        /// Only the avatar whose peerId matches the local avatar id swaps weapons. Primary and
        /// secondary trade places, then attributes and the weapon are rebuilt.
        /// </summary>
        private void SwitchLogic()
        {
            if (avatarManager.LocalAvatarId != peerId)
                return;
            character.isPrimaryOnLeft = !character.isPrimaryOnLeft;
            int w1 = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            int w2 = Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
            if (w1 < 0 && w2 < 0)
                return;
            if (w2 < 0)
                Equipment.UnequipItem(EquipmentSlotType.PrimaryWeapon);
            else
                Equipment.EquipItem(w2, EquipmentSlotType.None);
            if (w1 >= 0)
                Equipment.EquipItem(w1, EquipmentSlotType.SecondaryWeapon);
            else
                Equipment.UnequipItem(EquipmentSlotType.SecondaryWeapon);
            CalculateAttributes();
            ResetWeapon();
        }

        /// <summary>
        /// A weapon that is not raised swaps at once; otherwise it is lowered first.
        /// </summary>
        private void StartSwitch()
        {
            if (CurWeaponState == WeaponState.NotReady)
            {
                ApplySwitch();
                return;
            }

            CurWeaponState = WeaponState.SwitchDisarment;
        }

        /// <summary>
        /// Kneeling lowers the weapon and finishing raises it. Sprinting lowers a ready weapon;
        /// otherwise a lowered weapon starts rising.
        /// </summary>
        private void UpdateReadinessStatus()
        {
            switch (CurrentState)
            {
                case State.Knee:
                    CurWeaponState = WeaponState.NotReady;
                    break;
                case State.Finishing:
                    CurWeaponState = WeaponState.Ready;
                    break;
                default:
                {
                    if (IsSprint)
                    {
                        if (CurWeaponState == WeaponState.Ready)
                            CurWeaponState = WeaponState.Disarmament;
                        return;
                    }

                    if (CurWeaponState == WeaponState.NotReady)
                        CurWeaponState = WeaponState.Preparation;
                    break;
                }
            }
        }

        /// <summary>
        /// Each of these three helpers covers the character, both held weapons and both back
        /// weapons. The back weapons pass Unity's object null check first.
        /// </summary>
        private void MakeCharacterTransparent()
        {
            TransparencyManager.MakeTransparent(character.materials);
            TransparencyManager.MakeTransparent(primaryWeapon.materials);
            if (secondaryWeapon != null)
                TransparencyManager.MakeTransparent(secondaryWeapon.materials);
            Weapon weaponOnBackLeft = character.WeaponOnBackLeft;
            if (weaponOnBackLeft)
                TransparencyManager.MakeTransparent(weaponOnBackLeft.materials);
            Weapon weaponOnBackRight = character.WeaponOnBackRight;
            if ((bool) weaponOnBackRight)
                TransparencyManager.MakeTransparent(weaponOnBackRight.materials);
        }

        private void SetCharacterOpacity(float opacity)
        {
            TransparencyManager.SetOpacity(character.materials, opacity);
            TransparencyManager.SetOpacity(primaryWeapon.materials, opacity);
            if (secondaryWeapon != null)
                TransparencyManager.SetOpacity(secondaryWeapon.materials, opacity);
            Weapon weaponOnBackLeft = character.WeaponOnBackLeft;
            if (weaponOnBackLeft)
                TransparencyManager.SetOpacity(weaponOnBackLeft.materials, opacity);
            Weapon weaponOnBackRight = character.WeaponOnBackRight;
            if ((bool) weaponOnBackRight)
                TransparencyManager.SetOpacity(weaponOnBackRight.materials, opacity);
        }

        private void MakeCharacterOpaque()
        {
            TransparencyManager.MakeOpaque(character.materials);
            TransparencyManager.MakeOpaque(primaryWeapon.materials);
            if (secondaryWeapon != null)
                TransparencyManager.MakeOpaque(secondaryWeapon.materials);
            Weapon weaponOnBackLeft = character.WeaponOnBackLeft;
            if (weaponOnBackLeft)
                TransparencyManager.MakeOpaque(weaponOnBackLeft.materials);
            Weapon weaponOnBackRight = character.WeaponOnBackRight;
            if ((bool) weaponOnBackRight)
                TransparencyManager.MakeOpaque(weaponOnBackRight.materials);
        }

        internal bool HasItem(int item)
        {
            return Inventory.TryGetValue(item, out int quantity) && quantity > 0;
        }

        /// <summary>
        /// Chooses the primary weapon, or melee if there is none. It uses the universal animation
        /// when the victim has no room, sends the agent to the start point at five times the speed
        /// as acceleration, ignores collision with the victim, prepares the victim and sets the
        /// state last.
        /// </summary>
        public void FinishingKiller(AvatarController opponent)
        {
            if (opponent == null || opponent.character == null)
            {
                Debug.LogError(opponent == null ? "Finishing opponent == null" : "Finishing opponent.character == null");
                return;
            }

            int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            if (weaponId < 0)
                weaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
            WeaponItemData weaponData = Settings.Instance.itemSettings.GetItem(weaponId) as WeaponItemData;
            if (weaponData == null)
                Debug.LogError("Weapon = null, id: " + weaponId);
            FinishingAnimWeapon weaponType = weaponData.finishingWeaponType;
            finishingStateInfo.inited = true;
            finishingStateInfo.isKiller = true;
            finishingStateInfo.isTargetPosition = false;
            finishingStateInfo.opponent = opponent;
            finishingStateInfo.weaponType = weaponType;
            finishingStateInfo.animStarted = false;
            finishingStateInfo.universalAnim = !CheckHasPlaceForFinishing(opponent);

            Settings.FinishingAnimParams finishingAnimParams = finishingStateInfo.universalAnim
                ? Settings.Instance.finishingAnimParams.GetUniversalAnimParams(0)
                : Settings.Instance.finishingAnimParams.GetParams(CharacterType, weaponType, 0);
            finishingAnimParams.GetStartPosition(character.transform, opponent.character.transform,
                out finishingStateInfo.targetPosition, out finishingStateInfo.targetRotation);
            finishingStateInfo.cameraAngle = finishingAnimParams.cameraAngle;
            finishingStateInfo.animLength = finishingAnimParams.animLength;
            navMeshAgent.enabled = true;
            navMeshAgent.speed = GetModifiedVelocityAttribute();
            navMeshAgent.acceleration = navMeshAgent.speed * 5f;
            navMeshAgent.SetDestination(finishingStateInfo.targetPosition);

            Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, true);
            opponent.PrepareFinishingVictim(this, weaponType);
            CurrentState = State.Finishing;
        }

        /// <summary>
        /// The victim waits in place. Its agent no longer moves the transform, and the agent stays
        /// on only if the animation keeps collisions.
        /// </summary>
        public void PrepareFinishingVictim(AvatarController killer, FinishingAnimWeapon weaponType)
        {
            bool hasPlace = CheckHasPlaceForFinishing(this);
            Settings.FinishingAnimParams finishingAnimParams = hasPlace
                ? Settings.Instance.finishingAnimParams.GetParams(killer.CharacterType, weaponType, 0)
                : Settings.Instance.finishingAnimParams.GetUniversalAnimParams(0);
            finishingStateInfo.inited = false;
            finishingStateInfo.isKiller = false;
            finishingStateInfo.isTargetPosition = true;
            finishingStateInfo.weaponType = weaponType;
            finishingStateInfo.animStarted = false;
            finishingStateInfo.opponent = killer;
            finishingStateInfo.universalAnim = !hasPlace;
            finishingStateInfo.animLength = finishingAnimParams.animLength;
            Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, true);
            navMeshAgent.enabled = finishingAnimParams.collisionEnabled;
            navMeshAgent.updatePosition = false;
            CurrentState = State.Finishing;
        }

        internal void UpdateSkillHitData(int data)
        {
            if (data != skillHitData)
            {
                skillHitData = data;
                for (int i = 0; i < passiveSkills.Count; i++)
                {
                    ItemData itemData2 = Settings.Instance.itemSettings.Items[passiveSkills[i]].data;
                    if (itemData2 is PassiveSkill skillData && skillData.condition == PassiveSkill.Condition.AbilityHit)
                        AddLocalBuff(skillData.localBuffType);
                }
            }
        }

        internal bool HasKneeStateBuff => buffs[(int) BuffType.KneeStateRegen] != null &&
                                          buffs[(int) BuffType.KneeStateRegen].isActive;

        internal int FinishingOpponentId => CurrentState != State.Finishing
            ? -1
            : finishingStateInfo.opponent.id;

        /// <summary>
        /// Does nothing outside Finishing. It restores control and collision, reloads the killer's
        /// weapon and resets all finishing data.
        /// </summary>
        internal void CancelFinishing()
        {
            if (currentState != State.Finishing || character == null)
                return;
            animator.ApplyRootMotion = false;
            CurrentState = HasKneeStateBuff ? State.Knee : State.Foot;
            WishDirection = character.transform.forward;
            CanFinishEnemy = null;
            WeaponVisible = true;
            if (finishingStateInfo.opponent != null && finishingStateInfo.opponent.characterController != null)
            {
                Physics.IgnoreCollision(characterController, finishingStateInfo.opponent.characterController, false);
            }
            if (finishingStateInfo.isKiller)
                LoadCurrentWeapon();
            navMeshAgent.updatePosition = true;
            finishingStateInfo = new FinishingStateInfo();
        }

        /// <summary>
        /// Checks a flat 4 by 4 m box at 0.3 m above the victim against the Default layer; any
        /// overlap means there is no room.
        /// </summary>
        private bool CheckHasPlaceForFinishing(AvatarController victim)
        {
            if (victim == null || victim.character == null)
            {
                return false;
            }
            int mask = LayerMask.GetMask("Default");
            Vector3 center = victim.character.transform.position + Vector3.up * 0.3f;
            Vector3 halfExtents = new Vector3(2.0f, 0f, 2.0f);
            Quaternion orientation = Quaternion.Euler(Vector3.zero);
            bool isHit = Physics.CheckBox(center, halfExtents, orientation, mask);
            return !isHit;
        }

        private int LoadCurrentWeapon()
        {
            int primaryWeaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            int meleeWeaponId = Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
            if (IsMeleeHit || primaryWeaponId < 0)
            {
                LoadWeapon(meleeWeaponId);
                return meleeWeaponId;
            }
            LoadWeapon(primaryWeaponId);
            return primaryWeaponId;
        }

        internal void SetSprintForRemoteAvatar(bool value)
        {
            if (isLocalAvatar)
            {
                throw new InvalidOperationException("Could not set sprint state: avatar is local!");
            }
            IsSprint = value;
        }

        /// <summary>
        /// Eye height is 1.75 standing, 1.15 crouched and 1.4 in a vehicle; other states use the
        /// character center's height.
        /// </summary>
        internal float EyeHeight
        {
            get
            {
                if (CurrentState == State.Foot)
                    return FootState == FootState.Normal ? 1.75f : 1.15f;
                return CurrentState == State.InVehicle ? 1.4f : character.center.localPosition.y;
            }
        }

        internal bool HasRangeWeapon => Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) > -1 ||
                                        Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) > -1;

        internal bool HasAmmo =>
            GetHasAmmo(Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon)) ||
            GetHasAmmo(Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon));

        /// <summary>
        /// Needs rounds in the clip or more than one reserve round.
        /// </summary>
        private bool GetHasAmmo(int weaponId)
        {
            if (weaponId < 0)
                return false;
            int baseItem = Settings.Instance.itemSettings.Items[weaponId].baseItem;
            return baseItem > -1 && ((Clips.ContainsKey(baseItem) && Clips[baseItem] > 0) ||
                                     Inventory.ContainsKey(baseItem) && Inventory[baseItem] > 1);
        }

        /// <summary>
        /// The Seat button or any stealth zone makes the avatar crouch, except when kneeling or
        /// sprinting.
        /// </summary>
        internal FootState FootState => ((Buttons & Buttons.Seat) != 0 ||
                                         stealthAvatarZoneInfluence != 0)
                                        && CurrentState != State.Knee && !IsSprint
            ? FootState.Crouch
            : FootState.Normal;

        internal bool HasBulletsInClip
        {
            get
            {
                int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                if (weaponId < 0)
                    return false;
                int baseItem = Settings.Instance.itemSettings.Items[weaponId].baseItem;
                return Clips.ContainsKey(baseItem) && Clips[baseItem] > 0;
            }
        }

        /// <summary>
        /// The primary slot must hold a weapon, because its id indexes the item table. Reload needs
        /// reserve at least one reload step.
        /// </summary>
        internal bool CanReload
        {
            get
            {
                int weaponId = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                int baseItem = Settings.Instance.itemSettings.Items[weaponId].baseItem;
                float calculatedValue = attributes.GetCalculatedValue(AttributeType.ReloadAmmoAmount);
                return Inventory.ContainsKey(baseItem) &&
                       Inventory[baseItem] >= calculatedValue;
            }
        }

        internal bool Hidden => stealthAvatarZoneInvisibleIds.Count > 0 && InStealthMode;
        private float weaponStateProgress = 1.0f;

        /// <summary>
        /// Assigning the same state does nothing, so the state timer is not restarted.
        /// </summary>
        public WeaponState CurWeaponState
        {
            set
            {
                if (value == weaponState)
                    return;
                animator.WeaponState = value;
                weaponState = value;
                timeSinceWeaponStateStart = 0.0f;
            }
            get => weaponState;
        }

        /// <summary>
        /// While reloading, reports how full the clip is: (clip - clip % step + progress * step) /
        /// capacity. Example: capacity 8, step 1, 3 rounds, progress 0.5 gives 0.4375.
        /// </summary>
        public float WeaponStateProgress
        {
            get
            {
                if (weaponState != WeaponState.Reloading)
                    return weaponStateProgress;
                int key = Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                // The lookup key is the primary weapon's base item, as Clips is keyed. When Clips has
                // no entry for it, progress is reported as complete.
                if (key >= 0) key = Settings.Instance.itemSettings.Items[key].baseItem;
                if (!Clips.ContainsKey(key))
                    return 1f;
                int clip = (int) attributes.GetCalculatedValue(AttributeType.WeaponAmmoInClip);
                int reloadStep = (int) attributes.GetCalculatedValue(AttributeType.ReloadAmmoAmount);
                float oneShotLength = clip == 0 ? 1f : 1.0f / clip;
                int modulo = Clips[key] % reloadStep;
                return (Clips[key] - modulo + weaponStateProgress * reloadStep) * oneShotLength;
            }
        }

        public AvatarController LastKiller
        {
            set; get;
        }
        public AvatarController CanFinishEnemy
        {
            set; get;
        }
        public CharacterType CharacterType { get; private set; }

        /// <summary>
        /// Looks modifiers up by the base item of the given id; a negative id gives false.
        /// </summary>
        public bool GetItemModifier(int itemId, out ItemModifier itemModifier)
        {
            if (itemId < 0)
            {
                itemModifier = null;
                return false;
            }
            int baseItem = Settings.Instance.itemSettings.Items[itemId].baseItem;

            return Modifiers.TryGetValue(baseItem, out itemModifier);
        }
    }
}
