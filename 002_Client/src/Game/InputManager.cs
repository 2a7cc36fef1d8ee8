/*
 * Turns the player's touch, joystick, mouse and keyboard input into actions for the local avatar
 * each frame. It drives movement, the Fire, Melee and Seat button flags, auto-aim, camera
 * rotation, consumable aiming and vehicle controls. Update runs the whole pipeline. It exits early
 * without a local avatar, advances timers, derives the weapon and knife flags, then picks Move,
 * AutoAim, Consumable or Vehicle by the avatar's state, handles rolling, and finishes with
 * RotateCamera. AutoAim runs before RotateCamera within the same Update, and RotateCamera reads
 * targetLocked, rightPadPressed, aimAngle and aimFactor from it. Consumable aiming keeps
 * consumableTrajectory, consumableAimed and alpha across frames while a consumables handler is
 * held, and clears them when it is released. The constructor builds hidden zone, circle,
 * rocket-zone and trajectory indicators from Resources prefabs, and consumable aiming shows and
 * moves them.
 */
using System;
using System.Collections.Generic;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.HUD;
using Client.Game.Items;
using Client.Game.Vehicle;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

namespace Client.Game
{
    /// <summary>
    /// Holds all per-frame input state for the local avatar. The constructor reads HUD widgets, the
    /// main camera and Resources prefabs, so those must exist when the GameManager is passed in.
    /// </summary>
    internal class InputManager
    {
        /// <summary>
        /// When set from outside, isWeaponReady stays false, so the Fire flag can only come from
        /// the manual-aim branch of the fire condition.
        /// </summary>
        internal bool disableAttack;
        /// <summary>
        /// When set, Move passes a zero direction to CalculateVelocityByInput, but the sprint state
        /// machine still runs.
        /// </summary>
        internal bool disableVelocityByInput;
        /// <summary>
        /// When set, RotateCamera returns before reading any input, so auto-aim does not turn the
        /// camera either.
        /// </summary>
        internal bool disableCameraRotate;
        private const int VehicleTargetIdOffset = 10000000;
        /// <summary>
        /// Rebuilt every Update from the camera's right vector, so movement stays camera-relative
        /// even when the camera pitches.
        /// </summary>
        private Vector3 forward;
        private Vector3 right;
        private readonly GameManager gameManager;
        private readonly Joystick moveJoystick;
        private readonly SteerJoystick steerJoystick;
        private readonly Consumables consumables;
        private readonly ExtendedButton brakeButton;
        private readonly ExtendedButton throttleButton;
        private readonly Transform cameraTransform;
        private Vector3 bestAimDirection;
        /// <summary>
        /// AutoAim recomputes this from scratch on each call. Update also clears it whenever the
        /// avatar is not on foot holding a Shoot weapon, so a stale lock cannot keep the shot
        /// progress rising.
        /// </summary>
        private bool targetLocked;
        /// <summary>
        /// Holds the TargetId at the last shot. It drops back to -1 once targetTimer passes 5
        /// seconds without a shot.
        /// </summary>
        private int lastTargetId = -1;
        /// <summary>
        /// The stick direction from the previous AimStraight frame. It filters BestTarget toward
        /// what the player was pointing at and scales lockWeight down on sharp turns.
        /// </summary>
        private Vector3 inputDirection;
        private bool input;
        private readonly GameObject vehicleButtonObject;
        /// <summary>
        /// Its alpha shows the sprint toggle state: 1 when toggled, 0.5 otherwise.
        /// </summary>
        private CanvasGroup sprintButtonGroup;
        private bool isSprintToggled;

        /// <summary>
        /// Used only by the vehicle line-of-sight ray in BestTarget and BestTargetWithoutCam, so a
        /// vehicle counts as visible only if the first Default or VehicleBody collider hit belongs
        /// to it.
        /// </summary>
        private readonly int aimVehicleLayerMask;

        private bool moveJoystickPressedLastFrame;

        /// <summary>
        /// Seconds since AutoAim last locked something. AutoAim resets it to 0 on each lock, and
        /// Update adds deltaTime at the end of the frame.
        /// </summary>
        private float softLockTime;

        /// <summary>
        /// The impact-area marker. Its material is tinted with alpha while aiming.
        /// </summary>
        private readonly Transform zone;
        private readonly Material zoneMaterial;

        /// <summary>
        /// Draws the sampled parabola in points for projectile Point consumables.
        /// </summary>
        private readonly LineRenderer trajectory;
        private readonly List<Vector3> points;

        /// <summary>
        /// The reach-limit ring. Its active state is what IsConsumableAimMode reports.
        /// </summary>
        private readonly Transform limitCircle;
        private readonly Material circleMaterial;

        /// <summary>
        /// The direction marker for Direction-target consumables. It is placed at the avatar's feet
        /// and rotated along consumableTrajectory.direction.
        /// </summary>
        private readonly Transform rocketZone;
        private readonly Material rocketZoneMaterial;

        /// <summary>
        /// The shot being aimed, written field by field by CalculatePorabolicTrajectory and
        /// AimStraight, and handed to grenadeManager.Launch on release. It persists between frames
        /// so a released handler can reuse the last aim.
        /// </summary>
        private GrenadeManager.Trajectory consumableTrajectory;
        /// <summary>
        /// The throw distance the player adjusts by dragging vertically. It is clamped between 0.1
        /// and the item's ReachDistance.
        /// </summary>
        private float initialConsumableDistance;
        /// <summary>
        /// Set from outside. The next CalculatePorabolicTrajectory copies its distance into
        /// initialConsumableDistance and clears the flag, so dragging starts from the distance last
        /// drawn.
        /// </summary>
        internal bool setInitialConsumableDistanceFlag;

        /// <summary>
        /// True only while a local avatar exists, it is not in the Knee state, and softLockTime is
        /// below the avatar's SoftLockDuration attribute. For example, with a duration of 0.5 this
        /// stays true for half a second after AutoAim last locked a target.
        /// </summary>
        private bool SoftLockEnabled
        {
            get
            {
                AvatarController avatar = gameManager.AvatarManager.LocalAvatar;
                if (avatar == null)
                {
                    return false;
                }

                return avatar.CurrentState != AvatarController.State.Knee &&
                       softLockTime < avatar.attributes.GetCalculatedValue(AttributeType.SoftLockDuration);
            }
        }

        /// <summary>
        /// Everything except the listed vehicle, player, item and helper layers. Trajectory and
        /// placement casts therefore stop on world geometry and pass through characters and
        /// pickups.
        /// </summary>
        private readonly int trajectoryLayerMask;

        /// <summary>
        /// Only the Point branch of Consumable activates the limit circle, and every release or
        /// cancel path hides it again.
        /// </summary>
        internal bool IsConsumableAimMode => limitCircle.gameObject.activeSelf;

        /// <summary>
        /// The material lookups use Renderer.material, which gives each indicator its own material
        /// instance. SetColor on zoneMaterial therefore tints only this zone.
        /// </summary>
        internal InputManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
            trajectoryLayerMask = ~LayerMask.GetMask("Vehicle", "VehicleBody", "Ignore Raycast", "Bounding", "Shield", "Item",
                "Player", "PlayerHitCollider");
            // Gives the trajectory a non-zero direction before any aiming has written one.
            consumableTrajectory.direction = Vector3.forward;
            aimVehicleLayerMask = LayerMask.GetMask("Default", "VehicleBody");
            moveJoystick = gameManager.HUD.moveJoystick;
            steerJoystick = gameManager.HUD.steerJoystick;
            brakeButton = gameManager.HUD.brakeButton;
            throttleButton = gameManager.HUD.throttleButton;
            // The sprint toggle is looked up by path under the HUD canvas and starts hidden.
            sprintButtonGroup = gameManager.HUD.canvas.transform.Find("Buttons/SprintToggle").GetComponent<CanvasGroup>();
            sprintButtonGroup.gameObject.SetActive(false);
            vehicleButtonObject = gameManager.HUD.canvas.transform.Find("VehicleButton").gameObject;
            // The vehicle button's click is wired once here, and VehicleButtonPressed chooses
            // enter or leave from the avatar's state at click time.
            vehicleButtonObject.GetComponent<Button>().onClick.AddListener(VehicleButtonPressed);
            cameraTransform = Camera.main.transform;
            consumables = gameManager.HUD.consumables;
            Transform original = Resources.Load<Transform>("Prefabs/Zone");
            zone = UnityEngine.Object.Instantiate(original);
            zone.gameObject.SetActive(false);
            original = Resources.Load<Transform>("Prefabs/RocketZone");
            rocketZone = UnityEngine.Object.Instantiate(original);
            rocketZone.gameObject.SetActive(false);
            original = Resources.Load<Transform>("Prefabs/Circle");
            limitCircle = UnityEngine.Object.Instantiate(original);
            limitCircle.gameObject.SetActive(false);
            zoneMaterial = zone.GetComponent<MeshRenderer>().material;
            circleMaterial = limitCircle.Find("model").GetComponent<MeshRenderer>().material;
            rocketZoneMaterial = rocketZone.Find("model").GetComponent<MeshRenderer>().material;
            LineRenderer originalTrajectory = Resources.Load<LineRenderer>("Prefabs/Trajectory");
            trajectory = UnityEngine.Object.Instantiate(originalTrajectory);
            trajectory.gameObject.SetActive(false);
            points = new List<Vector3>();
        }

        /// <summary>
        /// Both values come from AutoAim: a lock exists and the locked angle is inside the shoot
        /// cone.
        /// </summary>
        private bool IsShootEnabled()
        {
            return targetLocked && rightPadPressed;
        }

        /// <summary>
        /// Runs the whole input pipeline for one frame. It uses Time.deltaTime and GetKeyDown, so
        /// it must be called exactly once per rendered frame.
        /// </summary>
        internal void Update()
        {
            AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
            // With no local avatar nothing else runs, including the timers and camera rotation.
            if (localAvatar == null)
            {
                return;
            }

            // Firing resets targetTimer to 0, so this only triggers after 5 seconds without a
            // shot.
            targetTimer += Time.deltaTime;
            if (targetTimer > 5)
            {
                lastTargetId = -1;
                targetTimer = 0;
            }

            // Cancels a sprint that started by sliding the move joystick onto the sprint button.
            // This happens once the last press point leaves the button and sits below it on
            // screen.
            if (sprintActivateViaButtonHover &&
                !gameManager.HUD.sprintButton.IsPointInRectangle(gameManager.HUD.moveJoystick.LastPressPos) &&
                gameManager.HUD.sprintButton.transform.position.y > gameManager.HUD.moveJoystick.LastPressPos.y)
            {
                sprintLocked = 0;
            }

            // Sprint can only stay latched on foot. Entering any other state drops the lock to 0.
            if (localAvatar.CurrentState != AvatarController.State.Foot)
            {
                sprintLocked = 0;
            }

            if (gameManager.HUD.sprintButton.Pressed)
            {
                localAvatar.Buttons &= ~Buttons.Seat;
            }

            // Starting to shoot cancels a latched sprint.
            if (sprintLocked > 0 && gameManager.HUD.shootJoystick.Pressed)
            {
                sprintLocked = 0;
            }

            // Dialogs, the settings screen or disableAttack keep the weapon from counting as
            // ready.
            bool isWeaponReady = false;
            if (!disableAttack && !gameManager.HUD.DialogIsVisible && !gameManager.HUD.settings.IsActive)
            {
                // A weapon is ready when the clip has bullets and the avatar is either pressing
                // the shoot joystick or not sprinting. Sprinting alone therefore blocks auto-fire
                // but not manual aim fire.
                isWeaponReady = localAvatar.HasBulletsInClip && (gameManager.HUD.shootJoystick.Pressed || !localAvatar.IsSprint);
            }

            // Manual aim needs something in the primary weapon slot. A negative PeekItem result is
            // treated as empty, and the shoot joystick is then reset.
            if (localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) >= 0)
            {
                localAvatar.inAim = gameManager.HUD.shootJoystick.Pressed;
            }
            else
            {
                localAvatar.inAim = false;
                gameManager.HUD.shootJoystick.Reset(true);
            }

            // Edge detection for the knife button. KnifeButtonPressed fires once per press, after
            // a hard press of at least 0.01 s that was not dropped, and the toggle stays on until
            // the button is released.
            if (knifeButtonToggle)
            {
                if (!gameManager.HUD.knifeButton.IsPressed)
                {
                    knifeButtonToggle = false;
                }
            }
            else
            {
                if (gameManager.HUD.knifeButton.HardPressTime >= 0.01f &&
                    !gameManager.HUD.knifeButton.HardPressDropped)
                {
                    gameManager.KnifeButtonPressed();
                    knifeButtonToggle = true;
                }
            }

            // Melee is held for as long as the knife toggle is on. The melee branch in the Foot
            // case may also set it later in the frame.
            if (knifeButtonToggle)
            {
                localAvatar.Buttons |= Buttons.Melee;
            }
            else
            {
                localAvatar.Buttons &= ~Buttons.Melee;
            }

            // Seat follows manual aim every frame. Move clears it again while a sprint is latched.
            if (localAvatar.inAim)
            {
                localAvatar.Buttons |= Buttons.Seat;
            }
            else
            {
                localAvatar.Buttons &= ~Buttons.Seat;
            }

            // toShotTimeProgress drives the lock-on shot delay. It is zeroed during manual aim,
            // rises while locked and falls otherwise. targetLocked here is the value AutoAim left
            // in the previous frame.
            if (localAvatar.inAim || gameManager.HUD.weaponAimMode)
            {
                toShotTimeProgress = 0f;
            }
            else if (targetLocked)
            {
                // The progress rises at 1/WeaponToShotTime per second. For example, 0.5 s at 60
                // fps adds about 0.033 per frame and reaches 1 after 30 frames. A zero time makes
                // the shot immediate.
                float toShotTime =
                    localAvatar.attributes.GetCalculatedValue(AttributeType.WeaponToShotTime);
                if (toShotTime == 0f)
                {
                    toShotTimeProgress = 1;
                }
                else
                {
                    toShotTimeProgress += Time.deltaTime / toShotTime;
                    if (toShotTimeProgress > 1)
                    {
                        toShotTimeProgress = 1;
                    }
                }
            }
            else
            {
                // The progress decays at 1/WeaponFromShotTime per second once the lock is lost. A
                // zero time drops it straight to 0.
                float fromShotTime =
                    localAvatar.attributes.GetCalculatedValue(AttributeType.WeaponFromShotTime);
                if (fromShotTime == 0f)
                {
                    toShotTimeProgress = 0;
                }
                else
                {
                    toShotTimeProgress -= Time.deltaTime / fromShotTime;
                    if (toShotTimeProgress < 0f)
                    {
                        toShotTimeProgress = 0f;
                    }
                }
            }

            // The bar only shows while the progress is strictly between 0 and 1 and the weapon is
            // Ready. At 1 the fire condition takes over.
            bool isProgressBarVisible = toShotTimeProgress > 0 && toShotTimeProgress < 1 &&
                        localAvatar.CurWeaponState == AvatarController.WeaponState.Ready;
            gameManager.HUD.shotProgressIndicator.Enabled = isProgressBarVisible;
            if (isProgressBarVisible)
            {
                // The bar sits over the locked target's head, or over the player's own center when
                // TargetId matches no avatar.
                AvatarController target = gameManager.AvatarManager.GetAvatar(localAvatar.TargetId);
                var position =
                    target != null
                        ? target.character.head.position
                        : localAvatar.character.center.position;
                // Screen pixels are divided by the canvas scale factor to get canvas units. The
                // int cast snaps the bar to whole units.
                var point = Camera.main.WorldToScreenPoint(position) / gameManager.HUD.canvas.scaleFactor;
                gameManager.HUD.shotProgressIndicator.SetAnchoredPosition(
                    new Vector2((int)point.x, (int)point.y));
                gameManager.HUD.shotProgressIndicator.SetProgress(toShotTimeProgress);
            }

            // AutoShot runs before the state switch so autoShotTimeProgress is current when the
            // fire condition reads it.
            AutoShot();

            // While T is held, the local character is moved onto every non-local, non-bot avatar
            // with id below 100. The last one in iteration order is where it ends up.
            if (Input.GetKey(KeyCode.T))
            {
                foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
                {
                    if (!avatar.isLocalAvatar && !avatar.IsBot && avatar.id < 100)
                    {
                        localAvatar.character.transform.position = avatar.character.transform.position;
                    }
                }
            }

            // Y moves the local character to the object named CoverPoint found in the scene.
            if (Input.GetKeyDown(KeyCode.Y))
            {
                localAvatar.character.transform.position = GameObject.Find("CoverPoint").transform.position;
            }

            // The lock only applies to a Shoot weapon on foot, so it is dropped for consumables,
            // vehicles and every other state.
            if (localAvatar.CurWeaponType != AvatarController.WeaponType.Shoot || localAvatar.CurrentState != AvatarController.State.Foot)
            {
                targetLocked = false;
            }


            // During stamina restore the frame ends here, which skips movement, rolling, camera
            // rotation and the softLockTime and joystick bookkeeping below.
            if (localAvatar.CurrentState == AvatarController.State.StaminaRestore)
            {
                vehicleButtonObject.SetActive(false);
                return;
            }

            // The sprint toggle button flips the move joystick's toggled mode. Switching it off
            // resets the joystick so it does not stay deflected.
            if (CrossPlatformInputManager.GetButtonDown("SprintToggle"))
            {
                isSprintToggled = !isSprintToggled;
                moveJoystick.isToggled = isSprintToggled;
                if (!isSprintToggled)
                {
                    moveJoystick.Reset(false);
                }
            }




            sprintButtonGroup.alpha = isSprintToggled ? 1f : 0.5f;
            right = cameraTransform.right;
            // This rotates right by 90 degrees in the horizontal plane. For example, right (1,0,0)
            // gives forward (0,0,1), and camera pitch never leaks into movement.
            forward = new Vector3(-right.z, 0, right.x);
            // aimAngle is zeroed every frame so RotateCamera only applies an auto-aim pull in
            // frames where AutoAim ran and found a lock.
            aimAngle = 0;

            switch (gameManager.AvatarManager.LocalAvatar.CurrentState)
            {
                case AvatarController.State.Foot:
                {
                    Move();
                    switch (gameManager.AvatarManager.LocalAvatar.CurWeaponType)
                    {
                        case AvatarController.WeaponType.Shoot:
                            // rightPadPressed is cleared first because AutoAim only sets it when
                            // it finds a target inside the shoot cone.
                            rightPadPressed = false;
                            if (!localAvatar.inAim)
                            {
                                AutoAim();
                            }
                            else
                            {
                                AutoAim();
                                // In manual aim the avatar faces the camera direction and aims 5
                                // units ahead of its center, replacing what AutoAim chose.
                                gameManager.AvatarManager.LocalAvatar.WishDirection =
                                    gameManager.CameraController.DirectionHorizontal;
                                gameManager.AvatarManager.LocalAvatar.TargetPosition =
                                    gameManager.CameraController.DirectionHorizontal * 5 +
                                    gameManager.AvatarManager.LocalAvatar.character.center.position;
                            }

                            // Only the out value is used here: a kneeling or knee-buffed enemy
                            // within knife range. With such an enemy, either a right-half touch or
                            // the shoot joystick turns the attack into Melee, and the break skips
                            // the fire logic.
                            IsEnemyNear(out AvatarController kneeStateEnemy);
                            if (kneeStateEnemy != null)
                            {
                                if (RightPadPressed || gameManager.HUD.shootJoystick.Pressed)
                                {
                                    localAvatar.Buttons |= Buttons.Melee;
                                    break;
                                }
                            }

                            // There are two ways to fire. Auto fire needs a ready weapon, a lock
                            // or a full auto-shot bar, a full progress from either source, no aim
                            // mode or manual aim, and the right pad or a full auto-shot bar.
                            // Manual fire needs manual aim, a full crouch and the shoot joystick
                            // held.
                            if (isWeaponReady && (targetLocked || autoShotTimeProgress == 1)
                                                 && (toShotTimeProgress == 1 || autoShotTimeProgress == 1)
                                                 && !gameManager.HUD.weaponAimMode && !localAvatar.inAim
                                                 && (rightPadPressed || autoShotTimeProgress == 1)
                                || (localAvatar.inAim && localAvatar.CrouchProgress == 1 && gameManager.HUD.shootJoystick.Pressed))
                            {
                                // Each shot restarts the shot delay and the 5-second target timer,
                                // and remembers which target was shot.
                                toShotTimeProgress = 0;
                                targetTimer = 0;
                                lastTargetId = gameManager.AvatarManager.LocalAvatar.TargetId;
                                localAvatar.Buttons |= Buttons.Fire;
                            }
                            else
                            {
                                localAvatar.Buttons &= ~Buttons.Fire;
                            }

                            break;
                        case AvatarController.WeaponType.Consumable:
                            Consumable();
                            break;
                    }

                    // The enter-vehicle button is shown only while some vehicle is within
                    // MaxVehicleEnterDistance of the character.
                    Vehicle.Vehicle vehicle = gameManager.VehicleManager.GetNearestVehicleInRange(localAvatar.character.transform.position, AvatarController.MaxVehicleEnterDistance);
                    vehicleButtonObject.SetActive(vehicle != null);
                }
                    break;
                case AvatarController.State.InVehicle:
                    this.Vehicle();
                    vehicleButtonObject.SetActive(true);
                    break;
                // While a consumable is in use the avatar is held still. An Interruptible item is
                // cancelled as soon as the move joystick is touched.
                case AvatarController.State.UsingConsumable:
                    vehicleButtonObject.SetActive(false);
                    gameManager.AvatarManager.LocalAvatar.CalculateVelocityByInput(Vector3.zero, false);
                    var ic = (ConsumableItemData)Settings.Instance.itemSettings.Items[gameManager.AvatarManager.LocalAvatar.chosenConsumable].data;
                    if (ic.Interruptible)
                    {
                        if (moveJoystick.Pressed)
                        {
                            gameManager.AvatarManager.LocalAvatar.StopUsingConsumable();
                        }
                    }

                    break;
                // A stunned avatar can only keep aiming a consumable whose buff is Berserk. Every
                // other input is ignored.
                case AvatarController.State.Stunned:
                {
                    if (gameManager.AvatarManager.LocalAvatar.CurWeaponType == AvatarController.WeaponType.Consumable)
                    {
                        ConsumableItemData ic1 = (ConsumableItemData)Settings.Instance.itemSettings.Items[gameManager.AvatarManager.LocalAvatar.chosenConsumable].data;
                        if (ic1.buff == BuffType.Berserk)
                        {
                            Consumable();
                        }
                    }

                    break;
                }
                // Gush allows moving and auto-aim but always clears Fire.
                case AvatarController.State.Gush:
                    Move();
                    AutoAim();
                    localAvatar.Buttons &= ~Buttons.Fire;
                    break;
                // In Knee the avatar moves and faces the direction Move just computed, and any
                // consumable being aimed is cancelled.
                case AvatarController.State.Knee:
                {
                    AvatarController avatar = gameManager.AvatarManager.LocalAvatar;
                    if (avatar == null)
                    {
                        return;
                    }

                    Move();
                    avatar.WishDirection = targetDirection;
                    if (consumableAimed)
                    {
                        // A fresh pointer-up event is sent to the current consumables handler so
                        // its pressed state ends as if the finger lifted. The indicators are then
                        // hidden.
                        PointerEventData eventData = new PointerEventData(EventSystem.current);
                        consumables.CurrentHandler.OnPointerUp(eventData);
                        ResetConsumableAim();
                        zone.gameObject.SetActive(false);
                        trajectory.gameObject.SetActive(false);
                        limitCircle.gameObject.SetActive(false);
                    }

                    break;
                }
            }

            // A roll is triggered by the Roll button, Space or requiredRoll, but it only happens
            // when the avatar is on foot. requiredRoll is cleared either way.
            if (CrossPlatformInputManager.GetButtonDown("Roll") || Input.GetKeyDown(KeyCode.Space) || requiredRoll)
            {
                requiredRoll = false;
                if (gameManager.AvatarManager.LocalAvatar.CurrentState == AvatarController.State.Foot)
                {
                    var cit = Settings.Instance.itemSettings.Items[gameManager.ItemManager.RollItemId].data as ConsumableItemData;
                    Vector3 origin = gameManager.AvatarManager.LocalAvatar.character.center.transform.position;
                    Vector3 forceDirection = targetDirection;
                    // A stick input below 0.1 is treated as none, and the roll goes the way the
                    // avatar already faces.
                    if (forceDirection.magnitude < 0.1f)
                    {
                        forceDirection = localAvatar.WishDirection;
                    }

                    // Vector3.Normalize leaves a zero vector at zero, so with no input and a zero
                    // WishDirection the roll has no direction.
                    forceDirection.Normalize();

                    // The reach is ReachDistance plus the item modifier's range. For example, 5
                    // plus 1 gives 6, and a wall hit at 3.2 shortens it to 3.2.
                    float reachDistance = cit.ReachDistance;
                    if (gameManager.AvatarManager.LocalAvatar.GetItemModifier(gameManager.ItemManager.RollItemId,
                            out ItemModifier modifier))
                    {
                        reachDistance = cit.ReachDistance + modifier.range;
                    }

                    // A 0.3-radius sphere swept from 0.7 above the center, against layer mask 1
                    // (the Default layer only), stops the roll at obstacles.
                    if (Physics.SphereCast(origin + new Vector3(0, 0.7f, 0),
                            0.3f, forceDirection,
                            out RaycastHit hit, reachDistance, 1))
                    {
                        reachDistance = hit.distance;
                    }

                    // A roll is sent as a flat trajectory (a and b both 0) starting at the feet.
                    GrenadeManager.Trajectory trajectory = new GrenadeManager.Trajectory();
                    trajectory.startPosition = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                    trajectory.direction = forceDirection;
                    trajectory.distance = reachDistance;
                    trajectory.a = 0f;
                    trajectory.b = 0f;
                    // The order matters: the roll item is consumed, the launch is sent,
                    // UseConsumable gets its end time of GameTime plus the item's Time, and the
                    // avatar then faces the roll and goes back to its Shoot weapon.
                    gameManager.consumablesManger.UseConsumable(localAvatar, gameManager.ItemManager.RollItemId);
                    gameManager.grenadeManager.Launch(trajectory, gameManager.ItemManager.RollItemId, localAvatar.id);
                    localAvatar.UseConsumable(gameManager.GameTime + cit.Time);
                    localAvatar.WishDirection = forceDirection;
                    localAvatar.CurWeaponType = AvatarController.WeaponType.Shoot;
                }
            }

            // The camera turns after AutoAim so this frame's aimAngle and aimFactor are used.
            RotateCamera();
            
            // AutoAim reset softLockTime on a lock this frame, so it counts up from 0 only after
            // the lock is lost.
            softLockTime += Time.deltaTime;
            moveJoystickPressedLastFrame = moveJoystick.Pressed;
        }

        /// <summary>
        /// Fills a progress bar while the muzzle ray points at a BulletReceiver marked autoShoot.
        /// When the bar reaches 1, the fire condition in Update treats it like a lock.
        /// </summary>
        private void AutoShot()
        {
            AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
            Vector3 worldPosition = Vector3.zero;
            // The bar resets while already locked, in manual aim, off foot, while the weapon is
            // not Ready, with the knife equipped, or while a dialog or settings screen is open.
            if (targetLocked || localAvatar.inAim || localAvatar.CurrentState != AvatarController.State.Foot ||
                localAvatar.CurWeaponState != AvatarController.WeaponState.Ready ||
                localAvatar.primaryWeapon.ItemId == gameManager.ItemManager.knifeItemId ||
                gameManager.HUD.DialogIsVisible || gameManager.HUD.settings.IsActive)
            {
                autoShotTimeProgress = 0f;
            }
            else
            {
                // Ray starts half a unit ahead of the muzzle along the shot. Only the nearest hit
                // is examined.
                int count = Physics.RaycastNonAlloc(localAvatar.primaryWeapon.bulletSpawn.position + localAvatar.ShotDirection * 0.5f, 
                    localAvatar.ShotDirection, 
                    PhysicsUtility.raycastHitBuffer, 
                    localAvatar.attributes.GetCalculatedValue(AttributeType.WeaponRange),
                    AvatarController.hitMask);
                // Nothing within WeaponRange on hitMask means no auto-shot target.
                if (count == 0)
                {
                    autoShotTimeProgress = 0f;
                }
                else
                {
                    // RaycastNonAlloc returns hits in no particular order, so the nearest one is
                    // found by scanning the count written into the shared buffer.
                    int nearest = 0;
                    for (int i = 1; i < count; i++)
                    {
                        if (PhysicsUtility.raycastHitBuffer[i].distance < PhysicsUtility.raycastHitBuffer[nearest].distance)
                        {
                            nearest = i;
                        }
                    }

                    // An obstacle in front of a receiver hides it, because only the nearest hit's
                    // transform is checked.
                    BulletReceiver receiver = PhysicsUtility.raycastHitBuffer[nearest].transform.GetComponent<BulletReceiver>();
                    if (receiver == null || !receiver.autoShoot)
                    {
                        autoShotTimeProgress = 0f;
                    }
                    else
                    {
                        // The fill rate is 1.2 per second, so the bar fills in about 0.83 s of
                        // steady aim and resets on the first frame the ray leaves the receiver.
                        worldPosition = receiver.transform.position + receiver.autoShotProgressBarLocalPosition;
                        autoShotTimeProgress += Time.deltaTime * 1.2f;
                        if (autoShotTimeProgress > 1f)
                        {
                            autoShotTimeProgress = 1f;
                        }
                    }
                }
            }

            // At exactly 0 or 1 the image is hidden. worldPosition is only read when visible, so
            // its zero default is never drawn.
            bool isProgressBarVisible = autoShotTimeProgress > 0 && autoShotTimeProgress < 1;
            gameManager.HUD.autoShotProgressImage.enabled = isProgressBarVisible;
            if (isProgressBarVisible)
            {
                gameManager.HUD.autoShotProgressImage.fillAmount = autoShotTimeProgress;
                var point = Camera.main.WorldToScreenPoint(worldPosition) / gameManager.HUD.canvas.scaleFactor;
                gameManager.HUD.autoShotProgressImageRectTransform.anchoredPosition = new Vector2(point.x, point.y);
            }
        }

        /// <summary>
        /// Turns the camera horizontally from one input source per frame. In order of priority: the
        /// consumables handler drag, the shoot joystick drag, the knife button drag, then the
        /// Horizontal axis blended with the auto-aim pull.
        /// </summary>
        private void RotateCamera()
        {
            if (gameManager.HUD.DialogIsVisible)
            {
                return;
            }

            if (disableCameraRotate)
            {
                return;
            }

            // These names stand in for two curves. In linear mode, sensitivity is multiplied by
            // linearMouseAccelerationMultiplier once the delta reaches
            // minLinearMouseAccelerationSpeed. Otherwise the factor is speed divided by (deltaTime
            // × divider), clamped to [min, max].
            float acceleration = Settings.Instance.playerSettings.newMouseAccelerationDivider;
            float sensitivity = Settings.Instance.playerSettings.newMouseAccelerationMultiplier;
            float accelMin = Settings.Instance.playerSettings.newMouseAccelerationMin;
            float accelMax = Settings.Instance.playerSettings.newMouseAccelerationMax;
            // While a consumable is being dragged, its horizontal delta turns the camera, and
            // auto-aim adds nothing.
            if (consumables.CurrentHandler != null && consumables.CurrentHandler.Pressed)
            {
                if (Settings.Instance.playerSettings.useLinearMouseAcceleration)
                {
                    float sens = sensitivity;
                    if (Mathf.Abs(consumables.CurrentHandler.DirectionDelta.x) >=
                        Settings.Instance.playerSettings.minLinearMouseAccelerationSpeed)
                    {
                        sens *= Settings.Instance.playerSettings.linearMouseAccelerationMultiplier;
                    }

                    gameManager.CameraController.RotateCamera(consumables.CurrentHandler.DirectionDelta.x * sens);
                }
                else
                {
                    // For example, a 2-pixel delta at deltaTime 0.016 with divider 100 gives 2 /
                    // 1.6 = 1.25, which is then clamped and multiplied by sensitivity.
                    float factor =
                        Mathf.Clamp(
                            Mathf.Abs(consumables.CurrentHandler.DirectionDelta.x) / (Time.deltaTime * acceleration),
                            accelMin, accelMax);
                    gameManager.CameraController.RotateCamera(consumables.CurrentHandler.DirectionDelta.x * factor *
                                                              sensitivity);
                }

                return;
            }

            // The shoot and knife drags use the same two curves as the consumable drag and also
            // skip the auto-aim pull.
            if (gameManager.HUD.shootJoystick.Pressed)
            {
                if (Settings.Instance.playerSettings.useLinearMouseAcceleration)
                {
                    float sens = sensitivity;
                    if (Mathf.Abs(gameManager.HUD.shootJoystick.DirectionDelta.x) >=
                        Settings.Instance.playerSettings.minLinearMouseAccelerationSpeed)
                    {
                        sens *= Settings.Instance.playerSettings.linearMouseAccelerationMultiplier;
                    }

                    gameManager.CameraController.RotateCamera(gameManager.HUD.shootJoystick.DirectionDelta.x * sens);
                }
                else
                {
                    float factor = Mathf.Clamp(Mathf.Abs(gameManager.HUD.shootJoystick.DirectionDelta.x) /
                                               (Time.deltaTime * acceleration), accelMin, accelMax);
                    gameManager.CameraController.RotateCamera(gameManager.HUD.shootJoystick.DirectionDelta.x * factor *
                                                              sensitivity);
                }

                return;
            }

            if (gameManager.HUD.knifeButton.IsPressed)
            {
                if (Settings.Instance.playerSettings.useLinearMouseAcceleration)
                {
                    float sens = sensitivity;
                    if (Mathf.Abs(gameManager.HUD.knifeButton.DirectionDelta.x) >=
                        Settings.Instance.playerSettings.minLinearMouseAccelerationSpeed)
                    {
                        sens *= Settings.Instance.playerSettings.linearMouseAccelerationMultiplier;
                    }

                    gameManager.CameraController.RotateCamera(gameManager.HUD.knifeButton.DirectionDelta.x * sens);
                }
                else
                {
                    float factor = Mathf.Clamp(Mathf.Abs(gameManager.HUD.knifeButton.DirectionDelta.x) /
                                               (Time.deltaTime * acceleration), accelMin, accelMax);
                    gameManager.CameraController.RotateCamera(gameManager.HUD.knifeButton.DirectionDelta.x * factor *
                                                              sensitivity);
                }

                return;
            }

            // Free input comes from the Horizontal axis and is scaled by sensitivity before any
            // acceleration.
            float delta = CrossPlatformInputManager.GetAxis("Horizontal");
            delta *= sensitivity;
            // While locked, small input is damped to 30%. The comparison is signed, so with
            // aimAngle 2 an input of 3 (less than 4) becomes 0.9, and any negative input is damped
            // too.
            if (aimAngle > 0 || rightPadPressed)
            {
                if (delta < aimAngle * 2)
                {
                    delta *= 0.3f;
                }
            }

            if (Settings.Instance.playerSettings.useLinearMouseAcceleration)
            {
                if (Mathf.Abs(delta) >= Settings.Instance.playerSettings.minLinearMouseAccelerationSpeed)
                {
                    delta *= Settings.Instance.playerSettings.linearMouseAccelerationMultiplier;
                }
            }
            else
            {
                // The non-linear curve is applied after the 30% damping, so the damping also
                // lowers the measured speed.
                float factor = Mathf.Clamp(Mathf.Abs(delta) / (Time.deltaTime * acceleration), accelMin, accelMax);
                delta *= factor;
            }

            // multi sets how strongly auto-aim blends in. It is aimFactor plus the inside density,
            // clamped to 0..1, and scaled down in stealth mode.
            float multi = Mathf.Clamp01(aimFactor + Settings.Instance.playerSettings.newAutoAimInsideDensity);
            if (gameManager.AvatarManager.LocalAvatar.InStealthMode)
            {
                multi *= Settings.Instance.stealthSettings.autoAimDensityMultiplierInStealthMode; 
            }

            // When input and pull agree, the pull is added but the total is capped at aimAngle.
            // For example, with aimAngle 3 and multi 0.5, input 1 gives 2.5, while input 4 gives
            // 5.5 and is capped to 3.
            if (aimAngle < 0f && delta < 0f || aimAngle > 0f && delta > 0f)
            {
                float value = delta + aimAngle * multi;
                if (aimAngle > 0f && value > aimAngle)
                {
                    value = aimAngle;
                }
                else if (aimAngle < 0f && value < aimAngle)
                {
                    value = aimAngle;
                }

                gameManager.CameraController.RotateCamera(value);
            }
            else if (aimAngle < 0f && delta > 0f || aimAngle > 0f && delta < 0f)
            {
                // When input fights the pull, the input is scaled by multi, so turning away from a
                // target feels heavier.
                gameManager.CameraController.RotateCamera(delta * multi);
            }
            else
            {
                // With either value at zero this is the plain sum: raw input when nothing is
                // locked, or the full pull when the player is not turning.
                gameManager.CameraController.RotateCamera(delta + aimAngle);
            }
        }

        /// <summary>
        /// Builds a camera-relative targetDirection from keyboard and joystick and runs the sprint
        /// latch (sprintLocked) that can keep the avatar running along the camera without input. It
        /// then hands the final direction and sprint flag to CalculateVelocityByInput.
        /// </summary>
        private void Move()
        {
            moveJoystick.isToggled = isSprintToggled;
            bool sprintButton = false;

            // Sprint is held by the sprint button or Left Shift, but only on foot.
            sprintButton = (gameManager.HUD.sprintButton.Pressed || Input.GetKey(KeyCode.LeftShift)) && gameManager.AvatarManager.LocalAvatar.CurrentState == AvatarController.State.Foot;

            if (!sprintButton)
            {
                // Sprint can also start by sliding the move joystick onto an active sprint button.
                // That route is remembered so Update can cancel it when the finger slides back
                // below the button.
                sprintButton = gameManager.HUD.sprintButton.IsPointInRectangle(
                                   gameManager.HUD.moveJoystick.LastPressPos)
                               && gameManager.HUD.sprintButton.gameObject.activeSelf
                               && gameManager.HUD.moveJoystick.Pressed;
                if (sprintButton)
                {
                    sprintActivateViaButtonHover = true;
                }
            }
            else
            {
                sprintActivateViaButtonHover = false;
            }

            // While stamina must restore, an existing latch moves to state 3, which blocks the
            // sprint speed and ignores the sprint button.
            if (gameManager.AvatarManager.LocalAvatar.requiredStaminaRestore && sprintLocked != 0)
            {
                sprintButton = false;
                sprintLocked = 3;
            }

            // Keyboard axes and joystick values are summed, so either device or both can steer.
            float xInput = Input.GetAxis("Horizontal") + moveJoystick.Horizontal;
        
            // The sprint button adds 0.2 to forward and keyboard forward is scaled by 0.8. For
            // example, full W with Shift gives 1.0, and W alone gives 0.8.
            float forwardInput = Input.GetAxis("Vertical")*0.8f + (sprintButton ? 0.2f : 0f) + moveJoystick.Vertical;

            targetDirection = xInput * right + forwardInput * forward;
            // E adds a full sidestep to the right on top of other input, before normalization.
            if (Input.GetKey(KeyCode.E))
            {
                targetDirection += right;
            }

         
    


            // With the joystick deflected the vector is divided by its magnitude. For example,
            // half deflection straight up gives 0.5 / 0.5 = 1. Keyboard-only input is normalized
            // instead.
            if (moveJoystick.Magnitude > 0)
            {
                targetDirection /= moveJoystick.Magnitude;
            }
            else if (xInput != 0 || forwardInput != 0)
            {
                targetDirection.Normalize();
            }

            // State 0 or 3 latches to 1 when sprint is pressed without shooting.
            if (sprintLocked == 0 || sprintLocked == 3)
            {
                if (sprintButton && !gameManager.HUD.shootJoystick.Pressed)
                {
                    sprintLocked = 1;
                }
            }
            else if (sprintLocked == 1)
            {
                // State 1 becomes 2 once both stick and button are released, which keeps the run
                // going hands-free.
                if (xInput == 0 && forwardInput == 0 && !sprintButton)
                {
                    sprintLocked = 2;
                }
            }
            else if (sprintLocked == 2)
            {
                // State 2 ends, back to 0, when the player steers again without the sprint button.
                if (xInput != 0 || forwardInput != 0)
                {
                    if (!sprintButton)
                    {
                        sprintLocked = 0;
                    }
                }
            }

            // Any latched sprint clears the Seat flag that Update set from manual aim.
            if (sprintLocked > 0)
            {
                gameManager.AvatarManager.LocalAvatar.Buttons &= ~Buttons.Seat;
            }

            Vector3 moveDirection = Vector3.zero;
            // Dialogs and disableVelocityByInput stop movement but leave the sprint state as it
            // is.
            if (gameManager.HUD.DialogIsVisible || disableVelocityByInput)
            {
                moveDirection = Vector3.zero;
            }
            else if (sprintLocked == 0 || sprintLocked == 3)
            {
                // In state 3 with no input the avatar keeps moving along the camera. Any input
                // returns it to state 0 and moves it that way.
                if (targetDirection == Vector3.zero)
                {
                    if (sprintLocked != 0)
                    {
                        moveDirection = gameManager.CameraController.DirectionHorizontal;
                    }
                }
                else
                {
                    sprintLocked = 0;
                    moveDirection = targetDirection;
                }
            }
            else
            {
                // States 1 and 2 always run along the camera's horizontal direction, whatever the
                // stick says.
                moveDirection = gameManager.CameraController.DirectionHorizontal;
            }

            // Sprint speed is requested only in states 1 and 2, and only with stamina left and no
            // restore pending.
            gameManager.AvatarManager.LocalAvatar.CalculateVelocityByInput(
                moveDirection, sprintLocked > 0 && sprintLocked < 3 && !gameManager.AvatarManager.LocalAvatar.requiredStaminaRestore
                                     && gameManager.AvatarManager.LocalAvatar.stamina > 0);
        }

        /// <summary>
        /// Returns true when some visible, live enemy is within maxKnifeDistance and within
        /// maxKnifeAngle of the camera direction. Separately, it reports the last kneeling or
        /// knee-buffed, non-Finishing enemy in range, whatever its angle. An early return means
        /// avatars later in the list are never checked for the out value.
        /// </summary>
        private bool IsEnemyNear(out AvatarController kneeStateEnemy)
        {
            Vector3 cameraDirectionHorizontal = gameManager.CameraController.DirectionHorizontal;
            cameraDirectionHorizontal.y = 0;
            cameraDirectionHorizontal.Normalize();
            float maxKnifeDistance = Settings.Instance.playerSettings.maxKnifeDistance;
            // The distance is squared so it can be compared with SqrDistance without a square
            // root. For example, 2 becomes 4.
            maxKnifeDistance *= maxKnifeDistance;
            Vector3 center = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            kneeStateEnemy = null;
            foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
            {
                if (!avatar.isLocalAvatar && avatar.Health > 0 && avatar.CurrentState != AvatarController.State.StaminaRestore && avatar.Visible && avatar.VisibleOnMap)
                {
                    Vector3 enemyDirection = avatar.character.transform.position - center;
                    enemyDirection.y = 0;
                    enemyDirection.Normalize();
                    bool isEnemyDistanceLessMaxKnifeDistance =
                        avatar.character.transform.position.SqrDistance(center) <= maxKnifeDistance;
                    // The knee check runs before the angle filter, so a kneeling enemy behind the
                    // player is still reported.
                    if (isEnemyDistanceLessMaxKnifeDistance &&
                        (avatar.CurrentState == AvatarController.State.Knee ||
                            avatar.HasKneeStateBuff) && avatar.CurrentState != AvatarController.State.Finishing)
                    {
                        kneeStateEnemy = avatar;
                    }

                    float angle = Vector3.Angle(cameraDirectionHorizontal, enemyDirection);
                    if (angle > Settings.Instance.playerSettings.maxKnifeAngle)
                    {
                        continue;
                    }

                    if (isEnemyDistanceLessMaxKnifeDistance)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses the auto-aim target among enemy turret mines and visible avatars. The winner is
        /// the candidate with the smallest horizontal angle to the camera that is in WeaponRange,
        /// has a clear Default-layer ray, and falls inside a cone that narrows with distance. It
        /// then derives the shot direction, rightPadPressed, aimFactor and the camera pull
        /// aimAngle.
        /// </summary>
        private void AutoAim()
        {
            Vector3 cameraDirectionHorizontal = gameManager.CameraController.DirectionHorizontal;
            // These start at float.MaxValue so the first candidate always passes the angle test.
            // Mines are scanned first and avatars must then beat the best mine angle, and an equal
            // angle lets the later candidate win.
            float autoAimAngleMin = float.MaxValue;
            float autoAimDensityMax = float.MaxValue;
            float autoShootAngleMax = float.MaxValue;
            targetLocked = false;
            foreach (MineManager.Mine mine in gameManager.mineManager.mines)
            {
                // Only turrets placed by someone other than the local avatar are candidates.
                if (mine.state == MineManager.MineState.Turret && mine.peer != gameManager.AvatarManager.LocalAvatarId)
                {
                    Vector3 direction = mine.transform.position -
                                        gameManager.AvatarManager.LocalAvatar.character.transform.position;
                    direction.y = 0;
                    float distance = direction.magnitude;
                    direction.Normalize();

                    if (distance <=
                        gameManager.AvatarManager.LocalAvatar.attributes.GetCalculatedValue(AttributeType
                            .WeaponRange)
                        && !Physics.Raycast(gameManager.AvatarManager.LocalAvatar.character.center.position,
                            direction, out _, distance, 1))
                    {
                        float autoAimMaxAngle = Settings.Instance.playerSettings.newAutoAimMaxAngle;
                        if (gameManager.AvatarManager.LocalAvatar.InStealthMode)
                        {
                            autoAimMaxAngle *= Settings.Instance.stealthSettings.maxAutoAimAngleMultiplierInStealthMode;
                        }

                        float angle = Vector3.Angle(cameraDirectionHorizontal, direction);
                        if (angle > autoAimAngleMin)
                        {
                            continue;
                        }

                        // The max-angle setting is divided by distance inside Asin, so it acts as
                        // a width. For example, a width of 1 gives asin(1/2) = 30° at distance 2
                        // and about 5.7° at 10. Closer than the width, any angle (180) is
                        // accepted.
                        if (distance < autoAimMaxAngle)
                        {
                            autoAimDensityMax = 180;
                        }
                        else
                        {
                            float autoAimDensity = Mathf.Asin(autoAimMaxAngle / distance) * Mathf.Rad2Deg;
                            if (angle > autoAimDensity)
                            {
                                continue;
                            }

                            autoAimDensityMax = autoAimDensity;
                        }

                        // The shoot cone uses the same width formula. It is stored only for the
                        // candidate accepted last and is compared with the winning angle after the
                        // loop.
                        float autoShootAngleMaxLocal =
                            Settings.Instance.playerSettings.newAutoAimMaxAngle;
                        if (gameManager.AvatarManager.LocalAvatar.InStealthMode)
                        {
                            autoShootAngleMaxLocal *= Settings.Instance.stealthSettings.maxAutoAimAngleMultiplierInStealthMode;
                        }
                        if (distance < autoShootAngleMaxLocal)
                        {
                            autoShootAngleMax = 180;
                        }
                        else
                        {
                            autoShootAngleMax = Mathf.Asin(autoShootAngleMaxLocal / distance) * Mathf.Rad2Deg;
                        }

                        // Each accepted candidate overwrites the lock, turn speed, target position
                        // and TargetId, so the final values belong to the best-angled target.
                        autoAimAngleMin = angle;
                        targetLocked = true;
                        bestAimDirection = direction;
                        softLockTime = 0;
                        gameManager.AvatarManager.LocalAvatar.TurnSpeed =
                            (Settings.Instance.playerSettings.autoAimSpeed);
                        gameManager.AvatarManager.LocalAvatar.TargetPosition =
                            mine.transform.position + Vector3.up * 0.5f;
                        gameManager.AvatarManager.LocalAvatar.TargetId = mine.id;
                    }
                }
            }

            Vector3 position = gameManager.AvatarManager.LocalAvatar.character.transform.position;

                foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
                {
                    if (avatar.isLocalAvatar)
                    {
                        continue;
                    }

                    // Dead, hidden or vehicle-borne avatars are never auto-aimed.
                    bool isAvatarAvailable = avatar.Health > 0 && avatar.Visible && avatar.CurrentState!=AvatarController.State.InVehicle;
                    if (isAvatarAvailable)
                    {
                        Vector3 avatarDirection = avatar.character.transform.position - position;
                        float distance = avatarDirection.magnitude;
                        // A kneeling avatar within maxFinishingDistance is skipped so it is left
                        // for the finishing melee rather than shot.
                        if (avatar.CurrentState == AvatarController.State.Knee
                            && distance <= Settings.Instance.kneeStateSettings.maxFinishingDistance)
                        {
                            continue;
                        }

                        avatarDirection.Normalize();
                        RaycastHit hit;
                    // The obstruction ray starts at the local avatar's eye height and uses layer
                    // mask 1, so only Default-layer geometry blocks the lock.
                    if (distance <=
                        gameManager.AvatarManager.LocalAvatar.attributes.GetCalculatedValue(AttributeType
                            .WeaponRange)
                        && !Physics.Raycast(position + new Vector3(0, gameManager.AvatarManager.LocalAvatar.EyeHeight, 0), avatarDirection,
                            out hit, distance,
                            1))
                        {
                            avatarDirection.y = 0;
                            avatarDirection.Normalize();
                            float autoAimMaxAngle;
                            // Avatars provide their own aim and shoot widths, where mines use the
                            // global setting.
                            autoAimMaxAngle = avatar.GetAvatarNewAutoAimMaxAngle();

                            if (gameManager.AvatarManager.LocalAvatar.InStealthMode)
                            {
                                autoAimMaxAngle *= Settings.Instance.stealthSettings.maxAutoAimAngleMultiplierInStealthMode;
                            }

                            float angle = Vector3.Angle(cameraDirectionHorizontal, avatarDirection);
                            if (angle > autoAimAngleMin)
                            {
                                continue;
                            }
                        
                            if (distance < autoAimMaxAngle)
                            {
                                autoAimDensityMax = 180;
                            }
                            else
                            {
                                float autoAimDensity = Mathf.Asin(autoAimMaxAngle / distance) * Mathf.Rad2Deg;
                                if (angle > autoAimDensity)
                                {
                                    continue;
                                }

                                autoAimDensityMax = autoAimDensity;
                            }

                            float autoShootAngleMaxLocal;
                            autoShootAngleMaxLocal =avatar.GetAvatarNewAutoAimShootAngle();

                            if (gameManager.AvatarManager.LocalAvatar.InStealthMode)
                            {
                                autoShootAngleMaxLocal *= Settings.Instance.stealthSettings.maxAutoAimAngleMultiplierInStealthMode;
                            }
                            if (distance < autoShootAngleMaxLocal)
                            {
                                autoShootAngleMax = 180;
                            }
                            else
                            {
                                autoShootAngleMax = Mathf.Asin(autoShootAngleMaxLocal / distance) * Mathf.Rad2Deg;
                            }

                            autoAimAngleMin = angle;
                            targetLocked = true;
                            bestAimDirection = avatarDirection;
                            softLockTime = 0;
                            gameManager.AvatarManager.LocalAvatar.TurnSpeed =
                                (Settings.Instance.playerSettings.autoAimSpeed);
                            gameManager.AvatarManager.LocalAvatar.TargetPosition =
                                avatar.character.center.position;
                            gameManager.AvatarManager.LocalAvatar.TargetId = avatar.id;
                        }
                    }
                }

            // The HUD aim settings are reset to defaults on every AutoAim call.
            gameManager.HUD.UpdateAimSettings(default, false);
            if (targetLocked &&
                gameManager.AvatarManager.LocalAvatar.CurWeaponState == AvatarController.WeaponState.Ready)
            {
                // The shot is allowed only when the locked angle is inside the shoot cone.
                // Otherwise the avatar fires along the camera.
                rightPadPressed = targetLocked && autoAimAngleMin < autoShootAngleMax;
                if (rightPadPressed)
                {
                    // Pitch comes from the target height over horizontal distance. For a unit
                    // camera direction and a target 1 unit higher at 1 unit away, atan gives π/4,
                    // so y = 0.5 with x and z halved, aiming 45° upward.
                    float horizontalDistance = Vector3.Distance(
                        gameManager.AvatarManager.LocalAvatar.character.center.position,
                        new Vector3(gameManager.AvatarManager.LocalAvatar.TargetPosition.x,
                            gameManager.AvatarManager.LocalAvatar.character.center.position.y,
                            gameManager.AvatarManager.LocalAvatar.TargetPosition.z));
                    float angle = Mathf.Atan((gameManager.AvatarManager.LocalAvatar.TargetPosition.y -
                                              gameManager.AvatarManager.LocalAvatar.character.center.position.y) /
                                             horizontalDistance);
                    Vector3 forward = cameraDirectionHorizontal;
                    forward.y = angle / (Mathf.PI / 2);
                    forward.x /= 2;
                    forward.z /= 2;

                    gameManager.AvatarManager.LocalAvatar.ShotDirection = forward;
                }
                else
                {
                    gameManager.AvatarManager.LocalAvatar.ShotDirection = cameraDirectionHorizontal;
                }

                Vector3 targetDirection = gameManager.AvatarManager.LocalAvatar.TargetPosition
                                          - gameManager.AvatarManager.LocalAvatar.character.transform.position;
                targetDirection.y = 0;
                targetDirection.Normalize();
                // 0 when the target is dead center and approaching 1 at the cone edge.
                // RotateCamera uses it to scale the pull.
                aimFactor = autoAimAngleMin / autoAimDensityMax;
                float fromAngle = Mathf.Atan2(cameraDirectionHorizontal.x, cameraDirectionHorizontal.z) *
                                  Mathf.Rad2Deg;
                float toAngle = Mathf.Atan2(targetDirection.x, targetDirection.z) * Mathf.Rad2Deg;
                // The camera yaw moves toward the target by at most newAutoAimPower degrees per
                // second. Differences below newAutoAimMinAngle are left alone as a dead zone.
                float angle_ = Mathf.MoveTowardsAngle(fromAngle, toAngle,
                    Settings.Instance.playerSettings.newAutoAimPower * Time.deltaTime);
                if (Mathf.Abs(toAngle - fromAngle) < Settings.Instance.playerSettings.newAutoAimMinAngle)
                {
                    aimAngle = 0;
                }
                else
                {
                    aimAngle = angle_ - fromAngle;
                }

                // The step is wrapped into -180..180 so a turn across north goes the short way.
                if (aimAngle > 180)
                {
                    aimAngle -= 360;
                }
                else if (aimAngle < -180)
                {
                    aimAngle += 360;
                }
            }
            else
            {
                gameManager.AvatarManager.LocalAvatar.ShotDirection = cameraDirectionHorizontal;
            }

            // During the finishing camera the avatar keeps its own facing.
            if (gameManager.CameraController.CameraMode != CameraController.Mode.AvatarFinishing)
            {
                gameManager.AvatarManager.LocalAvatar.WishDirection = cameraDirectionHorizontal;
            }

            gameManager.AvatarManager.LocalAvatar.TargetLocked = targetLocked;
            // The lock's target position was only needed above for the shot direction and camera
            // pull. Afterward it is replaced by a point 5 units along the camera.
            gameManager.AvatarManager.LocalAvatar.TargetPosition =
                gameManager.CameraController.DirectionHorizontal * 5 +
                gameManager.AvatarManager.LocalAvatar.character.center.position;
        }

        /// <summary>
        /// Raw right-half touch, separate from the rightPadPressed field that AutoAim computes. In
        /// the editor it is F or the left mouse button on the right half. On devices it is any
        /// touch whose x is past half the screen width, for example x 1000 on a 1920-wide screen.
        /// </summary>
        private bool RightPadPressed
        {
            get
            {
                if (Application.isEditor)
                {
                    return Input.GetKey(KeyCode.F) || Input.GetMouseButton(0) && Input.mousePosition.x / Screen.width > 0.5f;
                }

                int count = Input.touchCount;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (Input.GetTouch(i).position.x / Screen.width > 0.5f)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Written by AutoAim: true when the lock is inside the shoot cone. Update clears it before
        /// each Foot-state AutoAim call.
        /// </summary>
        private bool rightPadPressed;
        public float targetAngle;
        /// <summary>
        /// Seconds since the last shot. It feeds the 5-second reset of lastTargetId.
        /// </summary>
        private float targetTimer;
        /// <summary>
        /// Sprint latch: 0 is free, 1 is sprinting with input or button, 2 is the hands-free run
        /// along the camera, and 3 is sprint blocked for stamina restore while movement continues.
        /// </summary>
        private int sprintLocked;
        private bool sprintActivateViaButtonHover;
        /// <summary>
        /// The lock-on shot delay, from 0 to 1. Firing requires 1 unless the auto-shot bar is full.
        /// </summary>
        private float toShotTimeProgress;
        /// <summary>
        /// The auto-shot bar, from 0 to 1, filled by AutoShot at 1.2 per second.
        /// </summary>
        private float autoShotTimeProgress;
        private bool requiredRoll;
        /// <summary>
        /// True from a knife press until release, so each press triggers KnifeButtonPressed only
        /// once.
        /// </summary>
        private bool knifeButtonToggle;
        /// <summary>
        /// The camera-relative move direction from the last Move. Rolls and Knee facing also use
        /// it.
        /// </summary>
        private Vector3 targetDirection;
        /// <summary>
        /// The signed yaw step toward the locked target for this frame, in degrees within
        /// -180..180.
        /// </summary>
        private float aimAngle;
        /// <summary>
        /// The lock angle divided by the acceptance cone, from 0 to 1.
        /// </summary>
        private float aimFactor;
        /// <summary>
        /// The fade of the consumable indicators. UpdateAlpha moves it toward 1 while aiming and
        /// toward 0 after a cancel.
        /// </summary>
        private float alpha;
        /// <summary>
        /// Set once a consumable has been aimed. Later frames without dragging reuse the stored
        /// trajectory instead of auto-targeting again.
        /// </summary>
        private bool consumableAimed;
        /// <summary>
        /// How far a Dash or Roll aim has bent toward the auto target, from 0 to 1.
        /// </summary>
        private float lockWeight;

        /// <summary>
        /// Runs one frame of aiming for the chosen consumable, based on its target type. Releasing
        /// the handler without canceling uses the item, and any release resets the aim, hides the
        /// indicators and switches the avatar back to its Shoot weapon.
        /// </summary>
        private void Consumable()
        {
            ConsumableItemData cid = (ConsumableItemData)Settings.Instance.itemSettings.Items[gameManager.AvatarManager.LocalAvatar.chosenConsumable].data;
            ConsumableTarget target = cid.target;

            switch (target)
            {
                case ConsumableTarget.Self:
                {
                   
                    switch (cid.effect)
                    {
                        // A self-damage item shows its effect area around the avatar. The scale is
                        // twice EffectRadius, its diameter.
                        case ConsumableEffect.Damage:
                        {
                            zone.gameObject.SetActive(true);
                            float scale = cid.EffectRadius * 2f;
                            zone.localScale = new Vector3(scale, scale, scale);
                            zone.localPosition = gameManager.AvatarManager.LocalAvatar.character.transform.localPosition;
                            UpdateAlpha();
                            zoneMaterial.SetColor("_TintColor", new Color(alpha, 0f, 0f));
                            // On release the item is used unless the handler was canceled.
                            if (!consumables.CurrentHandler.Pressed && !consumables.canceled)
                            {
                                gameManager.consumablesManger.UseChosenConsumable(gameManager.AvatarManager.LocalAvatar);
                            }

                            if (!consumables.CurrentHandler.Pressed)
                            {
                                ResetConsumableAim();
                                zone.gameObject.SetActive(false);
                                limitCircle.gameObject.SetActive(false);
                                gameManager.AvatarManager.LocalAvatar.CurWeaponType = AvatarController.WeaponType.Shoot;
                            }
                   
                            break;
                        }
                        // Healing and Gush items have no indicator and are consumed on release.
                        case ConsumableEffect.Healing:
                        case ConsumableEffect.Gush:
                        {
                            if (!consumables.CurrentHandler.Pressed && !consumables.canceled)
                            {
                                gameManager.consumablesManger.Consume(gameManager.AvatarManager.LocalAvatar);
                            }

                            if (!consumables.CurrentHandler.Pressed)
                            {
                                zone.gameObject.SetActive(false);
                                limitCircle.gameObject.SetActive(false);
                                gameManager.AvatarManager.LocalAvatar.CurWeaponType = AvatarController.WeaponType.Shoot;
                            }
                            break;
                        }
                          
                    }

                    break;
                }

                case ConsumableTarget.Point:
                {
                    zone.gameObject.SetActive(true);
                    limitCircle.gameObject.SetActive(true);
                    // Only projectiles show their effect area. Other Point items use a scale of 1
                    // for the zone.
                    float scale = cid.Projectile ? cid.EffectRadius * 2f : 1f;
                    zone.localScale = new Vector3(scale, scale, scale);
                    // The limit circle is scaled by ReachDistance on x and z and flattened on y.
                    limitCircle.localScale = new Vector3(cid.ReachDistance, 0, cid.ReachDistance);
                    if (cid.Projectile)
                    {
                        trajectory.gameObject.SetActive(true);
                        // While the handler is dragged, vertical movement adjusts the throw
                        // distance and the arc is redrawn along the camera.
                        if (consumables.CurrentHandler.Magnitude > 0f)
                        {
                            trajectory.enabled = true;
                            Vector3 direction = gameManager.CameraController.DirectionHorizontal;
                            // Every 50 units of vertical drag change the distance by 1. For
                            // example, 100 upward adds 2, and the clamp keeps it between 0.1 and
                            // ReachDistance.
                            initialConsumableDistance += consumables.CurrentHandler.DirectionDelta.y / 50f;
                            initialConsumableDistance = Mathf.Clamp(initialConsumableDistance, 0.1f, cid.ReachDistance);
                            // Scaling by a positive distance and normalizing again leaves the unit
                            // camera direction unchanged.
                            direction *= initialConsumableDistance;
                            direction.Normalize();
                            gameManager.AvatarManager.LocalAvatar.WishDirection = direction;
                            CalculatePorabolicTrajectory(direction, initialConsumableDistance);
                        }
                        else
                        {
                            // Without a drag, an arc already aimed is redrawn as stored. Otherwise
                            // it snaps to BestTarget's horizontal offset, or falls back to full
                            // reach straight ahead.
                            if (consumableAimed)
                            {
                                CalculatePorabolicTrajectory(consumableTrajectory.direction, consumableTrajectory.distance);
                            }
                            else
                            {
                                Vector3 vector, toTarget;
                                bool target_ = BestTarget(gameManager.AvatarManager.LocalAvatar.character.center.position,
                                    gameManager.AvatarManager.LocalAvatarId, out vector, out toTarget);
                                if (target_)
                                {
                                    vector.y = 0;
                                    float magnitude = vector.magnitude;
                                    // The flattened offset is split into a unit direction and its
                                    // length, so the arc lands at the target's horizontal
                                    // distance.
                                    CalculatePorabolicTrajectory(vector / magnitude, magnitude);
                                }
                                else
                                {
                                    CalculatePorabolicTrajectory(
                                        gameManager.AvatarManager.LocalAvatar.character.transform.forward,
                                        cid.ReachDistance);
                                }
                            }
                        }

                        // The sampled arc points are copied into the line renderer on every frame.
                        Vector3[] array = points.ToArray();
                        trajectory.positionCount = array.Length;
                        trajectory.SetPositions(array);
                    }
                    else
                    {
                        if (consumables.CurrentHandler.Magnitude > 0f)
                        {
                            Vector3 direction = gameManager.CameraController.DirectionHorizontal;
                            // Multiplying by the handler's vertical direction and normalizing
                            // keeps the camera direction when dragging up and reverses it when
                            // dragging down. A zero y leaves a zero direction.
                            direction *= consumables.CurrentHandler.Direction.y;
                            direction.Normalize();
                            consumableTrajectory.direction = direction;
                        }
                        else
                        {
                            // Without a drag, the camera direction is taken only for the first
                            // aim. After that the stored direction is kept.
                            if (!consumableAimed)
                            {
                                Vector3 direction = gameManager.CameraController.DirectionHorizontal;
                                direction.Normalize();
                                consumableTrajectory.direction = direction;
                            }
                        }
                        
                        
                        Vector3 start = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                        limitCircle.localPosition = start;
                        Vector3 end = start + consumableTrajectory.direction;
                        // The zone sits one unit along the direction from the feet, pulled back to
                        // any geometry the linecast meets on the way.
                        if (Physics.Linecast(start, end, out RaycastHit hit, trajectoryLayerMask))
                        {
                            end = hit.point;
                        }

                        zone.localPosition = end;
                    }

                    zone.localPosition += Vector3.up * 0.1f;
                    // Marked as aimed so the next frame keeps this trajectory instead of
                    // auto-targeting again.
                    consumableAimed = true;
                    UpdateAlpha();
                    zoneMaterial.SetColor("_TintColor", new Color(alpha, 0f, 0f));
                    trajectory.startColor = new Color(1f, 0f, 0f, alpha);
                    trajectory.endColor = new Color(1f, 0f, 0f, alpha);
                    // On an uncanceled release the avatar faces the throw. Projectiles are
                    // launched under the local client id, and other items are placed at the zone
                    // position. Either way, the chosen consumable is then used.
                    if (!consumables.CurrentHandler.Pressed && !consumables.canceled)
                    {
                        gameManager.AvatarManager.LocalAvatar.WishDirection = consumableTrajectory
                                                                                  .direction.normalized;
                        if (cid.Projectile)
                        {
                            gameManager.grenadeManager.Launch(consumableTrajectory,
                                gameManager.AvatarManager.LocalAvatar.chosenConsumable,
                                gameManager.LocalClientId);
                        }
                        else
                        {
                            gameManager.consumablesManger.SetConsumable(gameManager.AvatarManager.LocalAvatar,
                                zone.localPosition);
                        }

                        gameManager.consumablesManger.UseChosenConsumable(gameManager.AvatarManager.LocalAvatar);
                    }

                    // Every release, canceled or not, ends aiming and returns to the Shoot weapon.
                    if (!consumables.CurrentHandler.Pressed)
                    {
                        ResetConsumableAim();
                        zone.gameObject.SetActive(false);
                        trajectory.gameObject.SetActive(false);
                        limitCircle.gameObject.SetActive(false);
                        gameManager.AvatarManager.LocalAvatar.CurWeaponType =
                            AvatarController.WeaponType.Shoot;
                    }

                    break;
                }

                // Direction items are aimed straight by AimStraight. Their direction is then
                // flattened and shown with the rocket zone marker.
                case ConsumableTarget.Direction:
                    AimStraight();
                    Vector3 d = consumableTrajectory.direction;
                    d.y = 0;
                    consumableTrajectory.direction = d;
                    rocketZone.gameObject.SetActive(true);
                    rocketZone.localPosition = gameManager.AvatarManager.LocalAvatar.character.transform.position;
                    rocketZone.localRotation = Quaternion.LookRotation(consumableTrajectory.direction);
                    UpdateAlpha();
                    
                    if (!consumables.CurrentHandler.Pressed && !consumables.canceled)
                    {
                        // On release the direction snaps to the nearest suitable enemy within 30°
                        // and 20 units, if there is one.
                        if (GetBestProjectileDirection(consumableTrajectory.direction, out Vector3 forceDirection))
                        {
                            consumableTrajectory.direction = forceDirection;
                        }
                        
                        gameManager.AvatarManager.LocalAvatar.WishDirection = consumableTrajectory
                                                                                  .direction.normalized;
                        if (cid.Projectile)
                        {
                            gameManager.grenadeManager.Launch(consumableTrajectory,
                                gameManager.AvatarManager.LocalAvatar.chosenConsumable,
                                gameManager.LocalClientId);
                        }

                        gameManager.consumablesManger.UseChosenConsumable(gameManager.AvatarManager.LocalAvatar);
                    }

                    if (!consumables.CurrentHandler.Pressed)
                    {
                        ResetConsumableAim();
                        rocketZone.gameObject.SetActive(false);
                        gameManager.AvatarManager.LocalAvatar.CurWeaponType =
                            AvatarController.WeaponType.Shoot;
                    }

                    break;
            }
        }

        /// <summary>
        /// Finds the nearest visible, on-camera, non-StaminaRestore avatar within 20 units and 30°
        /// of sourceDir, and returns its unit center-to-center direction, vertical part included.
        /// It returns false when nothing qualifies or there is no local avatar.
        /// </summary>
        private bool GetBestProjectileDirection(Vector3 sourceDir, out Vector3 bestDir)
        {
            bestDir = Vector3.zero;
            float distance = float.MaxValue;
            AvatarController local = gameManager.AvatarManager.LocalAvatar;
            if (local == null)
            {
                return false;
            }
            foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
            {
                if(avatar.id==local.id)
                    continue;

                bool isUndamageable = avatar.CurrentState == AvatarController.State.StaminaRestore;
                if (!isUndamageable && avatar.Visible && avatar.character.IsVisibleForCameras)
                {
                    Vector3 dir = avatar.character.center.position - local.character.center.position;
                    float dist = dir.sqrMagnitude;
                    // 400 is compared with a squared distance, so the limit is 20 units.
                    if (dist > 400f)
                        continue;
                    // Candidates farther than the current best are skipped, and an equal distance
                    // lets a later avatar replace the best.
                    if (dist > distance)
                        continue;
                    dir = dir.normalized;
                    float angle = Vector3.Angle(sourceDir, dir);
                    if (angle > 30f)
                        continue;
                    distance = dist;
                    bestDir = dir;
                }
            }

            // A zero bestDir means no candidate was accepted.
            return bestDir != Vector3.zero;
        }

        /// <summary>
        /// Fits a throw arc whose apex is x above the launch point and lands at the target's ground
        /// height. It samples the arc at 10 points, cutting it short at the first obstacle, and
        /// moves the zone to the landing spot. The result goes into consumableTrajectory and
        /// points.
        /// </summary>
        private void CalculatePorabolicTrajectory(Vector3 direction, float distance)
        {
            Vector3 worldPosition = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            limitCircle.localPosition = worldPosition;
            Vector3 worldTarget = worldPosition + direction * distance;
            // The ground under the target is found by casting down from maxHeight above it over
            // twice that length. On a miss, the landing is taken at the bottom of the ray.
            Ray ray = new Ray(worldTarget + Vector3.up * Settings.Instance.grenadeSettings.maxHeight, Vector3.down);
            float maxDistance = Settings.Instance.grenadeSettings.maxHeight * 2;
            if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, trajectoryLayerMask))
            {
                worldTarget = hit.point;
            }
            else
            {
                worldTarget = ray.origin + ray.direction * maxDistance;
            }

            // Launch starts 1.7 above the feet, so y is the landing height relative to the hand.
            // For example, flat ground gives -1.7.
            consumableTrajectory.startPosition = worldPosition + Vector3.up * 1.7f;
            float y = worldTarget.y - consumableTrajectory.startPosition.y;
            consumableTrajectory.distance = distance;
            // The apex height is the higher of 0 and y, plus 0.3 of the distance, so it always
            // clears the landing point.
            float x = Mathf.Max(0f, y) + 0.3f * consumableTrajectory.distance;
            // Height along the arc is a·s² + b·s. Its peak is -b²/(4a) = x, and choosing the plus
            // root makes s = distance fall on the descending side at height y.
            consumableTrajectory.b = 2 * x * (1 + Mathf.Sqrt(1 - y / x)) / consumableTrajectory.distance;
            // For example, distance 10 and y -1.7 give x 3, b ≈ 1.351 and a ≈ -0.152, and at s =
            // 10 the height is about -1.70.
            consumableTrajectory.a = -0.25f * consumableTrajectory.b * consumableTrajectory.b / x;
            zone.localPosition = worldTarget;
            // Ten points give nine equal steps. For example, a distance of 9 gives one unit per
            // step.
            int count = 10;
            float deltaDistance = consumableTrajectory.distance / (count - 1);
            Vector3 start = consumableTrajectory.startPosition;
            float currentDistance = 0f;
            points.Clear();
            points.Add(start);

            // The direction is stored before sampling because the loop reads it from
            // consumableTrajectory.
            consumableTrajectory.direction = direction;

            for (int i = 1; i < count; i++)
            {
                currentDistance += deltaDistance;
                Vector3 position = consumableTrajectory.startPosition + consumableTrajectory.direction * currentDistance;
                position.y += (consumableTrajectory.a * currentDistance + consumableTrajectory.b) * currentDistance;
                // Each segment is linecast. On the first hit the arc ends there, the zone moves to
                // the hit, and distance becomes the horizontal range to the hit so the launched
                // projectile matches the drawn arc.
                if (Physics.Linecast(start, position, out hit, trajectoryLayerMask))
                {
                    points.Add(hit.point);
                    zone.localPosition = hit.point;
                    Vector3 v = hit.point - consumableTrajectory.startPosition;
                    v.y = 0;
                    consumableTrajectory.distance = v.magnitude;
                    break;
                }

                points.Add(position);
                start = position;
            }

            // The flag makes this one call seed the drag distance from the distance passed in.
            if (setInitialConsumableDistanceFlag)
            {
                initialConsumableDistance = distance;
                setInitialConsumableDistanceFlag = false;
            }
        }

        /// <summary>
        /// Aims a straight-line consumable. Dragging sets the direction from the camera, with Dash
        /// and Roll items bending gradually toward a target near the stick direction. Without a
        /// drag, the first frame auto-targets. The shot is then cut at obstacles and stored as a
        /// flat trajectory.
        /// </summary>
        private void AimStraight()
        {
            ConsumableItemData cid = (ConsumableItemData)Settings.Instance.itemSettings.Items[gameManager.AvatarManager.LocalAvatar.chosenConsumable].data;
            Vector3 start = gameManager.AvatarManager.LocalAvatar.character.center.transform.position;
            // A drag steers from the camera. Dragging down reverses it, as in the Point branch.
            if (consumables.CurrentHandler.Magnitude > 0f)
            {
                Vector3 direction = gameManager.CameraController.DirectionHorizontal;
                direction *= consumables.CurrentHandler.Direction.y;
                direction.Normalize();
                // Dash and Roll look for a target roughly along the previous stick direction,
                // since BestTarget rejects targets whose dot with it is below 0.7.
                if (cid.Dash || cid.Roll)
                {
                    if (BestTarget(gameManager.AvatarManager.LocalAvatar.character.center.position, gameManager.AvatarManager.LocalAvatarId,
                        out Vector3 vector, out _, inputDirection))
                    {
                        // The weight shrinks with the turn since the last frame. A 90° turn gives
                        // a dot of 0 and resets it, while steady aim keeps it.
                        lockWeight *= Mathf.Max(0f, Vector3.Dot(direction, inputDirection));
                        // The weight then grows by deltaTime up to 1, so a steady drag reaches
                        // full lock in one second.
                        lockWeight = Mathf.Min(lockWeight + Time.deltaTime, 1f);
                        consumableTrajectory.direction = Vector3.Lerp(direction, vector.normalized, lockWeight);
                    }
                    else
                    {
                        lockWeight = 0f;
                        consumableTrajectory.direction = direction;
                    }
                }
                else
                {
                    lockWeight = 0f;
                    consumableTrajectory.direction = direction;
                }

                // Remembered for the next frame's target filter and turn check.
                inputDirection = direction;
            }
            else
            {
                lockWeight = 0f;
                // Without a drag, the direction is chosen only once. Later frames keep the stored
                // one.
                if (!consumableAimed)
                {
                    // Non-dash items auto-target from the weapon muzzle when there is one, or from
                    // the body center otherwise.
                    Vector3 source = gameManager.AvatarManager.LocalAvatar.primaryWeapon.bulletSpawn != null
                        ? gameManager.AvatarManager.LocalAvatar.primaryWeapon.bulletSpawn.position
                        : gameManager.AvatarManager.LocalAvatar.character.center.position;
                    // Dash and Roll never auto-target without a drag and go straight ahead.
                    if (!cid.Dash && !cid.Roll &&
                        BestTarget(source, gameManager.AvatarManager.LocalAvatarId, out Vector3 vector, out _))
                    {
                        vector.y = 0;
                        consumableTrajectory.direction = vector.normalized;
                    }
                    else
                    {
                        consumableTrajectory.direction =
                            gameManager.AvatarManager.LocalAvatar.character.transform.forward;
                    }
                }
            }

            consumableAimed = true;

            Vector3 end = start + consumableTrajectory.direction * cid.ReachDistance;
            // The usable length is ReachDistance plus any item modifier's range.
            float distance = cid.ReachDistance;
            if (gameManager.AvatarManager.LocalAvatar.GetItemModifier(
                gameManager.AvatarManager.LocalAvatar.chosenConsumable, out ItemModifier consItemModifier))
            {
                distance = cid.ReachDistance + consItemModifier.range;
            }

            // Dash and Roll sweep a 0.5 sphere so the body stops before walls. Other items use a
            // thin linecast.
            if (cid.Dash || cid.Roll)
            {
                if (Physics.SphereCast(start,
                        0.5f, consumableTrajectory.direction,
                        out RaycastHit hit, distance, trajectoryLayerMask))
                {
                    end = hit.point;
                    distance = hit.distance;
                }
            }
            else
            {
                if (Physics.Linecast(start, end, out RaycastHit hit, trajectoryLayerMask))
                {
                    end = hit.point;
                    distance = hit.distance;
                }
            }

            // Dash and Roll start from the feet, other items from the body center. a and b are
            // zero because the path is a straight line.
            consumableTrajectory.startPosition = cid.Dash || cid.Roll 
                ? gameManager.AvatarManager.LocalAvatar.character.transform.position 
                : start;
            consumableTrajectory.distance = distance;
            consumableTrajectory.a = 0f;
            consumableTrajectory.b = 0f;
        }

        /// <summary>
        /// Clears the fade, the aimed mark and the cancel flag so the next consumable starts fresh
        /// with auto-targeting.
        /// </summary>
        private void ResetConsumableAim()
        {
            alpha = 0f;
            consumableAimed = false;
            consumables.canceled = false;
        }

        /// <summary>
        /// Fades the indicators toward 1 while aiming and toward 0 after a cancel, clamped to 0..1.
        /// </summary>
        private void UpdateAlpha()
        {
            // At 2 per second a full fade takes half a second.
            const float speed = 2f;
            if (consumables.canceled)
            {
                alpha -= Time.deltaTime * speed;
                if (alpha < 0f)
                {
                    alpha = 0f;
                }
            }
            else
            {
                alpha += Time.deltaTime * speed;
                if (alpha > 1f)
                {
                    alpha = 1f;
                }
            }
        }

        /// <summary>
        /// Picks a target near the camera direction for consumable aiming. Vehicles driven by
        /// someone else come first. Only when no vehicle qualifies are avatars and then, unless
        /// isAuto, enemy turret mines considered. bestAimDirection is the unnormalized offset from
        /// localPlayerCenter, and aimDirection, when given, rejects candidates whose unit direction
        /// has a dot below 0.7 with it.
        /// </summary>
        internal bool BestTarget(Vector3 localPlayerCenter, int localPlayerId, out Vector3 bestAimDirection, out Vector3 bestTarget, Vector3? aimDirection = null, bool isAuto = false, bool invisible = false)
        {
            Vector3 cameraDirectionHorizontal = gameManager.CameraController.DirectionHorizontal;
            cameraDirectionHorizontal.y = 0;
            cameraDirectionHorizontal.Normalize();
            // Nearest wins, and float.MaxValue means nothing was found.
            float bestDistanceSqr = float.MaxValue;
            bestAimDirection = Vector3.zero;
            bestTarget = Vector3.zero;
            bool bestIsVehicle = false;
            // The vehicle angle test uses the full 3D direction against the flattened camera
            // direction, so height difference widens the angle.
            foreach (KeyValuePair<int, Vehicle.Vehicle> pair in gameManager.VehicleManager.vehicles)
            {
                if (!pair.Value.Destroyed && pair.Value.DriverId != 0 &&
                    pair.Value.DriverId != gameManager.AvatarManager.LocalAvatarId)
                {
                    Vector3 vehicleDirection = (pair.Value.center.position - localPlayerCenter).normalized;
                    float autoAimMaxAngle = Settings.Instance.playerSettings.newAutoAimMaxAngle;
                    if (gameManager.AvatarManager.LocalAvatar.InStealthMode)
                    {
                        autoAimMaxAngle *= Settings.Instance.stealthSettings.maxAutoAimAngleMultiplierInStealthMode; 
                    }
                    if (Vector3.Angle(cameraDirectionHorizontal, vehicleDirection) <= autoAimMaxAngle)
                    {
                        if (aimDirection == null || !(Vector3.Dot(vehicleDirection, aimDirection.Value) < 0.7f))
                        {
                            // The ray starts one unit behind the center and runs 10 units. Only
                            // vehicles whose body is the first hit within about 9 units of the
                            // center qualify.
                            if (Physics.Raycast(new Ray(localPlayerCenter - vehicleDirection, vehicleDirection), out RaycastHit hit, 10f,
                                aimVehicleLayerMask) && gameManager.VehicleManager
                                .GetVehicleByGameObject(hit.collider.GetColliderParent()) == pair.Value)
                            {
                                Vector3 target = pair.Value.center.position;
                                float distance = target.SqrDistance(localPlayerCenter);
                                if (distance < bestDistanceSqr)
                                {
                                    bestDistanceSqr = distance;
                                    bestAimDirection = target - localPlayerCenter;
                                    bestTarget = target;
                                    bestIsVehicle = true;
                                }
                            }
                        }
                    }
                }
            }

            // Obstruction mask that ignores the Player, Bounding, Shield and Item layers.
            int LayerMaskAuto()
            {
                return ~LayerMask.GetMask("Player", "Bounding", "Shield", "Item");
            }

            if (!bestIsVehicle)
            {
                // A non-Knee avatar beats any Knee avatar whatever the distance. Within the same
                // kind, the nearer one wins. For example, a kneeling enemy at 3 is replaced by a
                // standing one at 10, and a kneeling one at 2 afterward is rejected.
                bool bestIsAlive = false;
                foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
                {
                    if (avatar.id != localPlayerId
                        && avatar.CurrentState != AvatarController.State.StaminaRestore)
                    {
                        // invisible lets hidden or off-camera avatars through the visibility test.
                        if (avatar.Visible && avatar.character.IsVisibleForCameras || invisible)
                        {
                            Vector3 target = avatar.character.center.position;
                            Vector3 direction = target - localPlayerCenter;
                            float autoAimMaxAngle = avatar.GetAvatarNewAutoAimMaxAngle();
                            if (gameManager.AvatarManager.LocalAvatar.InStealthMode)
                            {
                                autoAimMaxAngle *= Settings.Instance.stealthSettings.maxAutoAimAngleMultiplierInStealthMode; 
                            }

                            if (Vector3.Angle(cameraDirectionHorizontal, direction) <= autoAimMaxAngle)
                            {
                                float distance = direction.sqrMagnitude;
                                bool alive = avatar.CurrentState != AvatarController.State.Knee;
                                if (distance < bestDistanceSqr && bestIsAlive == alive ||
                                    !bestIsAlive && alive)
                                {
                                    float dist = Mathf.Sqrt(distance);
                                    direction /= dist;
                                    if (aimDirection == null || !(Vector3.Dot(direction, aimDirection.Value) < 0.7f))
                                    {
                                        // The ray starts one unit behind the center and is
                                        // extended by one unit, so it ends exactly at the target's
                                        // center. Any hit on a non-excluded layer along the way
                                        // disqualifies the target.
                                        if (!Physics.Raycast(localPlayerCenter - direction, direction, dist + 1f,
                                            LayerMaskAuto()))
                                        {
                                            bestDistanceSqr = distance;
                                            bestAimDirection = target - localPlayerCenter;
                                            bestTarget = target;
                                            bestIsAlive = alive;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // With isAuto set, mines are never considered.
                if (!isAuto)
                {
                    foreach (MineManager.Mine mine in gameManager.mineManager.mines)
                    {
                        if (mine.state == MineManager.MineState.Turret && mine.peer != localPlayerId)
                        {
                            Vector3 target = mine.transform.position;
                            Vector3 direction = target - localPlayerCenter;
                            float autoAimMaxAngle = Settings.Instance.playerSettings.newAutoAimMaxAngle;
                            if (gameManager.AvatarManager.LocalAvatar.InStealthMode)
                            {
                                autoAimMaxAngle *= Settings.Instance.stealthSettings.maxAutoAimAngleMultiplierInStealthMode; 
                            }

                            if (Vector3.Angle(cameraDirectionHorizontal, direction) <= autoAimMaxAngle)
                            {
                                float distance = direction.sqrMagnitude;
                                // Mines compete by distance alone, so a nearer mine can replace
                                // even a standing avatar.
                                if (distance < bestDistanceSqr)
                                {
                                    float dist = Mathf.Sqrt(distance);
                                    direction /= dist;
                                    if (aimDirection == null || !(Vector3.Dot(direction, aimDirection.Value) < 0.7f))
                                    {
                                        if (!Physics.Raycast(localPlayerCenter - direction, direction, dist + 1f,
                                            LayerMaskAuto()))
                                        {
                                            bestDistanceSqr = distance;
                                            bestAimDirection = target - localPlayerCenter;
                                            bestTarget = target;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return bestDistanceSqr != float.MaxValue;
        }
        
        
        /// <summary>
        /// Same search as BestTarget without the camera-angle limits or the standing-over-kneeling
        /// preference, so the nearest clear candidate in any direction wins. Its obstruction mask
        /// also ignores PlayerHitCollider and the laser hit layers.
        /// </summary>
        internal bool BestTargetWithoutCam(Vector3 localPlayerCenter, int localPlayerId, out Vector3 bestAimDirection, out Vector3 bestTarget, Vector3? aimDirection = null, bool isAuto = false, bool invisible = false)
        {
            float bestDistanceSqr = float.MaxValue;
            bestAimDirection = Vector3.zero;
            bestTarget = Vector3.zero;
            bool bestIsVehicle = false;
            foreach (KeyValuePair<int, Vehicle.Vehicle> pair in gameManager.VehicleManager.vehicles)
            {
                if (!pair.Value.Destroyed && pair.Value.DriverId != 0 &&
                    pair.Value.DriverId != gameManager.AvatarManager.LocalAvatarId)
                {
                    Vector3 vehicleDirection = (pair.Value.center.position - localPlayerCenter).normalized;

                    if (aimDirection == null || !(Vector3.Dot(vehicleDirection, aimDirection.Value) < 0.7f))
                    {
                        if (Physics.Raycast(new Ray(localPlayerCenter - vehicleDirection, vehicleDirection), out RaycastHit hit, 10f,
                            aimVehicleLayerMask) && gameManager.VehicleManager
                            .GetVehicleByGameObject(hit.collider.GetColliderParent()) == pair.Value)
                        {
                            Vector3 target = pair.Value.center.position;
                            float distance = target.SqrDistance(localPlayerCenter);
                            if (distance < bestDistanceSqr)
                            {
                                bestDistanceSqr = distance;
                                bestAimDirection = target - localPlayerCenter;
                                bestTarget = target;
                                bestIsVehicle = true;
                            }
                        }
                    }
                }
            }

            // Besides the layers in BestTarget's mask, PlayerHitCollider and
            // AvatarController.laserHitLayerMask are also removed, so they do not block.
            int LayerMaskAuto()
            {
                return ~LayerMask.GetMask("Player", "Bounding", "Shield", "Item", "PlayerHitCollider") & ~AvatarController.laserHitLayerMask;
            }

            if (!bestIsVehicle)
            {
                foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
                {
                    if (avatar.id != localPlayerId && avatar.CurrentState != AvatarController.State.StaminaRestore)
                    {
                      if (avatar.Visible && avatar.character.IsVisibleForCameras || invisible)
                        {
                            Vector3 target = avatar.character.center.position;
                            Vector3 direction = target - localPlayerCenter;
                            float distance = direction.sqrMagnitude;
                            // Only distance orders candidates here. A later, nearer avatar or mine
                            // replaces the current best.
                            if (distance < bestDistanceSqr)
                            {
                                float dist = Mathf.Sqrt(distance);
                                direction /= dist;
                                if (aimDirection == null || !(Vector3.Dot(direction, aimDirection.Value) < 0.7f))
                                {
                                    if (!Physics.Raycast(localPlayerCenter - direction, direction, dist + 1f,
                                        LayerMaskAuto()))
                                    {
                                        bestDistanceSqr = distance;
                                        bestAimDirection = target - localPlayerCenter;
                                        bestTarget = target;
                                    }
                                }
                            }

                        }
                    }
                }

                if (!isAuto)
                {
                    foreach (MineManager.Mine mine in gameManager.mineManager.mines)
                    {
                        if (mine.state == MineManager.MineState.Turret && mine.peer != localPlayerId)
                        {
                            Vector3 target = mine.transform.position;
                            Vector3 direction = target - localPlayerCenter;
                         
                            float distance = direction.sqrMagnitude;
                            if (distance < bestDistanceSqr)
                            {
                                float dist = Mathf.Sqrt(distance);
                                direction /= dist;
                                if (aimDirection == null || !(Vector3.Dot(direction, aimDirection.Value) < 0.7f))
                                {
                                    if (!Physics.Raycast(localPlayerCenter - direction, direction, dist + 1f,
                                        LayerMaskAuto()))
                                    {
                                        bestDistanceSqr = distance;
                                        bestAimDirection = target - localPlayerCenter;
                                        bestTarget = target;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return bestDistanceSqr != float.MaxValue;
        }

        /// <summary>
        /// Maps inputs to vehicle controls for the avatar in seat 1 only. Throttle and steer are
        /// sent as -1, 0 or 1, and brake is always false.
        /// </summary>
        private void Vehicle()
        {
            AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
            // Only seat 1 drives. Other seats leave the controls untouched.
            if (localAvatar.VehicleSeatId != 1)
            {
                return;
            }

            Client.Game.Vehicle.Vehicle vehicle = gameManager.VehicleManager.GetVehicle(localAvatar.VehicleId);
            
            // Brake or S takes priority over throttle or W, so pressing both gives -1.
            int throttleInput = 0;
            if (brakeButton.IsPressed || Input.GetKey(KeyCode.S))
            {
                throttleInput = -1;
            }
            else if (throttleButton.IsPressed || Input.GetKey(KeyCode.W))
            {
                throttleInput = 1;
            }

            vehicle.controls.throttle = throttleInput;
            int steerInput = 0;
            // The steer joystick needs more than 0.2 in either direction before it counts. Smaller
            // deflection means straight ahead.
            if (steerJoystick.Input > 0.2)
            {
                steerInput = 1;
            }
            else if (steerJoystick.Input < -0.2)
            {
                steerInput = -1;
            }

            vehicle.controls.steer = steerInput;
            vehicle.controls.brake = false;
        }

        /// <summary>
        /// Click handler for the vehicle button. It enters the nearest vehicle when on foot, leaves
        /// when in a vehicle, and does nothing in any other state.
        /// </summary>
        private void VehicleButtonPressed()
        {
            AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
            if (localAvatar.CurrentState == AvatarController.State.Foot)
            {
                gameManager.AvatarManager.LocalAvatar.TryEnterInNearestVehicle();
            }
            else if (localAvatar.CurrentState == AvatarController.State.InVehicle)
            {
                gameManager.AvatarManager.LocalAvatar.LeaveFromVehicle();
            }
        }
    }
}
