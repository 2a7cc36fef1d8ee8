/*
 * Builds and drives the in-match HUD. The constructor instantiates the game canvas, a dialog
 * canvas and a kill-message canvas from Resources prefabs, looks up child widgets by path, and
 * wraps the joysticks and HP bars in alpha-scale concealers. Update advances fades and timers by
 * Time.deltaTime, so it is meant to run once per frame: it refreshes the stamina button and the
 * canvas fade, then registered IUpdatable observers, and returns early while there is no local
 * client before updating the remaining widgets in a fixed order. Kill and player counters keep
 * state shared across several Update helpers. Enemy and turret HP bars and death markers come from
 * pools that grow on demand and are reused by index each frame.
 */
namespace Client.Game.HUD
{
	using System.Collections;
	using System.Collections.Generic;
	using UI;
	using UI.Concealers;
	using UI.Concealers.Builders;
	using HUD.MatchFinished;
	using HUD.ReloadingIndicator;
	using HUD.WeaponSlots;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using MonoBehaviours;
	using MonoBehaviours.ProgressBar;
	using Models;
	using ResourceManager;
	using Zone;
	using Map;
	using Items;
	using Vehicle;

	/// <summary>
	/// Acts as the observable for IUpdatable objects: anything registered through AddObserver has
	/// its Update called from this class's Update, after the stamina and fade logic and before the
	/// local-client early return.
	/// </summary>
	internal class HUDView : UI.IObservable<IUpdatable>
	{

		/// <summary>
		/// One builder is reused for several concealers; each BuildConcealer call reads the
		/// TargetObject and IsVisibleAtStart values set just before it, so the order of those
		/// assignments decides each concealer's starting visibility.
		/// </summary>
		private AlphaScaleConcealerBuilder alphaScaleConcealerBuilder;
		/// <summary>
		/// Full-canvas overlay that Update fades out and destroys; the field is null from then on,
		/// which is why Update checks it first.
		/// </summary>
		private Image black;
		public readonly Map.Minimap minimap;
		public readonly Map.Map map;
		public readonly PickUpLootViewManager pickUpView;
		public readonly GameManager gameManager;

		/// <summary>
		/// Bars for enemies and turrets, handed out by index each frame; entries past the count
		/// used in a frame are deactivated rather than destroyed.
		/// </summary>
		private List<HPBar> progressbarsPool = new List<HPBar>();
		private List<Transform> deathMarkerPool = new List<Transform>();
		private HPBar hpBarPrefab;

		public readonly HPBar playerHPProgressBar;
		private readonly HPBar armorProgressBar;
		private readonly AlphaElement localPlayerMessageElement;
		private readonly Animation messageAnim;
		private const string messageMovementAnimName = "MessageMovement";

		private readonly ITextMeshProUGUIAdapter playerMessage;
		private readonly ProgressBarBehaviour vehicleHPProgressBar;

		private readonly AirdropView airdropView;
		private readonly StealthImage stealthImage;
		public readonly PlayerZoneSchemeView zoneSchemeView;

		public readonly Canvas canvas;
		internal readonly CanvasGroup canvasGroup;
		private readonly PlayerDamagedIndicator damageIndicator;
		public readonly MatchFinishedScreen matchFinishedScreen;
		private readonly KneeStateEnemiesUI kneeStateEnemiesUI;
		private readonly PassiveSkills passiveSkills;
		private readonly HaveNoAmmoIndicator haveNoAmmoIndicator;
		internal readonly Transform zoneWorldMarker;
		private readonly NoiseMarkerView noiseMarkerView;

		/// <summary>
		/// Size of the crosshair captured at construction; UpdateAim never shrinks the crosshair
		/// below this width.
		/// </summary>
		private float aimImageDefaultWidth;
		private Vector3 aimPosition;
		private bool aimEnabled;
		private readonly Image aimImage;
		private readonly Image aimImage2;

		private readonly ObjectTrackerForUI trackerForHPBar;
		internal readonly WeaponSlots.WeaponSlots weaponSlots;
		internal readonly Consumables consumables;
		private int lastKillsAmount;
		private readonly ITextMeshProUGUIAdapter killsCounterLabel;
		private readonly ITextMeshProUGUIAdapter playersLeftLabel;
		private readonly GameObject statsBg;

		private readonly Animator killsDiffAnimator;
		private readonly ITextMeshProUGUIAdapter killsDiffLabel;
		private readonly ITextMeshProUGUIAdapter playersDiffLabel;

		public readonly Joystick moveJoystick;
		public readonly Joystick shootJoystick;
		public readonly SteerJoystick steerJoystick;
		public readonly ExtendedButton brakeButton;
		public readonly ExtendedButton throttleButton;
		public readonly ActivateButton activateButton;
		public readonly RespawnTimer respawnTimer;
		public readonly ConsumeProgress consumeProgress;
		private readonly ReloadingIndicator.ReloadingIndicatorsManager reloadingIndicators;

		internal readonly SettingsWindow settings;
		private BuffView buffView;

		/// <summary>
		/// Read every frame in Update for the next zone's centre and radius; it holds whatever
		/// SetSafeZoneInfo last stored.
		/// </summary>
		private Zone.ZoneInfo safeZoneInfo;


		/// <summary>
		/// Stays true while the hide animation is still playing after the button click, so the HUD
		/// stays disabled until the dialog is fully gone.
		/// </summary>
		internal bool DialogIsVisible
		{
			get { return dialogIsVisible || dialogAnimation.isPlaying; }
		}

		private readonly IObjectConcealer joysticksConcealer;
		private readonly IObjectConcealer vehicleHPProgressbarConcealer;
		private readonly IObjectConcealer playerHPProgressbarConcealer;

		/// <summary>
		/// Maps a bool onto the concealer: the getter reads the concealer's visibility and the
		/// setter calls Hide or Show, the same pattern as the two properties below.
		/// </summary>
		private bool JoysticksHidden
		{
			get { return !joysticksConcealer.IsVisible; }
			set
			{
				if (value) joysticksConcealer.Hide();
				else joysticksConcealer.Show();
			}
		}

		private bool PlayerHPProgressbarHidden
		{
			get { return !playerHPProgressbarConcealer.IsVisible; }
			set
			{
				if (value) playerHPProgressbarConcealer.Hide();
				else playerHPProgressbarConcealer.Show();
			}
		}

		private bool VehicleHPProgressbarHidden
		{
			get { return !vehicleHPProgressbarConcealer.IsVisible; }
			set
			{
				if (value) vehicleHPProgressbarConcealer.Hide();
				else vehicleHPProgressbarConcealer.Show();
			}
		}

		private readonly Animation notificationAnimation;
		private readonly Animation dialogAnimation;
		private bool dialogIsVisible;
		private readonly ITextMeshProUGUIAdapter notificationText;
		private readonly ITextMeshProUGUIAdapter dialogMessageText;
		private readonly ITextMeshProUGUIAdapter dialogButtonText;
		private readonly Image notificationImage;
		/// <summary>
		/// Time.time when the current notification was shown; 0 means no hide is pending.
		/// </summary>
		private float notificationCurrentShowTime;
		private float notificationShowTime;
		/// <summary>
		/// Time.time of the last local player message; cleared to 0 only once the element reports
		/// it is hidden.
		/// </summary>
		private float localPlayerMessageShowTime;
		internal readonly ShotProgressIndicator shotProgressIndicator;
		internal readonly Image autoShotProgressImage;
		internal readonly RectTransform autoShotProgressImageRectTransform;
		private DisconnectWindow connectionWindow;

		private readonly List<IUpdatable> observers = new List<IUpdatable>();
		public readonly Description description;


		private readonly GameObject killCanvasObject;
		private readonly Animator[] killMessageAnimators;
		private readonly ParticleSystem[] killMessageParticleSystems;
		/// <summary>
		/// Victim names waiting to be shown; UpdateKillMessage takes one per 3-second cycle.
		/// </summary>
		private readonly Queue<string> killMessageQueue = new Queue<string>();
		private readonly ITextMeshProUGUIAdapter killMessageText;
		private readonly Vector3 killMessageTextOriginPos;
		private bool killMessageAnimatorPlay;
		/// <summary>
		/// Starts past the 3-second cycle so that the first queued kill message shows on the next
		/// frame instead of waiting.
		/// </summary>
		private float killMessageLifeTime = 100f;
		private int killsDiffValue;

		private int playersDiffValue;
		private float lastKillsDiffShowTime;
		private float lastPlayersDiffShowTime;

		private readonly Image sprintButtonImage;
		private readonly Image sprintButtonChildImage;
		internal readonly PressableButton knifeButton;

		internal bool weaponAimMode;

		internal readonly SprintButton sprintButton;

		private readonly Image staminaImage;
		/// <summary>
		/// Blend factor between the blue and red stamina colours, kept in 0..1 by Update.
		/// </summary>
		private float staminaColorProgress;

		/// <summary>
		/// Last alive-player count written to the label; starting at 0 makes the first nonzero
		/// count from the game manager update the text.
		/// </summary>
		private int lastAlivePlayersCount;


		internal enum NotificationType
		{
			Default,
			Chest,
			FirstWeaponPickedUp,
			SecondWeaponPickedUp,
			GrenadePickedUp,
			MedkitPickedUp,
			MinePickedUp,
			EnemyDetected,
			ZoneDetected,
			ZoneMoved,
			ZoneMoveComplete,
			Airdrop
		}

		public HUDView(GameManager gameManager)
		{
			// The canvas must exist first, because almost every widget below is found or
			// instantiated under its transform.
			this.canvas = GameObject.Instantiate(Resources.Load<Canvas>("Prefabs/UI/HUD/GameCanvas"));
			canvasGroup= canvas.GetComponent<CanvasGroup>();
			// The HUD starts invisible and non-interactive; UpdateDisableGeneralCanvas later fades
			// it in at 2 alpha per second, so a full fade-in takes 0.5 s.
			canvasGroup.alpha = 0f;
			canvasGroup.interactable = false;
			canvas.transform.Find("FPSCounter").GetComponent<FPSCounter>().gameManager = gameManager;

			airdropView = new AirdropView(this);

			hpBarPrefab = Resources.Load<HPBar>("Prefabs/UI/HUD/HPBar");


			this.playerHPProgressBar = GameObject.Instantiate(hpBarPrefab, canvas.transform, false);
			playerHPProgressBar.SetHealth(1, 1);
			// The armor bar is a child of the player bar, so it moves with it;
			// UpdateLocalAvatarInfo shows it only while Armor is above 0.
			this.armorProgressBar = playerHPProgressBar.transform.FindChildComponent<HPBar>("ArmorProgressbar");
			this.armorProgressBar.gameObject.SetActive(false);
			var messageObj = playerHPProgressBar.transform.Find("Message").gameObject;
			this.playerMessage = messageObj.GetComponent<ITextMeshProUGUIAdapter>();
			localPlayerMessageElement = messageObj.GetComponent<AlphaElement>();
			messageAnim = localPlayerMessageElement.GetComponent<Animation>();

			vehicleHPProgressBar = canvas.transform.FindChildComponent<ProgressBarBehaviour>("CarHPProgressbar");

			// The vehicle bar starts full, at 100 percent.
			this.vehicleHPProgressBar.SetFillerSizeAsPercentage(100);

			this.stealthImage = new StealthImage(this);

			// The tracker keeps the player HP bar positioned over a world target plus the
			// configured offset; the target is assigned in UpdateLocalAvatarInfo.
			this.trackerForHPBar = new ObjectTrackerForUI(this.canvas,Camera.main)
			{
				Offset = Settings.Instance.playerHpProgressbarOffset
			};
			trackerForHPBar.SetUITarget((RectTransform) playerHPProgressBar.transform);

			this.gameManager = gameManager;

			this.alphaScaleConcealerBuilder = new AlphaScaleConcealerBuilder(this);

			damageIndicator = new PlayerDamagedIndicator(this);
			this.pickUpView = new PickUpLootViewManager(this, alphaScaleConcealerBuilder);

			// Puts the player bar after every child added so far, so it draws above them; pooled
			// enemy bars are later inserted at its sibling index and therefore land underneath it.
			playerHPProgressBar.transform.SetAsLastSibling();

			this.weaponSlots = new WeaponSlots.WeaponSlots(this)
			{
				OnReloadButtonClick = this.OnReloadWeaponButton
			};

			this.moveJoystick = canvas.transform.FindChildComponent<Joystick>("Joysticks/Move");
			this.shootJoystick = canvas.transform.FindChildComponent<Joystick>("Joysticks/Look");
			this.steerJoystick = new SteerJoystick(this);
			this.brakeButton = canvas.transform.FindChildComponent<ExtendedButton>("BrakeButton");
			this.brakeButton.pressOnPointerEnter = true;
			this.throttleButton = canvas.transform.FindChildComponent<ExtendedButton>("ThrottleButton");
			this.throttleButton.pressOnPointerEnter = true;

			var knifeButtonObj=GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/KnifeButton"),canvas.transform,false);
			this.knifeButton = knifeButtonObj.GetComponent<PressableButton>();

			var sprintButtonObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/SprintButton"), canvas.transform, false);
			this.sprintButton = sprintButtonObj.GetComponent<SprintButton>();
			this.sprintButtonImage = sprintButtonObj.GetComponentInChildren<Image>();
			this.sprintButtonChildImage = sprintButtonObj.transform.Find("Image").GetComponentInChildren<Image>();
			this.staminaImage = sprintButtonImage.transform.Find("Stamina").GetComponent<Image>();

			float moveJoystickWidth = ((RectTransform)moveJoystick.transform.Find("Origin")).rect.width;
			// Reach is the Origin width scaled by window width over monitor width. With an Origin
			// of 200, Screen.width 1280 and a 1920 monitor, the move reach is 200 * 1280 * 0.33 /
			// 1920 = 44 and the shoot reach is about 133.3; at native full-screen the ratio is 1.
			moveJoystick.maxDistance = moveJoystickWidth * Screen.width * 0.33f / Screen.currentResolution.width;

			float shootJoystickWidth = ((RectTransform)shootJoystick.transform.Find("Origin")).rect.width;
			shootJoystick.maxDistance = shootJoystickWidth * Screen.width / Screen.currentResolution.width;
			// 15% of the reach in pixels (30 for a reach of 200); Joystick compares deadZone with the
			// knob offset as a fraction of the reach.
			shootJoystick.deadZone = shootJoystick.maxDistance * 0.15f;

			kneeStateEnemiesUI = new KneeStateEnemiesUI(canvas);
			activateButton = new ActivateButton(this);
			zoneSchemeView = new PlayerZoneSchemeView(gameManager.CameraController, canvas.transform, this.alphaScaleConcealerBuilder);

			respawnTimer = new RespawnTimer(this);

			this.statsBg = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/StatsBg"), canvas.transform,false);

			killsCounterLabel = GameObject.Instantiate(Resources.Load<GameObject>(ResourcesInfo.killsCounterLabelPrefab), canvas.transform, false).GetComponent<ITextMeshProUGUIAdapter>();
			playersLeftLabel = GameObject.Instantiate(Resources.Load<GameObject>(ResourcesInfo.playersLeftLabel), canvas.transform, false).GetComponent<ITextMeshProUGUIAdapter>();
			this.killsDiffAnimator = killsCounterLabel.GameObject.GetComponent<Animator>();
			playersDiffLabel = playersLeftLabel.GameObject.transform.Find<ITextMeshProUGUIAdapter>("Diff");
			killsDiffLabel = killsCounterLabel.GameObject.transform.Find<ITextMeshProUGUIAdapter>("Diff");

			matchFinishedScreen = new MatchFinishedScreen();

			minimap = new Map.Minimap(this);

			this.canvas.transform.Find("RedVignette").SetAsLastSibling(); //чтобы было поверх optical sight и поверх death marker

			// True applies to the joysticks and the player HP bar; it is switched to false before
			// the vehicle bar is built, so only that bar starts hidden.
			alphaScaleConcealerBuilder.IsVisibleAtStart = true;
			alphaScaleConcealerBuilder.TargetObject = this.canvas.transform.Find("Joysticks").gameObject;
			joysticksConcealer = alphaScaleConcealerBuilder.BuildConcealer();

			alphaScaleConcealerBuilder.TargetObject = playerHPProgressBar.gameObject;
			playerHPProgressbarConcealer = alphaScaleConcealerBuilder.BuildConcealer();


			alphaScaleConcealerBuilder.IsVisibleAtStart = false;
			alphaScaleConcealerBuilder.TargetObject = vehicleHPProgressBar.gameObject;
			vehicleHPProgressbarConcealer = alphaScaleConcealerBuilder.BuildConcealer();

			var descriptionPrefab = Resources.Load<Description>("Prefabs/UI/HUD/Description");
			description=GameObject.Instantiate(descriptionPrefab, canvas.transform);

			consumables = new Consumables(this);
			consumeProgress = new ConsumeProgress(this);

			aimImage = canvas.transform.FindChildComponent<Image>("Target");
			aimImageDefaultWidth = aimImage.rectTransform.rect.width;
			aimImage2 = canvas.transform.FindChildComponent<Image>("Target2");

			this.connectionWindow = canvas.transform.FindChildComponent<DisconnectWindow>("ConnectionWindow");
			this.buffView = canvas.transform.FindChildComponent<BuffView>("BuffView");
			this.buffView.gameManager = gameManager;

			var notificationPrefab = Resources.Load<GameObject>("Prefabs/UI/HUD/Notification");
			notificationAnimation = GameObject.Instantiate(notificationPrefab, canvas.transform, false).GetComponent<Animation>();
			notificationText = notificationAnimation.transform.Find<ITextMeshProUGUIAdapter>("Text");
			notificationImage = notificationAnimation.transform.Find<Image>("Mask/Image");

			var dialogCanvasPrefab = Resources.Load<GameObject>("Prefabs/UI/HUD/DialogCanvas");
			var dialogCanvasObject = GameObject.Instantiate(dialogCanvasPrefab);
			dialogAnimation = dialogCanvasObject.GetComponentInChildren<Animation>();
			dialogMessageText = dialogCanvasObject.transform.Find<ITextMeshProUGUIAdapter>("Dialog/Message");
			dialogButtonText = dialogCanvasObject.transform.Find<ITextMeshProUGUIAdapter>("Dialog/Button/Text");
			var button = dialogCanvasObject.transform.Find<Button>("Dialog/Button");
			// Clicking starts the hide animation and clears the flag; DialogIsVisible stays true
			// until the animation stops playing.
			button.onClick.AddListener(() =>
			{
				dialogAnimation.Play("DialogHide");
				dialogIsVisible = false;
			});
			// The dismiss button is only active in Tutorial mode.
			if (gameManager.gameMode != GameManager.GameMode.Tutorial)
				button.gameObject.SetActive(false);

			var killCanvasPrefab = Resources.Load<Canvas>("Prefabs/UI/HUD/KillCanvas");
			var killCanvasInstance = GameObject.Instantiate(killCanvasPrefab);
			killCanvasObject = killCanvasInstance.gameObject;
			killMessageAnimators = killCanvasObject.GetComponentsInChildren<Animator>();
			killMessageParticleSystems = killCanvasObject.GetComponentsInChildren<ParticleSystem>();
			killMessageText = killCanvasInstance.transform.Find<ITextMeshProUGUIAdapter>("Message");
			killMessageTextOriginPos = killMessageText.GameObject.transform.localPosition;
			// The kill canvas stays inactive until UpdateKillMessage dequeues a message.
			killCanvasObject.SetActive(false);

			map = new Map.Map(this);

			// Moves the connection window after the children added up to here; overlays
			// instantiated later in this constructor, such as Black, still come after it.
			connectionWindow.transform.SetAsLastSibling();
			// The "as" cast leaves the reference null when the game manager is not a
			// MultiplayerGameManager.
			connectionWindow.multiplayerGameManager = this.gameManager as MultiplayerGameManager;

			settings = new SettingsWindow(this);


			// Tutorial strips the minimap, the counters, the FPS counter, the settings button, the
			// weapon slots and the move joystick; BalanceTest below removes only the first three.
			if (gameManager.gameMode == GameManager.GameMode.Tutorial)
			{
				minimap.Disable();
				killsCounterLabel.Enabled = playersLeftLabel.Enabled = false;
				canvas.transform.Find("FPSCounter").gameObject.SetActive(false);
				settings.settingsButtonObject.SetActive(false);
				weaponSlots.SetVisible(false);
				moveJoystick.gameObject.SetActive(false);
			}

			if (gameManager.gameMode == GameManager.GameMode.BalanceTest)
			{
				minimap.Disable();
				killsCounterLabel.Enabled = playersLeftLabel.Enabled = false;
				canvas.transform.Find("FPSCounter").gameObject.SetActive(false);
			}

			var prefab = Resources.Load<GameObject>("Prefabs/ZoneWorldMarker");
			zoneWorldMarker = GameObject.Instantiate(prefab).transform;
			zoneWorldMarker.gameObject.SetActive(false);

			shotProgressIndicator = new ShotProgressIndicator(canvas);

			var autoShotProgressImagePrefab = Resources.Load<GameObject>("Prefabs/UI/HUD/AutoShotProgressImage");
			autoShotProgressImage = GameObject.Instantiate(autoShotProgressImagePrefab, canvas.transform, false).GetComponent<Image>();
			autoShotProgressImage.enabled = false;
			autoShotProgressImageRectTransform = (RectTransform)autoShotProgressImage.transform;

			this.noiseMarkerView = new NoiseMarkerView(gameManager);


			this.black = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/Black"), canvas.transform, false).GetComponent<Image>();

			passiveSkills = new PassiveSkills(canvas.transform);

			// Slot 0 is wired to the widgets from GetReloadingProgressImage(true) and slot 1 to
			// those from false; the laser indicator is added first.
			reloadingIndicators = new ReloadingIndicatorsManager(this.gameManager.AvatarManager)
				.AddImplementor(new LaserReloadingIndicator(gameManager.Laser, canvas))
				.AddImplementor(new SlotReloadingIndicator(0, weaponSlots.GetReloadingProgressImage(true), weaponSlots.GetReloadingObj(true)))
				.AddImplementor(new SlotReloadingIndicator(1, weaponSlots.GetReloadingProgressImage(false), weaponSlots.GetReloadingObj(false)));

			// The loaded prefab is replaced by its instance, which is parented under the player HP
			// bar so it follows that bar on screen.
			haveNoAmmoIndicator = Resources.Load<HaveNoAmmoIndicator>("Prefabs/UI/HUD/HaveNoAmmoIndicator");
			haveNoAmmoIndicator = HaveNoAmmoIndicator.Instantiate(haveNoAmmoIndicator, playerHPProgressBar.transform, false);
		}

		public void AddObserver(IUpdatable observer)
		{
			// Duplicate registrations are ignored, so each observer is updated at most once per
			// frame.
			if (observers.Contains(observer))
				return;

			observers.Add(observer);
		}

		public void RemoveObserver(IUpdatable observer)
		{
			// Removes the first match; nothing happens if the observer was not registered.
			observers.Remove(observer);
		}

		public void Update()
		{
			// Keyboard shortcuts: F6 queues a sample kill message, and P loads the main menu and
			// returns before anything else in this frame runs.
			if (Input.GetKeyDown(KeyCode.F6))
				ShowKillMessage("Killed player");
			if (Input.GetKeyDown(KeyCode.P))
			{
				Main.LoadMainMenu(true, true);
				return;
			}

			reloadingIndicators.Update();

			var localAvatar = gameManager.AvatarManager.LocalAvatar;
			UpdateDisableGeneralCanvas(localAvatar);

			haveNoAmmoIndicator.Update(localAvatar);

			if (localAvatar != null)
			{
				// A negative index from PeekItem means no primary weapon, so aim mode is dropped
				// and the shoot joystick is hidden below.
				if(localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) < 0)
					weaponAimMode = false;

				// The blend rises at 7 per second while stamina must be restored and falls at 10
				// per second otherwise, so going from 0 to 1 takes about 0.14 s and returning
				// takes 0.1 s.
				if (!localAvatar.requiredStaminaRestore)
				{
					staminaColorProgress -= Time.deltaTime * 10f;
					if (staminaColorProgress < 0f)
						staminaColorProgress = 0f;
				}
				else
				{
					staminaColorProgress += Time.deltaTime * 7f;
					if (staminaColorProgress > 1f)
						staminaColorProgress = 1f;
				}
				Color32 minStaminaColor = new Color32(62, 167, 255, 170);
				Color32 maxStaminaColor = new Color32(255, 60, 60, 170);
				staminaImage.color = Color.Lerp(minStaminaColor, maxStaminaColor, staminaColorProgress);

				// Image.fillAmount is clamped to 0..1, so stamina is shown as a fraction of 1.
				staminaImage.fillAmount = localAvatar.stamina / 1f;

				// The sprint button is greyed out whenever sprinting is unavailable: stamina is
				// recovering or the avatar is not on foot.
				if (localAvatar.requiredStaminaRestore || localAvatar.CurrentState != AvatarController.State.Foot)
				{
					sprintButtonImage.color = Color.gray;
					sprintButtonChildImage.color = Color.gray;

				}
				else
				{
					sprintButtonImage.color = localAvatar.IsSprint ? Color.cyan : Color.white;
					sprintButtonChildImage.color = Color.white;
				}
			}

			if (black != null)
			{
				Color c = black.color;
				// The fade step is capped at 0.05, so a long frame cannot skip the fade; from
				// alpha 1 it lasts at least 20 frames, about one second at normal frame rates.
				float deltaTime = Time.deltaTime;
				if (deltaTime > 0.05f)
					deltaTime = 0.05f;
				c.a -= deltaTime;
				if (c.a <= 0)
				{
					GameObject.Destroy(black.gameObject);
					black = null;
				}
				else
					black.color = c;
			}

			// Iterates by index so that null entries can be removed in place; the i-- keeps the
			// element that shifts into slot i from being skipped.
			for (int i = 0; i < observers.Count; i++)
			{
				if (observers[i] == null)
				{
					Debug.LogWarning("Observer == null, removing it from the list...");
					observers.RemoveAt(i--);
					continue;
				}

				observers[i].Update();
			}

			var localClient = gameManager.LocalClient;
			// Everything below needs a local client; without one, only the work above has run this
			// frame.
			if (localClient == null)
				return;

			pickUpView.Update();
			steerJoystick.Update();
			damageIndicator.Update();

			respawnTimer.Update();
			minimap.Update();
			
			map.Update();
			trackerForHPBar.Update();
			stealthImage.Update();

			consumeProgress.Update();
			consumables.Update();

			UpdateLocalPlayerInfo(localClient);
			UpdateLocalAvatarInfo(localAvatar);
			//обизательно делать после того как UpdateLocalPlayerInfo и до UpdateKillMessage()
			//чтобы значение lastKillAmount было посчитанное и kills показывалось на пол секунды ранше playersLeftLabel
			UpdatePlayersLeftLabel();
			UpdateDiffLabels();
			UpdateEnemiesProgressbars();
			UpdateKillMessage();

			kneeStateEnemiesUI.Update(gameManager.AvatarManager.LocalAvatar, gameManager.AvatarManager.avatars);

			if (localClient.level > 1)
				passiveSkills.SetSkills(localClient.passiveSkillSet);

			matchFinishedScreen.Update();
			airdropView.Update();

			settings.Update();

			if (localAvatar != null) weaponSlots.Update(localAvatar);

			UpdateAim(localAvatar);

			// The hide animation starts once showTime seconds have passed and the show animation
			// has finished; resetting the timestamp to 0 keeps it from being replayed.
			if (notificationCurrentShowTime > 0 && Time.time - notificationCurrentShowTime > notificationShowTime && !notificationAnimation.isPlaying)
			{
				notificationAnimation.Play("NotificationHide");
				notificationCurrentShowTime = 0f;
			}

			if (localPlayerMessageShowTime > 0 && Time.time - localPlayerMessageShowTime > 3f)
			{
				// Hide is called each frame after 3 seconds until the element reports it is
				// hidden, and only then is the timer cleared.
				localPlayerMessageElement.Hide();
				if(localPlayerMessageElement.IsHidden)
					localPlayerMessageShowTime = 0f;
			}

			if (this.gameManager.gameMode != GameManager.GameMode.Tutorial && localAvatar != null)
			{
				// The zone centre is stored as a 2D point whose y maps to world z and which is
				// shifted by MapOffset; both ends are flattened to y = 0 so that only the
				// horizontal distance counts.
				var avatarPosition = localAvatar.character.transform.position;
				avatarPosition.y = 0;
				Vector3 zoneDirection = new Vector3(safeZoneInfo.nextZone.center.x, 0f, safeZoneInfo.nextZone.center.y)
					+ gameManager.MapOffset
					- avatarPosition;                
                zoneDirection.y = 0f;

				// Comparing squared lengths avoids a square root; inside the next zone's radius
				// the marker is hidden.
				if (zoneDirection.sqrMagnitude < safeZoneInfo.nextZone.radius * safeZoneInfo.nextZone.radius)
				{
					if (zoneWorldMarker.gameObject.activeSelf)
						zoneWorldMarker.gameObject.SetActive(false);
				}
				else
				{
					if (!zoneWorldMarker.gameObject.activeSelf)
						zoneWorldMarker.gameObject.SetActive(true);
					zoneDirection.Normalize();
					// The yaw comes from atan2(x, z): direction (0, 0, 1) gives 0 degrees and (1,
					// 0, 0) gives 90, turning the marker toward the zone around the avatar.
					var rotationAngle = Mathf.Atan2(zoneDirection.x, zoneDirection.z) * Mathf.Rad2Deg;
					zoneWorldMarker.transform.position = localAvatar.character.transform.position;
					zoneWorldMarker.transform.rotation = Quaternion.Euler(0f, rotationAngle, 0);

				}
				// Noise markers are updated only outside Tutorial mode and while a local avatar
				// exists.
				noiseMarkerView.Update();
			}
		}

		internal void SetSafeZoneInfo(ZoneInfo safeZoneInfo)
		{
			// Update reads the stored nextZone each frame to place the zone marker.
			this.safeZoneInfo = safeZoneInfo;
		}

		internal void ShowLocalPlayerMessage(string text, bool moveAnim = false)
		{
			// Each call restarts the 3-second timer that Update uses to hide the message, so
			// repeated calls keep it visible.
			localPlayerMessageShowTime = Time.time;
			localPlayerMessageElement.Show();
			playerMessage.Text = text;
			if(moveAnim)
				messageAnim.Play(messageMovementAnimName);
		}

		private void UpdateDisableGeneralCanvas(AvatarController localAvatar)
		{
			// The HUD is greyed out and blocks no input while a dialog shows, while there is no
			// avatar, during the None and Parachute states, or on the match-finished screen.
			var disable = DialogIsVisible
			              || localAvatar == null
			              || (localAvatar.CurrentState == AvatarController.State.None)
			              || (localAvatar.CurrentState == AvatarController.State.Parachute)
			              || matchFinishedScreen.IsVisible;

			canvasGroup.interactable = !disable;
			canvasGroup.blocksRaycasts = !disable;
			var alpha = canvasGroup.alpha;
			// Alpha moves by 2 per second in either direction and is clamped to 0..1, so a full
			// fade in or out takes half a second.
			alpha = Mathf.Clamp01(alpha + (disable ? -Time.deltaTime * 2 : Time.deltaTime * 2));
			canvasGroup.alpha = alpha;

			// Disabling releases the move joystick and turns off the weapon slots canvas;
			// re-enabling does not restore that canvas here, UpdateLocalAvatarInfo does.
			if (disable)
			{
				moveJoystick.Reset(true);
				consumables.Hide();
				weaponSlots.canvas.enabled = false;
			}
			else
				consumables.Show();
		}

		internal void ShowNotification(NotificationType type, string text, float showTime = 5f)
		{
			// Restarts the display timer; Update plays the hide animation once showTime seconds
			// have elapsed.
			notificationCurrentShowTime = Time.time;

			notificationShowTime = showTime;
			notificationAnimation.Play("NotificationShow");
			notificationText.Text = text;
		}

		internal void ShowDialog(string messageText, string buttonText)
		{
			dialogAnimation.Play("DialogShow");
			dialogMessageText.Text = messageText;
			dialogButtonText.Text = buttonText;
			// The flag keeps the HUD disabled through UpdateDisableGeneralCanvas until the dialog
			// button clears it.
			dialogIsVisible = true;
		}

		internal void HideNotification()
		{
			// A zero show time lets Update start the hide on the next frame, as soon as the show
			// animation is no longer playing.
			notificationShowTime = 0;
		}

		private void UpdatePlayersLeftLabel()
		{
			// Only a change rewrites the label and bumps the diff counter, so a steady count costs
			// nothing per frame.
			if (lastAlivePlayersCount != gameManager.alivePlayersCount)
			{
				lastAlivePlayersCount = gameManager.alivePlayersCount;
				playersDiffValue ++;
				playersLeftLabel.Text = gameManager.alivePlayersCount.ToString();
			}
		}

		private void UpdateDiffLabels()
		{
			// Each label pulses and fades over 3 s: t reaches 1 at 0.5 s and sin(t * PI) goes 0,
			// 1, 0, so the font size runs 44, 55, 44 (at 0.25 s it is 55). Alpha holds at 1 until
			// 2.5 s and reaches 0 at 3 s (0.5 at 2.75 s); after that the label is disabled and its
			// counter reset.
			var passTime = Time.time - this.lastKillsDiffShowTime;
			if (passTime > 3f)
			{
				killsDiffLabel.Enabled = false;
				killsDiffValue = 0;
			}
			else
			{
				float t = Mathf.Min(passTime, 0.5f) / 0.5f;
				killsDiffLabel.FontSize = Mathf.Lerp(44f, 55f, Mathf.Sin(t * Mathf.PI));
				var color = killsDiffLabel.Color;
				color.a = 1f - Mathf.InverseLerp(2.5f, 3f, passTime);
				killsDiffLabel.Color = color;
			}

			passTime = Time.time - this.lastPlayersDiffShowTime;
			if (passTime > 3f)
			{
				playersDiffLabel.Enabled = false;
				playersDiffValue = 0;
			}
			else
			{
				float t = Mathf.Min(passTime, 0.5f) / 0.5f;
				playersDiffLabel.FontSize = Mathf.Lerp(44f, 55f, Mathf.Sin(t * Mathf.PI));
				var color = playersDiffLabel.Color;
				color.a = 1f - Mathf.InverseLerp(2.5f, 3f, passTime);
				playersDiffLabel.Color = color;
			}
		}

		public void UpdateAimSettings(Vector3 aimPos, bool isEnabled)
		{
			// Only stores the values; UpdateAim applies the position and fades the crosshair every
			// frame.
			this.aimEnabled = isEnabled;
			this.aimPosition = aimPos;
		}

		private void UpdateLocalPlayerInfo(PlayerInfo playerInfo)
		{
			// A null player counts as 0 kills; any change, up or down, bumps the diff counter.
			int kills = 0;
			if (playerInfo != null)
			{
				kills = playerInfo.kills;
			}

			
			if (lastKillsAmount != kills)
			{
				killsDiffValue++;
				lastKillsAmount = kills;
			}
		}

		private void UpdateKillMessage()
		{
			// The previous lifetime is kept so that the 2.5-second mark triggers the counter
			// animation exactly once per message.
			var oldLifeTime = this.killMessageLifeTime;
			killMessageLifeTime += Time.deltaTime;

			// The flag is set on the frame the message crosses 2.5 s and is handled on the next
			// call. The animator speed is multiplied by 1.1 on every kill and compounds: after 5
			// kills it is about 1.61 times the start.
			if (killMessageAnimatorPlay)
			{
				killMessageAnimatorPlay = false;

				killsDiffAnimator.SetTrigger("Play");
				killsDiffAnimator.speed *= 1.1f;

				// Single-digit counts are padded with two spaces.
				if (lastKillsAmount < 10)
					killsCounterLabel.Text = "  " + lastKillsAmount;
				else killsCounterLabel.Text = this.lastKillsAmount.ToString();

				var color = this.killsCounterLabel.Color;
				color.a = 0;
				killsCounterLabel.Color = color;
			}

			if (killMessageLifeTime >= 3f)
			{
				// With nothing queued the canvas is hidden and the method returns, so the lifetime
				// keeps growing and the next queued name shows on the next frame.
				if (this.killMessageQueue.Count == 0)
				{
					killCanvasObject.SetActive(false);
					return;
				}

				// Starting a new message drops any pending counter trigger; the message then
				// restarts at lifetime 0 from its origin position, with every animator and
				// particle system restarted.
				killMessageAnimatorPlay = false;

				this.killMessageLifeTime = 0;

				killMessageText.Text = LocalizationManager.GetFormat("kill_message", killMessageQueue.Dequeue());
				killMessageText.GameObject.transform.localPosition = killMessageTextOriginPos;

				killCanvasObject.SetActive(true);

				foreach (var anim in killMessageAnimators)
					anim.SetTrigger("Start");
				foreach (var ps in killMessageParticleSystems)
					ps.Play();
			}

			// Timeline of a 3 s message: before 0.4 s it is invisible at scale 5; from 0.4 to 0.7
			// s it fades in and shrinks (at 0.55 s the alpha is 0.5 and the scale 3); it then
			// holds until 2.7 s; and by 3 s it fades out while sliding up to (450, 150) from its
			// origin.
			if (killMessageLifeTime <= 0.7f)
			{
				Color c = this.killMessageText.Color;
				var t = Mathf.Max(killMessageLifeTime - 0.4f, 0f);

				c.a = t / (0.7f - 0.4f);
				killMessageText.Color = c;

				var t2 = Mathf.Lerp(5f, 1f, c.a);
				killMessageText.GameObject.transform.localScale = new Vector3(t2, t2, t2);
			}
			else if (killMessageLifeTime <= 2.7f)
			{
				Color c = killMessageText.Color;
				c.a = 1f;
				killMessageText.Color = c;

				killMessageText.GameObject.transform.localScale = Vector3.one;

				if (this.killMessageLifeTime > 2.5f && oldLifeTime <= 2.5f)
					this.killMessageAnimatorPlay = true;
			}
			else
			{
				Color c = killMessageText.Color;
				c.a = 1f - Mathf.InverseLerp(2.7f, 3f, killMessageLifeTime);

				killMessageText.Color = c;
				killMessageText.GameObject.transform.localScale = Vector3.one;
				killMessageText.GameObject.transform.localPosition = Vector3.Lerp(killMessageTextOriginPos,
					killMessageTextOriginPos + new Vector3(450f, 150f, 0), 1f - c.a);
			}
		}

		internal void ShowKillMessage(string victimName)
		{
			// Names are shown one at a time, each for about 3 s, by UpdateKillMessage.
			killMessageQueue.Enqueue(victimName);
		}

		private void UpdateLocalAvatarInfo(AvatarController localAvatar)
		{
			if (localAvatar == null) return;

			if (trackerForHPBar.Target != localAvatar.character.transform)
				trackerForHPBar.Target = localAvatar.character.head;

			if (gameManager.gameMode != GameManager.GameMode.Tutorial)
			{
				// The swap to vehicle controls runs only while the steer concealer is hidden, so
				// it happens once per vehicle entry rather than every frame.
				if (localAvatar.CurrentState == AvatarController.State.InVehicle)
				{
					if (!steerJoystick.concealer.IsVisible)
					{
						steerJoystick.concealer.Show();
						brakeButton.gameObject.SetActive(true);
						throttleButton.gameObject.SetActive(true);
						moveJoystick.gameObject.SetActive(false);
						shootJoystick.gameObject.SetActive(false);
					}
				}
				else
				{
					// Finishing counts as a knee state for hiding the shoot joystick and the roll
					// button.
					bool isKnee = localAvatar.CurrentState == AvatarController.State.Knee
								  || localAvatar.CurrentState == AvatarController.State.Finishing;

					bool finishing_state = localAvatar.CurrentState == AvatarController.State.Finishing;

					if (steerJoystick.concealer.IsVisible)
					{
						steerJoystick.concealer.Hide();
						brakeButton.gameObject.SetActive(false);
						throttleButton.gameObject.SetActive(false);
					}

					//погасить стрелок и остальные элементы, в зависимости от состояния персонажа (в коллапс)
					shootJoystick.gameObject.SetActive(!isKnee && weaponAimMode && localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon)>=0);
					consumables.SetRollButtonEnabled(!isKnee);

					//выключать джойстик только в состоянии finishing, (иначе баги)
					if (moveJoystick.gameObject.activeSelf == finishing_state)
					{
						moveJoystick.OnPointerUp(new PointerEventData(EventSystem.current));
						moveJoystick.gameObject.SetActive(!finishing_state);
					}
													   
					// The stats background and the minimap follow the same edge-triggered toggle.
					// The minimap is touched only in Normal mode, leaving other modes' minimap
					// settings alone.
					if(statsBg.gameObject.activeSelf == finishing_state)
					{
						statsBg.gameObject.SetActive(!finishing_state);
						if (gameManager.gameMode == GameManager.GameMode.Normal)
						{
							if(finishing_state)
								minimap.Disable();
							else
								minimap.Enable();
						}
					}

					var zoneState = gameManager.ZoneInfoProcessor.GetZoneInfo(0f).state;
					// The zone scheme is shown only in the two BlueRed zone states and never while
					// finishing.
					zoneSchemeView.Enabled = !finishing_state && (zoneState == ZoneState.BlueRedStatic || zoneState == ZoneState.BlueRedDynamic);
				}
			}
			else
			{
				shootJoystick.gameObject.SetActive(weaponAimMode && localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) >= 0);
			}

			// && binds tighter than ||, so the slots hide when the state is none of the five
			// listed states, or the map is open, or the match-finished screen is visible.
			bool weaponSlotesShouldBeHiden = localAvatar.CurrentState != AvatarController.State.Foot 
											 && localAvatar.CurrentState != AvatarController.State.UsingConsumable 
											 && localAvatar.CurrentState != AvatarController.State.Stunned 
											 && localAvatar.CurrentState != AvatarController.State.Dash
											 && localAvatar.CurrentState != AvatarController.State.Gush
											|| map.Enabled
											|| matchFinishedScreen.IsVisible;
			
			// The canvas is written only when its state actually has to change.
			if (weaponSlots.canvas.enabled == weaponSlotesShouldBeHiden)
				weaponSlots.canvas.enabled = !weaponSlotesShouldBeHiden;

			if (weaponSlotesShouldBeHiden || map.Enabled)
				consumables.Hide();
			else
				consumables.Show();

			// The HP bar hides in the None and Finishing states, and the vehicle bar shows only in
			// a vehicle; UpdateVehicleProgressbar below depends on this flag being set first.
			PlayerHPProgressbarHidden = localAvatar.CurrentState == AvatarController.State.None
										|| localAvatar.CurrentState == AvatarController.State.Finishing;
			VehicleHPProgressbarHidden = localAvatar.CurrentState != AvatarController.State.InVehicle;

			UpdateVehicleProgressbar(localAvatar);

			this.playerHPProgressBar.SetHealth(localAvatar.Health,localAvatar.MaxHealth);
			this.armorProgressBar.SetHealth(localAvatar.Armor, localAvatar.MaxArmor);

			damageIndicator.Update(localAvatar);
			armorProgressBar.gameObject.SetActive(localAvatar.Armor > 0);

			passiveSkills.Enabled = !weaponSlotesShouldBeHiden;
		}

		private void UpdateVehicleProgressbar(AvatarController localAvatar)
		{
			// Hidden bars are skipped, and a vehicle that cannot be found leaves the bar at its
			// last value.
			if (VehicleHPProgressbarHidden) return;
			var vehicle = gameManager.VehicleManager.GetVehicle(localAvatar.VehicleId);

			if (vehicle != null)
			{
				// The float casts give a fractional percentage: health 150 of 200 yields 75.
				vehicleHPProgressBar.SetFillerSizeAsPercentage((float)vehicle.health / (float)vehicle.MaxHealth * 100);
			}
		}

		private void UpdateAim(AvatarController localAvatar)
		{
			// Starting from the brighter of the two images, alpha rises at 4 per second (0.25 s to
			// full) and falls at 0.5 per second (2 s to clear). The first image is held at alpha 0
			// and only the second shows, tinted with the first's colour.
			float targetAlpha = Mathf.Max(this.aimImage.color.a, this.aimImage2.color.a);

			if (this.aimEnabled)
				targetAlpha += Time.deltaTime * 4;
			else
				targetAlpha -= Time.deltaTime*0.5f;

			targetAlpha = Mathf.Clamp01(targetAlpha);

			this.aimImage.color = new Color(aimImage.color.r, aimImage.color.g, aimImage.color.b, 0);
			this.aimImage2.color = new Color(aimImage.color.r, aimImage.color.g, aimImage.color.b, targetAlpha);

			this.aimImage.transform.position = this.aimPosition;
			this.aimImage2.transform.position = this.aimPosition;

			if (localAvatar != null)
			{
				// Recoil widens the crosshair only above 2: with a default width of 100 and recoil
				// 3, the width is max(100, 150) = 150. The second image's height stays at 1.3
				// times the default.
				float w = Mathf.Max(this.aimImageDefaultWidth,localAvatar.recoilController.Recoil * this.aimImageDefaultWidth * 0.5f);

				if (aimImage.rectTransform.rect.width != w)
					this.aimImage.rectTransform.sizeDelta = new Vector2(w, w);

				this.aimImage2.rectTransform.sizeDelta = new Vector2(w, this.aimImageDefaultWidth * 1.3f);

				// Leaving the on-foot state or switching away from a shooting weapon turns aiming
				// off; the crosshair then fades over the following frames until UpdateAimSettings
				// enables it again.
				if (localAvatar.CurrentState != AvatarController.State.Foot
					|| localAvatar.CurWeaponType != AvatarController.WeaponType.Shoot) this.aimEnabled = false;
			}
		}

		private void OnReloadWeaponButton()
		{
			var localAvatar = gameManager.AvatarManager.LocalAvatar;
			if (localAvatar == null)
				return;

			// Reloading is allowed only on foot with a primary weapon, and only when the inventory
			// holds more than zero of that weapon's base item; ContainsKey comes first so the
			// indexer is read only for a key that is present.
			if (localAvatar.CurrentState != AvatarController.State.Foot)
				return;

			int itemIndex = localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
			if (itemIndex >= 0)
			{
				var item = Settings.Instance.itemSettings.Items[itemIndex];
				int baseItemId = item.baseItem;
				if (localAvatar.Inventory.ContainsKey(baseItemId) && localAvatar.Inventory[baseItemId] > 0)
				{
					localAvatar.ReloadWeapon();
				}
			}
		}

		private void UpdateEnemiesProgressbars()
		{
			int pIdx = 0; //progressbar idx
			int dIdx = 0; //death marker idx

			// Two cursors walk the pools: pIdx is shared by enemy and turret bars, and dIdx by
			// death markers. Knocked-down, finishing and inactive enemies get no bar.
			for (int i = 0; i < gameManager.AvatarManager.avatars.Count; ++i)
			{
				var avatar = gameManager.AvatarManager.avatars[i];

				if (!avatar.isLocalAvatar &&
					avatar.character.IsVisibleForCameras &&
					avatar.CurrentState != AvatarController.State.None &&
					avatar.CurrentState != AvatarController.State.Finishing &&
					avatar.CurrentState != AvatarController.State.Knee)
				{
					var obj = GetHPProgressbar(pIdx++);
					if (!obj.gameObject.activeSelf)
						obj.gameObject.SetActive(true);
					obj.SetHealth(avatar.Health,avatar.MaxHealth);
					// The colour is reset to red on every use because a pooled bar may have been
					// green on an earlier frame while it showed an owned turret.
					obj.SetFillColor(Color.red);

					// Dividing by the canvas scale factor turns screen pixels into canvas units:
					// screen x 960 at scale 2 gives 480.
					Vector3 screenPos = Camera.main.WorldToScreenPoint(avatar.character.head.position) / canvas.scaleFactor;

					((RectTransform)obj.transform).anchoredPosition = new Vector2(screenPos.x, screenPos.y) + Settings.Instance.enemyHpProgressbarOffset;

					// Death markers are drawn only for avatars whose id is in the local avatar's
					// markedAvatars, placed with their own offset at the same screen point.
					if (gameManager.AvatarManager.LocalAvatar != null
						&& gameManager.AvatarManager.LocalAvatar.markedAvatars.Contains(avatar.id))
					{
						var deathMarker = GetDeathMarker(dIdx);
						++dIdx;

						((RectTransform)deathMarker).anchoredPosition = new Vector2(screenPos.x, screenPos.y) + Settings.Instance.deathMarkerOffset;
					}
				}
			}

			for (int i = 0; i < gameManager.mineManager.mines.Count; ++i)
			{
				var mine = gameManager.mineManager.mines[i];
				if (mine.state == MineManager.MineState.Turret && mine.visibleInFog)
				{
					var obj = GetHPProgressbar(pIdx++);

					// A turret owned by the local avatar gets a green bar and any other turret a
					// red one; the bar sits one unit above the mine and uses the player bar
					// offset.
					if (mine.peer == gameManager.AvatarManager.LocalAvatarId)
						obj.SetFillColor(Color.green);
					else
						obj.SetFillColor(Color.red);

					if (!obj.gameObject.activeSelf)
						obj.gameObject.SetActive(true);

					obj.SetHealth(mine.health, MineManager.MineHealth);

					Vector3 screenPos = Camera.main.WorldToScreenPoint(mine.transform.position + new Vector3(0, 1f, 0)) / canvas.scaleFactor;

					((RectTransform)obj.transform).anchoredPosition = new Vector2(screenPos.x, screenPos.y) + Settings.Instance.playerHpProgressbarOffset;
				}
			}

			// Pool entries past the last one used this frame are deactivated, so bars for avatars
			// or turrets that are no longer shown disappear.
			for (int i = pIdx; i < progressbarsPool.Count; ++i)
			{
				if (progressbarsPool[i].gameObject.activeSelf)
					progressbarsPool[i].gameObject.SetActive(false);
			}

			for (int i = dIdx; i < deathMarkerPool.Count; ++i)
			{
				if (deathMarkerPool[i].gameObject.activeSelf)
					deathMarkerPool[i].gameObject.SetActive(false);
			}
		}

		private HPBar GetHPProgressbar(int idx)
		{
			// The pool grows until the index exists and never shrinks. Each new bar is inserted at
			// the player bar's sibling index, which pushes the player bar one place later so it
			// stays drawn above the enemy bars.
			while (progressbarsPool.Count <= idx)
			{
				var newHPProgressBar = GameObject.Instantiate(hpBarPrefab, canvas.transform, false);
				newHPProgressBar.transform.SetSiblingIndex(playerHPProgressBar.transform.GetSiblingIndex());
				newHPProgressBar.transform.Find("ArmorProgressbar").gameObject.SetActive(false);
				newHPProgressBar.SetFillColor(Color.red);
				progressbarsPool.Add(newHPProgressBar);
			}

			return progressbarsPool[idx];
		}

		private Transform GetDeathMarker(int idx)
		{
			// New markers become the canvas's first child, so they draw beneath every other HUD
			// element; fetching a marker also reactivates it.
			while (deathMarkerPool.Count <= idx)
			{
				var newMarker
					= GameObject.Instantiate(
						Resources.Load<Transform>("Prefabs/DeathMarker"), canvas.transform, false);

				newMarker.SetAsFirstSibling(); //под death marker'ом находиться progress bar

				deathMarkerPool.Add(newMarker);
			}

			var marker = deathMarkerPool[idx];
			marker.gameObject.SetActive(true);

			return marker;
		}
	}
}
