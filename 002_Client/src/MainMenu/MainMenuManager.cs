/*
 * Runs the lobby's main menu. The constructor builds or looks up every window, 3D scene object and
 * helper, wires their events to handler methods here and to lobby network events, and picks the
 * first screen from any pending match result. Update must be called each frame: it buys feature
 * access automatically, keeps the search screen in step with connection and matchmaking state,
 * updates every window, refreshes views when profile versions change, places tutorial masks and
 * handles the escape key. Screen switches go through ShowView, HideView and HideAll, which keep
 * enabledViews in step so the next switch can hide whatever is showing, and most switches also
 * record the screen in screensHystory for back navigation. Stop detaches the handlers the
 * constructor attached and turns Update into a no-op.
 */
using Client.Analytics;
using Client.Game;
using Client.Lobby;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.MainMenu.UI;
using Client.MainMenu.UI.CharacterCustomization;
using Client.MainMenu.UI.Level;
using Client.MainMenu.UI.MatchResultView;
using Client.MainMenu.UI.NewsWindow;
using Client.MainMenu.UI.PassiveSkills;
using Client.MainMenu.UI.Rating;
using Client.MainMenu.UI.WeeklyEvent;
using Client.MonoBehaviours;
using Client.Network;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Network.Responses.Lobby;
using Client.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu
{
  /// <summary>
  /// Has no Unity callbacks of its own: Update and Stop are plain methods, so nothing here runs per
  /// frame unless a caller invokes Update.
  /// </summary>
  internal class MainMenuManager
  {
    /// <summary>
    /// Process-wide flag so the level-3 special offer is pushed on the player at most once after a
    /// match result, even if the menu is rebuilt; nothing in this class resets it.
    /// </summary>
    private static bool specialOfferForceShown = false;
    internal readonly ILobbyNetwork lobbyNetwork;
    internal readonly LobbyNetworkManager lobbyNetworkManager;
    internal readonly MainMenuAudioManager mainMenuAudioManager;
    internal readonly Transform canvasTransform;
    internal readonly GooglePurchaseManager googlePurchaseManager;
    private readonly Authorization authorization;
    private readonly Client.MainMenu.UI.Settings settings;
    internal readonly Shop shop;
    internal readonly MatchMaking matchMaking;
    private readonly PlayerName playerName;
    internal readonly WeeklyEventInfoWindow weeklyEventInfoWindow;
    private readonly MatchSearchingScreen matchSearchingScreen;
    private readonly WeeklyEventRewardWindow weeklyEventRewardWindow;
    private readonly NewsManager newsManager;
    /// <summary>
    /// Starts at the Unix epoch and is overwritten from lobbyNetwork.PlayerCreationTime whenever
    /// Update rebuilds the skill views; buttonsGroup receives it only at level 3 or above, and the
    /// epoch below that.
    /// </summary>
    public static DateTime playerCreationTime = new DateTime(1970, 1, 1);
    /// <summary>
    /// Set once any of the three special offer goods is owned; nothing in this class clears it, so
    /// the ownership scan in Update stops after the first hit.
    /// </summary>
    public static bool IsSpecialOfferPurchased = false;
    /// <summary>
    /// True from level 3 upward, recomputed in Update whenever the profile level version changes.
    /// </summary>
    public static bool IsSpecialOfferAvailable = false;
    /// <summary>
    /// Last frame's matchmaking status, so the error screen opens only on the frame the status
    /// changes to Failed and not on every frame it stays Failed.
    /// </summary>
    private MatchMakingStatus lastMatchMakingStatus;
    internal readonly HeadView headView;
    private readonly ChestsView chestsView;
    private readonly MatchResultView matchResultView;
    private readonly ChestView chestView;
    private readonly RewardView rewardView;
    private readonly ChestAnimController chest3d;
    private readonly MenuCamera menuCam;
    private readonly Character3d character3d;
    private readonly TournamentsView tournamentView;
    private readonly RatingWindow ratingWindow;
    private readonly NewsWindow newsWindow;
    private readonly Background background;
    private readonly ButtonsGroup buttonsGroup;
    private readonly PassiveSkillSetView passiveSkillSetView;
    private readonly CustomizationWindow charCustomization;
    private readonly LevelUpWindow levelUpWindow;
    private readonly LevelsMapWindow levelsMapWindow;
    private readonly MessageWindow messageWindow;
    private readonly WaitingProfileScreen waitingProfileScreen;
    /// <summary>
    /// Maps MenuScreen values to the show actions registered at the end of the constructor; the
    /// escape key and the head view back button navigate through it.
    /// </summary>
    private readonly ScreensHystory screensHystory = new ScreensHystory();
    private readonly SpecialOfferWindow specialOfferWindow;
    /// <summary>
    /// Every view shown through ShowView and not yet hidden; HideAll walks this list, so windows
    /// shown by calling Show directly, such as settings or the head view, are not hidden by it.
    /// </summary>
    private readonly List<IMenuView> enabledViews = new List<IMenuView>();
    /// <summary>
    /// Current tutorial mask instance, or null. ShowView, ShowBoosterChooseTutorialFrame and the
    /// end of the booster tutorial destroy it, and ProcessTutorial recreates it when its conditions
    /// still hold; while it exists ProcessEscapeButton ignores the escape key.
    /// </summary>
    private GameObject tutorialFrame;
    private GameObject loadingScreen;
    private List<IUpdatable> observers;
    /// <summary>
    /// Starts at -1 so the first VirtualGoodsInfo version seen in Update differs, unless that
    /// version is itself -1, and access flags, shop and special offer state are applied on the
    /// first frame with a profile.
    /// </summary>
    private int lastVGoodsInfoVer = -1;
    /// <summary>
    /// Set by Stop; Update then returns immediately.
    /// </summary>
    private bool stopped;
    /// <summary>
    /// Becomes true once the level-2 booster tutorial is completed or skipped, which stops the
    /// tutorial bubble and the booster masks from coming back.
    /// </summary>
    private bool boosterTutorialShown;

    /// <summary>
    /// First-in, first-out chests for OpenChests, which takes one chest per call.
    /// </summary>
    Queue<ChestInfo> chestsQueue = new Queue<ChestInfo>();

    /// <summary>
    /// Order matters: canvasTransform must be found before any window parented to it, and every
    /// window exists before events are wired and the first screen is chosen. The name lookups need
    /// scene objects called MainCanvas, Reward_box, Character3d and BackCanvas, and each
    /// Resources.Load path must match a prefab under a Resources folder.
    /// </summary>
    internal MainMenuManager(ILobbyNetwork lobbyNetwork)
    {
      this.lobbyNetwork = lobbyNetwork;
      this.lobbyNetworkManager = new LobbyNetworkManager(lobbyNetwork);
      this.mainMenuAudioManager = new MainMenuAudioManager();
      this.canvasTransform = GameObject.Find("MainCanvas").transform;
      this.googlePurchaseManager = new GooglePurchaseManager(this);
      // The loading canvas is created without a parent and stays until Update sees a connected
      // lobby.
      GameObject loadingCanvasPrefab = Resources.Load<GameObject>("Prefabs/Loading/LoadingCanvas");
      this.loadingScreen = UnityEngine.Object.Instantiate<GameObject>(loadingCanvasPrefab);
      this.observers = new List<IUpdatable>();
      this.authorization = new Authorization(this);
      this.shop = new Shop(this);
      // The shop is hidden at once so it does not cover the menu; HideView also keeps it out of
      // enabledViews.
      this.HideView(this.shop);
      this.matchMaking = new MatchMaking(this);
      this.headView = new HeadView(this);
      this.settings = new Client.MainMenu.UI.Settings(this);
      this.playerName = new PlayerName(this);
      this.specialOfferWindow = new SpecialOfferWindow(this);
      this.chestsView = new ChestsView(this.canvasTransform);
      this.matchResultView = new MatchResultView(this, this.canvasTransform);
      this.chestView = new ChestView(this.canvasTransform);
      this.rewardView = new RewardView(this.canvasTransform);
      this.tournamentView = new TournamentsView(this.canvasTransform);
      this.chest3d = GameObject.Find("Reward_box").GetComponent<ChestAnimController>();
      this.character3d = new Character3d(GameObject.Find("Character3d").transform);
      this.weeklyEventInfoWindow = new WeeklyEventInfoWindow(this.canvasTransform);
      this.newsWindow = new NewsWindow(this.canvasTransform);
      this.levelUpWindow = new LevelUpWindow(this.canvasTransform);
      this.levelsMapWindow = new LevelsMapWindow(this.canvasTransform);
      this.background = GameObject.Find("BackCanvas").GetComponent<Background>();
      Client.MonoBehaviours.Settings.Instance.GetCharacterSettings(lobbyNetwork.LocalProfile.curCharacterType);
      this.menuCam = UnityEngine.Object.FindObjectOfType<MenuCamera>();
      this.weeklyEventRewardWindow = new WeeklyEventRewardWindow(this.canvasTransform);
      MatchSearchingScreen matchSearchingScreenPrefab = Resources.Load<MatchSearchingScreen>("Prefabs/UI/MainMenu/MatchSearching");
      // Instantiated with worldPositionStays false so the prefab keeps its own RectTransform
      // layout under the canvas.
      this.matchSearchingScreen = UnityEngine.Object.Instantiate<MatchSearchingScreen>(matchSearchingScreenPrefab, this.canvasTransform, false);
      this.ratingWindow = new RatingWindow(this.canvasTransform);
      this.buttonsGroup = new ButtonsGroup(this.canvasTransform);
      this.charCustomization = new CustomizationWindow(this.canvasTransform, lobbyNetwork.VirtualGoodsInfo, lobbyNetwork.LocalProfile.customizationInfo);
      this.passiveSkillSetView = UnityEngine.Object.FindObjectOfType<PassiveSkillSetView>();
      MessageWindow messageWindowPrefab = Resources.Load<MessageWindow>("Prefabs/UI/MainMenu/MessageWindow");
      this.messageWindow = UnityEngine.Object.Instantiate<MessageWindow>(messageWindowPrefab, this.canvasTransform, false);
      this.waitingProfileScreen = new WaitingProfileScreen(lobbyNetwork, this.canvasTransform.GetComponent<GraphicRaycaster>());
      // Bottom buttons open the gold shop, the news window and character customization; the
      // special offer button has its own listener method.
      this.buttonsGroup.AddListener(ButtonTheme.Shop, new UnityEngine.Events.UnityAction(this.ShowShopGold));
      this.buttonsGroup.AddListener(ButtonTheme.Messages, new UnityEngine.Events.UnityAction(this.ShowNewsWindow));
      this.buttonsGroup.AddListener(ButtonTheme.Characters, new UnityEngine.Events.UnityAction(this.ShowCharCustomization));
      this.buttonsGroup.AddSpecialOfferListener(new UnityEngine.Events.UnityAction(this.ShowSpecialOfferWindow));
      // The news button marker shows whether any news screen is still unseen; OnNewsScreenOpened
      // refreshes it later.
      this.buttonsGroup.SetMarker(ButtonTheme.Messages, this.newsWindow.GetHasUnseenScreen());
      this.headView.OnSettingsClick += new Action(this.ShowSettings);
      this.headView.OnRatingBlockClick += new Action(this.ShowRatingScreen);
      // The head view back button goes through the same path as the escape key.
      this.headView.OnBackButtonClick += new Action(this.ProcessEscapeButton);
      this.headView.OnLevelBlockClick += new Action(this.ShowLevelsMap);
      this.weeklyEventRewardWindow.OnButtonClick += new Action(this.ShowMainScreen);
      this.newsManager = new NewsManager(this);
      this.chestsView.OnSlotClick += new Action<int>(this.OnChestSlotClick);
      this.weeklyEventInfoWindow.OnGetRewardButton += new Action(this.OnGetWeeklyEventReward);
      this.weeklyEventInfoWindow.OnInfoButton += new Action(this.ShowTournamentInfo);
      this.weeklyEventInfoWindow.OnEventTimerElapsed += new Action(this.OnWeeklyEventTimerElapsed);
      this.tournamentView.OnBackButtonClick += new Action(this.ShowMainScreen);
      this.matchResultView.OnContinueClick += new Action(this.OnMatchResultContinue);
      this.matchResultView.OnLevelReceived += new Action<int>(this.OnLevelUp);
      this.levelUpWindow.OnLevelsApproved += new Action(this.OnLevelUpApproved);
      this.chestView.OnOpenForFreeClick += new Action<ChestSlotInfo>(this.OnOpenChestFreeClick);
      this.chestView.OnOpenForGoldClick += new Action<ChestSlotInfo>(this.OnOpenChestGoldClick);
      this.ratingWindow.OnBackButton += new Action(this.ShowMainScreen);
      this.ratingWindow.OnPositionsScreenEnabled += new Action<Rank>(this.OnPositionsScreenEnabled);
      this.ratingWindow.OnRatingMapEnabled += new Action(this.OnRatingMapEnabled);
      this.matchSearchingScreen.OnOpenButtonClick += new Action(this.ShowMatchPreviewScreen);
      // The search button calls matchMaking.Play directly; Update then follows matchMaking.State
      // to switch the search screen between idle, searching and found.
      this.matchSearchingScreen.OnSearchButtonClick += new Action(this.matchMaking.Play);
      this.matchSearchingScreen.OnCancelSearchingClick += new Action(this.CancelMatchSearching);
      this.matchSearchingScreen.OnToCustomizationButtonClick += new Action(this.ShowCharCustomization);
      this.levelsMapWindow.OnGetLevelRewardClick += new Action<int>(this.GetLevelUpReward);
      Shader.SetGlobalVector("_Zone", new Vector4(0.0f, 0.0f, float.MaxValue, float.MaxValue));
      lobbyNetwork.OnWeeklyEventInfoUpdate += new Action(this.OnWeeklyEventInfoUpdate);
      lobbyNetwork.OnMatchResultReceived += new Action(this.OnMatchResultReceived);
      lobbyNetwork.OnChestSlotsUpdated += new Action(this.OnChestSlotsUpdate);
      lobbyNetwork.OnCharactersInfoUpdated += new Action(this.OnCharacterInfoUpdated);
      lobbyNetwork.OnRatingSystemInfoUpdated += new Action(this.OnRatingSystemInfoUpdated);
      this.newsWindow.OnScreenLinkClick += new Action<NewsScreenTheme>(this.OnNewsWindowLink);
      this.newsWindow.OnScreenOpened += new Action<NewsScreenTheme>(this.OnNewsScreenOpened);
      this.passiveSkillSetView.OnSkillEquipRequest += new SkillSlotAction(this.OnSkillEquipInSlotRequest);
      this.passiveSkillSetView.OnSkillPurchaseRequest += new SkillSlotAction(this.OnSkillPurchaseRequest);
      this.passiveSkillSetView.OnInventoryViewShow += new Action<bool>(this.ShowBoosterChooseTutorialFrame);
      this.passiveSkillSetView.OnShopSetActive += new Action<bool>(this.OnSkillsShopSetActive);
      this.charCustomization.OnEquipClick += new Action(this.OnSetCustomizationItemClick);
      this.charCustomization.OnSkinSelected += new Action<string>(this.OnSkinSelected);
      // The customization window passes a level here, so the levels map opens targeted at that
      // level instead of the default -1.
      this.charCustomization.OnGotoLevelRewardClick += new Action<int>(this.ShowLevelsMap);
      this.specialOfferWindow.OnClickOffer += new Action<string, int, RewardInfo>(this.OnClickOffer);
      this.headView.Show();
      // The ?. and GetValueOrDefault chain treats a missing result as not kicked. With no result,
      // or when the player was kicked, the main layout is shown; otherwise the match result screen
      // takes over.
      if (lobbyNetwork.MatchResultInfo == null || (lobbyNetwork.MatchResultInfo?.playerKicked).GetValueOrDefault())
      {
        this.ShowView(this.chestsView);
        this.ShowView(this.newsManager);
        this.ShowView(this.weeklyEventInfoWindow);
        this.matchSearchingScreen.SetOpenButtonActive(true);
        this.ShowView(this.buttonsGroup);
      }
      else
        this.OnMatchResultReceived();
      // Profile-dependent setup runs here only if the profile has already arrived; otherwise the
      // per-frame checks in Update and the lobby events fill it in later.
      if (lobbyNetwork.ProfileReceived)
      {
        this.OnCharacterInfoUpdated();
        this.character3d.SetCharacterType(lobbyNetwork.LocalProfile.curCharacterType, true, lobbyNetwork.LocalProfile.customizationInfo.GetItem(lobbyNetwork.LocalProfile.curCharacterType, Client.Lobby.CharCustomization.ItemType.Skin).name);
        this.weeklyEventInfoWindow.UpdateInfo(lobbyNetwork.LocalProfile);
        this.OnRatingSystemInfoUpdated();
        this.ProcessTutorial();
      }
      // Called in every case; OnChestSlotsUpdate does nothing while Slots is null.
      this.OnChestSlotsUpdate();
      lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("MainMenuLoaded"));
      // Each tracked screen gets the action that reopens it; the shop entry always reopens on the
      // Silver category, whichever category was last shown.
      this.screensHystory.AddTrackingScreen(MenuScreen.Main, new Action(this.ShowMainScreen));
      this.screensHystory.AddTrackingScreen(MenuScreen.CharCustomization, new Action(this.ShowCharCustomization));
      this.screensHystory.AddTrackingScreen(MenuScreen.MatchStartPreview, new Action(this.ShowMatchPreviewScreen));
      this.screensHystory.AddTrackingScreen(MenuScreen.Rating, new Action(this.ShowRatingScreen));
      this.screensHystory.AddTrackingScreen(MenuScreen.LevelsMap, new Action(this.ShowLevelsMap));
      this.screensHystory.AddTrackingScreen(MenuScreen.Settings, new Action(this.ShowSettings));
      this.screensHystory.AddTrackingScreen(MenuScreen.WeeklyTournament, new Action(this.ShowTournamentInfo));
      this.screensHystory.AddTrackingScreen(MenuScreen.Shop, (Action) (() => this.ShowShop("Silver")));
      // A non-default match validation status shows the generic match error message and skips the
      // kicked check.
      if (Main.MatchValidationStatus != Main.ValidatMatchStatus.Default)
      {
        this.ShowMatchStartErrorScreen();
      }
      else
      {
        // The kicked message is shown only when a result exists, says the player was kicked and
        // belongs to the match in lobbyNetwork.MatchInfo; any other case returns here, which ends
        // the constructor.
        if (lobbyNetwork.MatchResultInfo == null || !(lobbyNetwork.MatchResultInfo?.playerKicked).GetValueOrDefault() || !(lobbyNetwork.MatchResultInfo?.matchId == lobbyNetwork.MatchInfo.matchId))
          return;
        // Moving the window to the last sibling draws it above every other child of the canvas.
        this.messageWindow.transform.SetAsLastSibling();
        this.messageWindow.SetMsgText(LocalizationManager.GetLocalizedValue("kickedFromMatchMessage")).SetBtnText(LocalizationManager.GetLocalizedValue("kickedFromMatchBtnText")).Show();
      }
    }

    /// <summary>
    /// Per-frame driver. When ServerStateIsValid is false after lobbyNetworkManager.Update, the
    /// frame stops there, so authorization, window updates, escape handling and the background are
    /// all skipped until the server state is valid again.
    /// </summary>
    internal void Update()
    {
      if (this.stopped)
        return;
      // Grants feature access automatically: at level 3 or more rating access is bought for
      // Silver, and only once rating is accessed, at level 4 or more, weekly event access. At most
      // one purchase starts per frame and none while one is in progress, so a level 5 player with
      // neither item gets rating first and weekly access on a later frame.
      if (!lobbyNetwork.GameSparksVirtualGoodBuyInprogress)
      {
        if ((int)lobbyNetwork.LocalProfile.levelInfo.level >= 3 && !lobbyNetwork.IsRatingAccessed)
          lobbyNetwork.BuyGameSparksVirtualGood(RatingSystemInfo.accessItemName, "Silver");
        else if ((int)lobbyNetwork.LocalProfile.levelInfo.level >= 4 && !lobbyNetwork.IsWeeklyEventAccessed)
          lobbyNetwork.BuyGameSparksVirtualGood(WeeklyEventInfo.accessItemName, "Silver");
      }
      // In the editor, the B key loads the balance test game instead of processing the menu this
      // frame.
      if (Application.isEditor && Input.GetKeyDown(KeyCode.B))
      {
        Main.LoadGame(Main.GameType.BalanceTest);
      }
      else
      {
        this.lobbyNetworkManager.Update();
        if (!LobbyNetworkManager.ServerStateIsValid)
          return;
        this.authorization.Update();
        if (lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected)
        {
          // Edge-triggered: only the transition into Failed opens the error screen.
          if (lobbyNetwork.MatchMakingStatus == MatchMakingStatus.Failed && this.lastMatchMakingStatus != MatchMakingStatus.Failed)
            this.ShowMatchStartErrorScreen();
          this.lastMatchMakingStatus = lobbyNetwork.MatchMakingStatus;
          // The loading screen is removed once the lobby is connected.
          UnityEngine.Object.Destroy(loadingScreen);
          if (lobbyNetwork.IsAuthorized)
          {
            // Keeps the search screen in step with matchMaking.State. Idle returns a searching
            // screen to its idle preview, restores the head view and character, and requests a new
            // profile whenever no profile request is active or the last one failed.
            if (this.matchMaking.State == MatchMaking.FakeState.Idle)
            {
              if (this.matchSearchingScreen.State == MatchSearchingScreen.ScreenState.Searching)
              {
                this.matchSearchingScreen.State = MatchSearchingScreen.ScreenState.Idle;
                this.headView.Show();
                this.character3d.Show();
                this.screensHystory.SetCurScreen(MenuScreen.MatchStartPreview);
              }
              if (lobbyNetwork.RequestingProfileStatus == RequestingProfileStatus.Inactive || lobbyNetwork.RequestingProfileStatus == RequestingProfileStatus.Failed)
                lobbyNetwork.UpdateProfile();
            }
            else if (this.matchMaking.State == MatchMaking.FakeState.Search)
            {
              // Entering Search hides the 3D character and records MatchSearching in the history,
              // once per transition because of the state comparison.
              if (this.matchSearchingScreen.State != MatchSearchingScreen.ScreenState.Searching)
              {
                this.matchSearchingScreen.State = MatchSearchingScreen.ScreenState.Searching;
                this.character3d.Hide();
                this.screensHystory.SetCurScreen(MenuScreen.MatchSearching);
              }
            }
            else if (this.matchMaking.State == MatchMaking.FakeState.Found)
            {
              // Found switches the screen to its match found state once and keeps the character
              // hidden.
              if (this.matchSearchingScreen.State != MatchSearchingScreen.ScreenState.MatchFound)
              {
                this.matchSearchingScreen.State = MatchSearchingScreen.ScreenState.MatchFound;
                this.character3d.Hide();
              }
            }
            else
            {
              // Any other matchmaking state is treated as success: the search screen is told so
              // and hidden, and hiding it through HideView also cancels matchmaking if the lobby
              // still reports it in progress.
              this.matchSearchingScreen.SetSuccessState();
              this.HideView(this.matchSearchingScreen);
            }
          }
          else
            this.HideView(this.matchSearchingScreen);
        }
        // Each window gets its own Update every frame, whether shown or not.
        this.settings.Update();
        this.matchMaking.Update();
        this.playerName.Update();
        this.headView.Update();
        this.shop.Update();
        this.character3d.Update();
        this.chestsView.Update();
        this.newsManager.Update();
        this.chestView.Update();
        this.rewardView.Update();
        this.tournamentView.Update();
        this.matchResultView.Update();
        this.ratingWindow.Update();
        this.levelUpWindow.Update();
        this.waitingProfileScreen.Update();
        this.weeklyEventRewardWindow.Update();
        this.specialOfferWindow.Update();
        // Below level 3 buttonsGroup is given the epoch instead of the real creation time.
        if ((int)lobbyNetwork.LocalProfile.levelInfo.level >= 3)
          this.buttonsGroup.Update(MainMenuManager.playerCreationTime);
        else
          buttonsGroup.Update(new DateTime(1970, 1, 1));
        // Null observers are removed in place; index-- keeps the loop from skipping the element
        // that moves into the freed position. With [a, null, b], index 1 removes null, drops back
        // to 0, the increment brings it to 1 and b is updated.
        for (int index = 0; index < this.observers.Count; ++index)
        {
          if (this.observers[index] == null)
          {
            Debug.LogWarning("Observer == null, removing it from the list...");
            this.observers.RemoveAt(index--);
          }
          else
            this.observers[index].Update();
        }
        this.weeklyEventInfoWindow.Update();
        if (lobbyNetwork.ProfileReceived)
        {
          // Skill views are rebuilt only when the profile skill set version or the virtual goods
          // version differs from what the view last received, so this block runs on the first
          // frame with a profile and after each change.
          if (this.passiveSkillSetView.SkillSetVersion != lobbyNetwork.LocalProfile.passiveSkillSet.Version || lobbyNetwork.VirtualGoodsInfo.Version != this.passiveSkillSetView.VGoodsVersion)
          {
            MainMenuManager.playerCreationTime = lobbyNetwork.PlayerCreationTime;
            // The tutorial bubble is asked for at level 2 while every default slot is still empty,
            // and never after the booster tutorial is done.
            bool showTutorialBubble = (int)lobbyNetwork.LocalProfile.levelInfo.level == 2 && lobbyNetwork.LocalProfile.passiveSkillSet.EmptySlotsCount == SkillSet.DefaultSlotsCount;
            this.passiveSkillSetView.SetSkillSet(lobbyNetwork.LocalProfile.passiveSkillSet, lobbyNetwork.VirtualGoodsInfo.Version, showTutorialBubble && !this.boosterTutorialShown);
            // The match search screen holds three display-only copies of the skill slots, found by
            // path under SkillsDuplicate.
            SkillSlot[] skillSlotArray = new SkillSlot[3]
            {
              matchSearchingScreen.transform.Find("SkillsDuplicate/SkillSlot1").GetComponent<SkillSlot>(),
              matchSearchingScreen.transform.Find("SkillsDuplicate/SkillSlot2").GetComponent<SkillSlot>(),
              matchSearchingScreen.transform.Find("SkillsDuplicate/SkillSlot3").GetComponent<SkillSlot>()
            };
            int filledSlots = 0;
            // From level 2 every default slot is mirrored; the array has three entries, so
            // SkillSet.DefaultSlotsCount must not exceed three. At level 1 all copies are hidden
            // and filledSlots stays 0, which also hides the SkillsText label.
            if (lobbyNetwork.LocalProfile.levelInfo.level > (ushort) 1)
            {
              for (int slot = 0; slot < SkillSet.DefaultSlotsCount; ++slot)
              {
                Skill skill = lobbyNetwork.LocalProfile.passiveSkillSet.GetSkill(slot);
                SkillSlot skillSlot = skillSlotArray[filledSlots++];
                skillSlot.SetSkill(skill);
                skillSlot.gameObject.SetActive(true);
              }
            }
            else
            {
              for (int i = 0; i < skillSlotArray.Length; ++i)
                skillSlotArray[i].gameObject.SetActive(false);
            }
            this.matchSearchingScreen.transform.Find("SkillsDuplicate/SkillsText").gameObject.SetActive(filledSlots > 0);
          }
          // Keeps the customization window's chosen character aligned with the profile's current
          // character.
          if (this.charCustomization.GetChoosedCharacter() != lobbyNetwork.LocalProfile.curCharacterType)
            this.charCustomization.SetChoosedCharacter(lobbyNetwork.LocalProfile.curCharacterType);
          // A new profile level version refreshes the levels map, the head level block,
          // customization level gates, the level-1 tutorial frame of the skill view and special
          // offer availability from level 3.
          if ((int)lobbyNetwork.LocalProfile.levelInfo.version != (int)this.levelsMapWindow.ProfileLevelVersion)
          {
            this.levelsMapWindow.Init(lobbyNetwork.LevelsInfo, lobbyNetwork.LocalProfile.levelInfo, lobbyNetwork.VirtualGoodsInfo);
            this.headView.SetLevelBlock(lobbyNetwork.LevelsInfo, lobbyNetwork.LocalProfile.levelInfo);
            this.charCustomization.SetProfileLevel((int)lobbyNetwork.LocalProfile.levelInfo.level);
            this.passiveSkillSetView.SetTutorialFrameOn((int)lobbyNetwork.LocalProfile.levelInfo.level == 1);
            IsSpecialOfferAvailable = (int)lobbyNetwork.LocalProfile.levelInfo.level >= 3;
          }
          VirtualGoodsInfo virtualGoodsInfo = lobbyNetwork.VirtualGoodsInfo;
          // Work that depends on virtual goods runs once per goods version: access flags for the
          // tournament window and head view, the shop contents and, until a purchase is seen, the
          // special offer ownership scan.
          if (virtualGoodsInfo.Version != this.lastVGoodsInfoVer)
          {
            this.lastVGoodsInfoVer = virtualGoodsInfo.Version;
            virtualGoodsInfo.GetVirtualGoodInfo(WeeklyEventInfo.accessItemName);
            virtualGoodsInfo.GetVirtualGoodInfo(RatingSystemInfo.accessItemName);
            this.weeklyEventInfoWindow.TournamentAccessed = lobbyNetwork.IsWeeklyEventAccessed;
            this.headView.RatingAccessed = lobbyNetwork.IsRatingAccessed;
            this.shop.Refresh();
            if (!IsSpecialOfferPurchased)
            {
              VirtualGoodInfo virtualGoodInfo1 = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo("special_offer_1");
              VirtualGoodInfo virtualGoodInfo2 = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo("special_offer_2");
              VirtualGoodInfo virtualGoodInfo3 = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo("special_offer_3");
              // Owning any one of the three offers, initialized and with a positive amount, marks
              // the special offer as purchased.
              if (virtualGoodInfo1.initialized && virtualGoodInfo1.possessionAmount > 0 || virtualGoodInfo2.initialized && virtualGoodInfo2.possessionAmount > 0 || virtualGoodInfo3.initialized && virtualGoodInfo3.possessionAmount > 0)
                IsSpecialOfferPurchased = true;
            }
          }
        }
        // Runs every frame so tutorial masks appear as soon as their conditions hold, including
        // after ShowView destroyed the previous mask.
        this.ProcessTutorial();
        this.charCustomization.Update();
        if (Input.GetKeyDown(KeyCode.Escape))
          this.ProcessEscapeButton();
        // The Character background is used only while the 3D character is enabled; otherwise the
        // NoCharacter one.
        BackType type = this.character3d.Enabled ? BackType.Character : BackType.NoCharacter;
        this.background.SetType(type);
        // Play is enabled only when matchmaking allows it, the lobby is connected and authorized
        // and the profile has arrived.
        this.matchSearchingScreen.SetPlayButtonInteractable(this.matchMaking.MatchMakingAllowed && lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && lobbyNetwork.IsAuthorized && lobbyNetwork.ProfileReceived);
      }
    }

    /// <summary>
    /// Mirrors the constructor's subscriptions with -=; removing a newly created delegate works
    /// because delegates for the same target and method compare equal. Call it once; afterwards
    /// Update does nothing. Views, scene objects and the loading screen are not destroyed here.
    /// </summary>
    internal void Stop()
    {
      this.lobbyNetworkManager.HideWindow();
      this.chestsView.OnSlotClick -= new Action<int>(this.OnChestSlotClick);
      this.chestView.OnOpenForFreeClick -= new Action<ChestSlotInfo>(this.OnOpenChestFreeClick);
      this.chestView.OnOpenForGoldClick -= new Action<ChestSlotInfo>(this.OnOpenChestGoldClick);
      this.weeklyEventInfoWindow.OnGetRewardButton -= new Action(this.OnGetWeeklyEventReward);
      this.weeklyEventInfoWindow.OnInfoButton -= new Action(this.ShowTournamentInfo);
      this.weeklyEventInfoWindow.OnEventTimerElapsed -= new Action(this.OnWeeklyEventTimerElapsed);
      this.tournamentView.OnBackButtonClick -= new Action(this.ShowMainScreen);
      this.matchResultView.OnContinueClick -= new Action(this.OnMatchResultContinue);
      this.matchResultView.OnLevelReceived -= new Action<int>(this.OnLevelUp);
      this.levelUpWindow.OnLevelsApproved -= new Action(this.OnLevelUpApproved);
      this.lobbyNetwork.OnWeeklyEventInfoUpdate -= new Action(this.OnWeeklyEventInfoUpdate);
      this.lobbyNetwork.OnMatchResultReceived -= new Action(this.OnMatchResultReceived);
      this.lobbyNetwork.OnChestSlotsUpdated -= new Action(this.OnChestSlotsUpdate);
      this.lobbyNetwork.OnCharactersInfoUpdated -= new Action(this.OnCharacterInfoUpdated);
      this.lobbyNetwork.OnRatingSystemInfoUpdated -= new Action(this.OnRatingSystemInfoUpdated);
      // This reward view callback is assigned rather than subscribed, so it is cleared with null;
      // onBackClick keeps its value.
      this.rewardView.onContinueButtonClick = (Action) null;
      this.headView.OnSettingsClick -= new Action(this.ShowSettings);
      this.headView.OnRatingBlockClick -= new Action(this.ShowRatingScreen);
      this.headView.OnBackButtonClick -= new Action(this.ProcessEscapeButton);
      this.headView.OnLevelBlockClick -= new Action(this.ShowLevelsMap);
      this.buttonsGroup.RemoveListener(ButtonTheme.Shop, new UnityEngine.Events.UnityAction(this.ShowShopGold));
      this.buttonsGroup.RemoveListener(ButtonTheme.Messages, new UnityEngine.Events.UnityAction(this.ShowNewsWindow));
      this.buttonsGroup.RemoveListener(ButtonTheme.Characters, new UnityEngine.Events.UnityAction(this.ShowCharCustomization));
      this.buttonsGroup.RemoveSpecialOfferListener(new UnityEngine.Events.UnityAction(this.ShowSpecialOfferWindow));
      this.ratingWindow.OnBackButton -= new Action(this.ShowMainScreen);
      this.ratingWindow.OnPositionsScreenEnabled -= new Action<Rank>(this.OnPositionsScreenEnabled);
      this.ratingWindow.OnRatingMapEnabled -= new Action(this.OnRatingMapEnabled);
      this.newsWindow.OnScreenLinkClick -= new Action<NewsScreenTheme>(this.OnNewsWindowLink);
      this.newsWindow.OnScreenOpened -= new Action<NewsScreenTheme>(this.OnNewsScreenOpened);
      this.charCustomization.OnEquipClick -= new Action(this.OnSetCustomizationItemClick);
      this.charCustomization.OnSkinSelected -= new Action<string>(this.OnSkinSelected);
      this.charCustomization.OnGotoLevelRewardClick -= new Action<int>(this.ShowLevelsMap);
      this.matchSearchingScreen.OnOpenButtonClick -= new Action(this.ShowMatchPreviewScreen);
      this.matchSearchingScreen.OnCancelSearchingClick -= new Action(this.CancelMatchSearching);
      this.matchSearchingScreen.OnSearchButtonClick -= new Action(this.matchMaking.Play);
      this.matchSearchingScreen.OnToCustomizationButtonClick -= new Action(this.ShowCharCustomization);
      this.levelsMapWindow.OnGetLevelRewardClick -= new Action<int>(this.GetLevelUpReward);
      this.passiveSkillSetView.OnSkillEquipRequest -= new SkillSlotAction(this.OnSkillEquipInSlotRequest);
      this.passiveSkillSetView.OnSkillPurchaseRequest -= new SkillSlotAction(this.OnSkillPurchaseRequest);
      this.passiveSkillSetView.OnInventoryViewShow -= new Action<bool>(this.ShowBoosterChooseTutorialFrame);
      this.passiveSkillSetView.OnShopSetActive -= new Action<bool>(this.OnSkillsShopSetActive);
      this.specialOfferWindow.OnClickOffer -= new Action<string, int, RewardInfo>(this.OnClickOffer);
      this.weeklyEventRewardWindow.OnButtonClick -= new Action(this.ShowMainScreen);
      this.stopped = true;
    }

    /// <summary>
    /// Redraws the weekly event window from the current profile whenever the lobby reports new
    /// weekly event data.
    /// </summary>
    private void OnWeeklyEventInfoUpdate()
    {
      Profile profile = this.lobbyNetwork.LocalProfile;
      this.weeklyEventInfoWindow.UpdateInfo(profile);
    }

    /// <summary>
    /// Ignored for a profile below level 1, a missing result or a kick; otherwise every tracked
    /// view is hidden and the result screen takes over. Cash animation in the head view is paused
    /// here and resumed in OnMatchResultContinue.
    /// </summary>
    private void OnMatchResultReceived()
    {
      this.headView.EnableCashAnimation(false);
      MatchResultInfo matchResultInfo = this.lobbyNetwork.MatchResultInfo;
      ProfileLevelInfo levelInfo = this.lobbyNetwork.LocalProfile.levelInfo;
      LevelsInfo levelsInfo = this.lobbyNetwork.LevelsInfo;
      CharacterType curCharacterType = this.lobbyNetwork.LocalProfile.curCharacterType;
      if ((int)levelInfo.level < 1 || matchResultInfo == null || (matchResultInfo?.playerKicked).GetValueOrDefault())
        return;
      this.matchSearchingScreen.SetOpenButtonActive(false);
      this.HideAll();
      this.character3d.Hide();
      this.matchResultView.Init(curCharacterType, matchResultInfo, levelInfo, levelsInfo);
      this.ShowView(this.matchResultView);
      this.screensHystory.SetCurScreen(MenuScreen.MatchResult);
    }

    /// <summary>
    /// Null Slots means chest data has not arrived; the view is left as it was.
    /// </summary>
    private void OnChestSlotsUpdate()
    {
      ChestSlotInfo[] slots = this.lobbyNetwork.LocalProfile.ChestSlotsInfo.Slots;
      if (slots == null)
        return;
      this.chestsView.Init(slots);
    }

    /// <summary>
    /// Picks the reward tier for the local player's rank and either claims it or, when no reward is
    /// flagged or no tier matches, sends a sign-up request for the event instead.
    /// </summary>
    private void OnGetWeeklyEventReward()
    {
      WeeklyEventInfo curWeeklyEventInfo = this.lobbyNetwork.LocalProfile.lastWeeklyEventInfo;
      // An id of 0 is rejected with an exception before any request is made.
      if (curWeeklyEventInfo.id == 0L)
        throw new Exception("Try get weekly event reward with id 0");
      // First throws InvalidOperationException when no participant is marked as the local player.
      int localPlayerRank = curWeeklyEventInfo.participants.First<LeaderboardParticipant>((Func<LeaderboardParticipant, bool>) (participant => participant.isLocalPlayer)).rank;
      TournamentRewardInfo tournamentRewardInfo = new TournamentRewardInfo();
      // The sentinel tier starts at int.MaxValue; the loop keeps the tier with the smallest
      // placeRequirement that is still at or above the rank. With tiers 1, 3 and 10 and rank 2,
      // tiers 3 and 10 qualify and 3 wins; with rank 11 none qualifies and the sentinel stays.
      tournamentRewardInfo.placeRequirement = int.MaxValue;
      foreach (TournamentRewardInfo tier in curWeeklyEventInfo.rewardsInfo)
      {
        if (tier.placeRequirement >= localPlayerRank && tournamentRewardInfo.placeRequirement > tier.placeRequirement)
          tournamentRewardInfo = tier;
      }
      if (!curWeeklyEventInfo.reward || tournamentRewardInfo.placeRequirement == int.MaxValue)
      {
        // Errors in the response are thrown as exceptions from the callback.
        this.lobbyNetwork.WeeklyEventSignUpRequest((Action<WeeklyEventSignUpResponse>) (resp =>
        {
          if (resp.HasError)
            throw new Exception(resp.error);
        }));
      }
      else
      {
        // The reward window is shown before the claim request is even sent; the response only
        // matters when it carries an error.
        this.HideAll();
        this.weeklyEventRewardWindow.Init(localPlayerRank, curWeeklyEventInfo.totalPlayers, tournamentRewardInfo);
        this.matchSearchingScreen.SetOpenButtonActive(false);
        this.ShowView(this.weeklyEventRewardWindow);
        this.screensHystory.SetCurScreen(MenuScreen.WeeklyTournamentReward);
        this.character3d.Hide();
        this.lobbyNetwork.GetWeeklyEventRewardRequest((Action<GetWeeklyEventRewardResponse>) (response =>
        {
          if (response.HasError)
            throw new Exception(response.error);
        }));
        this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("GetWeeklyEventRewardRequest"));
      }
    }

    /// <summary>
    /// Equips the skill into the given passive slot without a response handler and reports the
    /// skill code and slot number to analytics.
    /// </summary>
    private void OnSkillEquipInSlotRequest(Skill skill, int slot)
    {
      this.lobbyNetwork.SetSkillSlot(skill, slot, (Action<SetSkillSlotResponse>) null);
      AnalyticsData analyticsData = new AnalyticsData("SkillEquipRequest").AddParam("skillName", skill.Code.ToString()).AddParam("slotNum", slot.ToString());
      this.lobbyNetwork.SendAnalyticsEvent(analyticsData);
    }

    /// <summary>
    /// Too little silver for the skill's cost hides the skill inventory and opens the Silver shop
    /// instead of sending a purchase request.
    /// </summary>
    internal void OnSkillPurchaseRequest(Skill skill, int slot)
    {
      if (this.lobbyNetwork.LocalProfile.silver < skill.cost)
      {
        this.passiveSkillSetView.HideInventory();
        this.ShowShop("Silver");
      }
      else
      {
        this.lobbyNetwork.SkillPurchaseRequest(skill, slot);
        this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("SkillPurchaseRequest").AddParam("name", skill.Name));
      }
    }

    /// <summary>
    /// Toggles a skill in the active skill set: an equipped skill is sent with slot -1, an
    /// unequipped one goes into the first slot whose GetSkill returns null, and when every default
    /// slot is taken it is sent with slot -1 as well.
    /// </summary>
    private void OnSkillEquipRequest(Skill skill)
    {
      this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("SkillEquipRequest").AddParam("skillName", skill.Code.ToString()));
      if (skill.isEquipped)
      {
        this.lobbyNetwork.SetSkillSlot(skill, -1, (Action<SetSkillSlotResponse>) null);
      }
      else
      {
        for (int slot = 0; slot < SkillSet.DefaultSlotsCount; ++slot)
        {
          if (this.lobbyNetwork.LocalProfile.activeSkillSet.GetSkill(slot) == null)
          {
            this.lobbyNetwork.SetSkillSlot(skill, slot, (Action<SetSkillSlotResponse>) null);
            return;
          }
        }
        this.lobbyNetwork.SetSkillSlot(skill, -1, (Action<SetSkillSlotResponse>) null);
      }
    }

    /// <summary>
    /// Sends a null skill for the given slot.
    /// </summary>
    private void OnSkillUnequipRequest(int slot)
    {
      this.lobbyNetwork.SetSkillSlot((Skill) null, slot, (Action<SetSkillSlotResponse>) null);
    }

    /// <summary>
    /// slotNum indexes the profile's Slots array directly, and clicks on empty slots are ignored.
    /// Otherwise the chest detail view replaces the menu, the 3D chest appears and the camera turns
    /// to it.
    /// </summary>
    private void OnChestSlotClick(int slotNum)
    {
      ChestSlotInfo slot = this.lobbyNetwork.LocalProfile.ChestSlotsInfo.Slots[slotNum];
      if (slot.IsEmpty)
        return;
      this.chestView.Init(slot, false);
      this.HideAll();
      this.chestView.HeaderOnly = false;
      this.ShowView(this.chestView);
      this.matchSearchingScreen.SetOpenButtonActive(false);
      this.chest3d.Show((Action) null);
      this.menuCam.LookAtChest();
      this.character3d.Hide();
      this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ChestSlotClick").AddParam("slotNum", (object) slotNum));
    }

    /// <summary>
    /// Any existing mask is destroyed first, so calling with false just clears it. With true, the
    /// booster choose mask is added only at level 2, with every default slot empty, before the
    /// booster tutorial is done and while the search screen is enabled.
    /// </summary>
    private void ShowBoosterChooseTutorialFrame(bool show)
    {
      if (this.tutorialFrame != null)
      {
        UnityEngine.Object.Destroy(this.tutorialFrame);
        this.tutorialFrame = (GameObject) null;
      }
      if (!show)
        return;
      if (lobbyNetwork.LocalProfile.levelInfo.level == 2 && lobbyNetwork.LocalProfile.passiveSkillSet.EmptySlotsCount == SkillSet.DefaultSlotsCount && !boosterTutorialShown && lobbyNetwork.LocalProfile.levelInfo.level == (ushort) 2 && matchSearchingScreen.Enabled)
      {
        GameObject maskPrefab = Resources.Load<GameObject>("Prefabs/UI/MainMenu/Tutor/TutorMaskBoosterChoose");
        this.tutorialFrame = UnityEngine.Object.Instantiate<GameObject>(maskPrefab, canvasTransform);
        // alphaHitTestMinimumThreshold 0.5 makes raycasts hit only pixels with alpha of at least
        // 0.5, so clicks pass through the transparent cut-outs of the mask to the UI below.
        this.tutorialFrame.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
      }
    }

    /// <summary>
    /// Creates masks only while none exists: a pending level-2 reward gets the level mask on the
    /// main screen or the award mask on the levels map, and the booster tap mask appears at level 2
    /// on the search screen until booster selection is finished. With a mask present, the booster
    /// tutorial ends once exactly one slot is still empty at level 2.
    /// </summary>
    private void ProcessTutorial()
    {
      // Pending means the first entry of availableLevelRewards is 2; a null or empty array means
      // no pending reward.
      bool levelTwoRewardPending = this.lobbyNetwork.LocalProfile.levelInfo.availableLevelRewards != null && this.lobbyNetwork.LocalProfile.levelInfo.availableLevelRewards.Length != 0 && (int) this.lobbyNetwork.LocalProfile.levelInfo.availableLevelRewards[0] == 2;
      if (this.tutorialFrame == null)
      {
        if (levelTwoRewardPending)
        {
          if (this.screensHystory.GetCurScreen() == MenuScreen.Main)
          {
            GameObject maskPrefab = Resources.Load<GameObject>("Prefabs/UI/MainMenu/Tutor/TutorMaskLevel");
            this.tutorialFrame = UnityEngine.Object.Instantiate<GameObject>(maskPrefab, this.canvasTransform);
            this.tutorialFrame.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
          }
          else if (this.levelsMapWindow.IsVisible)
          {
            GameObject maskPrefab = Resources.Load<GameObject>("Prefabs/UI/MainMenu/Tutor/TutorMaskLevelAward");
            this.tutorialFrame = UnityEngine.Object.Instantiate<GameObject>(maskPrefab, this.canvasTransform);
            this.tutorialFrame.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
          }
        }
        if (!this.boosterTutorialShown && (int) this.lobbyNetwork.LocalProfile.levelInfo.level == 2 && this.matchSearchingScreen.Enabled)
        {
          // When either the Medic or the ExtraHealth passive skill has a count of 0, the booster
          // tutorial is skipped: the skill view is redrawn without the bubble and the flag is set
          // without placing a mask.
          if (Client.Network.Lobby.Skills.SkillSystem.passiveSkills["skill_Medic"].count == 0 || Client.Network.Lobby.Skills.SkillSystem.passiveSkills["skill_ExtraHealth"].count == 0)
          {
            this.passiveSkillSetView.SetSkillSet(this.lobbyNetwork.LocalProfile.passiveSkillSet, this.lobbyNetwork.VirtualGoodsInfo.Version, false);
            this.boosterTutorialShown = true;
            return;
          }
          GameObject maskPrefab = Resources.Load<GameObject>("Prefabs/UI/MainMenu/Tutor/TutorMaskBoosterTap");
          this.tutorialFrame = UnityEngine.Object.Instantiate<GameObject>(maskPrefab, this.canvasTransform);
          this.tutorialFrame.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        }
      }
      else if (!this.boosterTutorialShown && (int) this.lobbyNetwork.LocalProfile.levelInfo.level == 2 && this.lobbyNetwork.LocalProfile.passiveSkillSet.EmptySlotsCount == 1)
      {
        // Once only one slot remains empty at level 2, the mask is removed and the booster
        // tutorial counts as done.
        UnityEngine.Object.Destroy(this.tutorialFrame);
        this.tutorialFrame = (GameObject) null;
        this.boosterTutorialShown = true;
      }
    }

    /// <summary>
    /// Shows a chest that does not come from the profile's chest slots, wrapped in a new
    /// ChestSlotInfo whose end time is now; the same chest view, 3D chest and camera path as a slot
    /// click follows.
    /// </summary>
    public void ShowBoughtChest(ChestInfo chestInfo)
    {
      ChestSlotInfo chestSlotInfo = new ChestSlotInfo()
      {
        chest = chestInfo,
        endTime = DateTime.Now
      };
      this.chestView.HeaderOnly = false;
      this.chestView.Init(chestSlotInfo, false);
      this.HideAll();
      this.ShowView(this.chestView);
      this.matchSearchingScreen.SetOpenButtonActive(false);
      this.chest3d.Show((Action) null);
      this.menuCam.LookAtChest();
      this.character3d.Hide();
    }

    /// <summary>
    /// Leaving the result screen either shows the chest won in the match or returns to the main
    /// screen. The chest comes from the slot GetLastOneInvolved reports; an empty slot or a name
    /// mismatch is only logged and that slot is still shown.
    /// </summary>
    private void OnMatchResultContinue()
    {
      this.headView.EnableCashAnimation(true);
      this.HideView(this.matchResultView);
      ChestInfo chest = this.lobbyNetwork.MatchResultInfo.chest;
      // An empty chest name means no chest came with the match result.
      if (!string.IsNullOrEmpty(chest.name))
      {
        ChestSlotInfo lastOneInvolved = this.lobbyNetwork.LocalProfile.ChestSlotsInfo.GetLastOneInvolved();
        if (lastOneInvolved.IsEmpty || !(chest.name == lastOneInvolved.chest.name))
          Debug.LogError("incorrect slot");
        this.chestView.Init(lastOneInvolved, true);
        this.chestView.HeaderOnly = false;
        this.ShowView(this.chestView);
        this.chest3d.Show((Action) null);
        this.menuCam.LookAtChest();
        this.character3d.Hide();
      }
      else
      {
        this.ShowMainScreen();
        // At level 3 the special offer window opens over the main screen the first time this
        // happens in the process.
        if ((int)lobbyNetwork.LocalProfile.levelInfo.level == 3 && !specialOfferForceShown)
        {
          specialOfferForceShown = true;
          ShowSpecialOfferWindow();
        }
      }
    }

    private void OnOpenChestGoldClick(ChestSlotInfo slotInfo)
    {
      this.OnOpenChestClick(slotInfo, true);
      this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("OpenChestForGoldRequest"));
    }

    /// <summary>
    /// The free button only opens a chest whose cracking cost is already 0; otherwise it leaves the
    /// chest view and returns to the main screen.
    /// </summary>
    private void OnOpenChestFreeClick(ChestSlotInfo slotInfo)
    {
      if (slotInfo.GetCrackingCost() == 0)
      {
        this.OnOpenChestClick(slotInfo, false);
        this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("OpenChestFreeRequest"));
      }
      else
        this.HideChestView();
    }

    /// <summary>
    /// A crackingTime of -1 skips both the gold check and the server request and goes straight to
    /// the reward. Otherwise a cost above the player's gold opens the Gold shop and brings the 3D
    /// character back once the chest has hidden. The open request's response is only logged, and
    /// the reward sequence below starts without waiting for it.
    /// </summary>
    private void OnOpenChestClick(ChestSlotInfo slotInfo, bool forcibly)
    {
      if ((double) slotInfo.chest.crackingTime != -1.0)
      {
        if (slotInfo.GetCrackingCost() > (long) this.lobbyNetwork.LocalProfile.gold)
        {
          this.ShowShop("Gold");
          this.chest3d.Hide(new Action(this.character3d.Show));
          this.menuCam.LookAtCharacter(false, new Vector3());
          return;
        }
        this.lobbyNetwork.OpenChestRequest(slotInfo.SlotNum, forcibly, (Action<OpenChestResponse>) (resp =>
        {
          // Only the three failure statuses are logged; any other status returns without action.
          if (resp.status == OpenChestResponse.Status.NotEnoughGold)
          {
            Debug.Log("Not enough gold");
          }
          else
          {
            if (resp.status == OpenChestResponse.Status.ConcurrentAccessError)
            {
              Debug.LogWarning("Concurrent access detected");
            }
            else
            {
              if (resp.status != OpenChestResponse.Status.UnknownError)
                return;
              Debug.LogError(resp.error);
            }
          }
        }));
      }
      this.HideView(this.chestView);
      // Back from the reward view returns the camera and character through HideRewardView.
      this.rewardView.onBackClick = (Action) (() => this.HideRewardView());
      this.rewardView.Init(slotInfo.chest.reward);
      Client.MonoBehaviours.Settings.Instance.GetCharacterSettings(this.lobbyNetwork.LocalProfile.curCharacterType);
      // The reward view appears only when the chest opening animation finishes.
      this.chest3d.Open((Action) (() => this.ShowView(this.rewardView)));
    }

    /// <summary>
    /// Shows a reward granted outside the chest flow, closing the shop first; both continue and
    /// back return through HideRewardView.
    /// </summary>
    internal void ShowAdsReward(RewardInfo rewardInfo)
    {
      this.shop.Hide();
      this.rewardView.onContinueButtonClick = new Action(this.HideRewardView);
      this.rewardView.onBackClick = new Action(this.HideRewardView);
      this.rewardView.Init(rewardInfo);
      this.rewardView.SetButtonLabel(LocalizationManager.GetLocalizedValue("continueRewardWindow"));
      this.ShowView(this.rewardView);
    }

    /// <summary>
    /// Besides showing the view, records it for HideAll without duplicates, removes any tutorial
    /// mask so ProcessTutorial can decide again, and marks Reward in the history when the reward
    /// view is shown.
    /// </summary>
    private void ShowView(IMenuView view)
    {
      view.Show();
      if (!this.enabledViews.Contains(view))
        this.enabledViews.Add(view);
      if (this.tutorialFrame != null)
      {
        UnityEngine.Object.Destroy(this.tutorialFrame);
        this.tutorialFrame = (GameObject) null;
      }
      if (view != this.rewardView)
        return;
      this.screensHystory.SetCurScreen(MenuScreen.Reward);
    }

    /// <summary>
    /// Hiding the match search screen also cancels matchmaking, so any path that hides it through
    /// here stops an active search.
    /// </summary>
    private void HideView(IMenuView view)
    {
      view.Hide();
      this.enabledViews.Remove(view);
      if (view != this.matchSearchingScreen)
        return;
      this.CancelMatchSearching();
    }

    /// <summary>
    /// Views in ignoreList stay visible but are still dropped from enabledViews by Clear, so
    /// callers show them again with ShowView to keep them tracked, as ShowMainScreen does. HideAll
    /// never goes through HideView, so it does not cancel matchmaking.
    /// </summary>
    private void HideAll(params IMenuView[] ignoreList)
    {
      foreach (IMenuView menuView in this.enabledViews)
      {
        bool ignored = false;
        foreach (IMenuView ignore in ignoreList)
        {
          if (ignore == menuView)
          {
            ignored = true;
            break;
          }
        }
        if (!ignored)
          menuView.Hide();
      }
      this.enabledViews.Clear();
    }

    /// <summary>
    /// The Chest category is filled from virtual goods and every other category name goes to
    /// FillCategory. The shop is passed to HideAll as ignored so it is not hidden and shown again.
    /// </summary>
    internal void ShowShop(string category)
    {
      this.HideAll(this.shop);
      this.ShowView(this.shop);
      this.matchSearchingScreen.SetOpenButtonActive(false);
      if (category.Equals("Chest"))
        this.shop.FillVirtualCategory(category);
      else
        this.shop.FillCategory(category);
      this.headView.SetStateBack();
      this.character3d.Hide();
      this.screensHystory.SetCurScreen(MenuScreen.Shop);
    }

    internal void HideShop()
    {
      this.ShowMainScreen();
    }

    /// <summary>
    /// Returns to the main screen and turns the camera back; the 3D character reappears only after
    /// the chest has finished hiding.
    /// </summary>
    private void HideChestView()
    {
      this.ShowMainScreen();
      this.menuCam.LookAtCharacter(false, new Vector3());
      this.chest3d.Hide(new Action(this.character3d.Show));
    }

    private void HideRewardView()
    {
      this.menuCam.LookAtCharacter(false, new Vector3());
      this.chest3d.Hide(new Action(this.character3d.Show));
      this.ShowMainScreen();
    }

    /// <summary>
    /// Escape is ignored while a tutorial mask exists; Unity's bool conversion treats a destroyed
    /// object as false. A visible special offer window reports its closing to analytics. On the
    /// match result and level up screens escape presses their continue button; elsewhere the
    /// history goes back one screen.
    /// </summary>
    internal void ProcessEscapeButton()
    {
      if ((bool) this.tutorialFrame)
        return;
      if (this.specialOfferWindow.IsVisible)
      {
        AnalyticsData analyticsData = new AnalyticsData("HideSpecialOfferWindow");
        this.lobbyNetwork.SendAnalyticsEvent(analyticsData);
      }
      switch (this.screensHystory.GetCurScreen())
      {
        case MenuScreen.MatchResult:
          this.matchResultView.PressContinueButton(true);
          break;
        case MenuScreen.LevelUp:
          this.levelUpWindow.PressContinueButton();
          break;
        default:
          this.screensHystory.SetPrevScreen();
          break;
      }
    }

    /// <summary>
    /// Redraws the 3D character with the profile's current character type and the skin equipped for
    /// it.
    /// </summary>
    private void OnCharacterInfoUpdated()
    {
      CharacterType curCharacterType = this.lobbyNetwork.LocalProfile.curCharacterType;
      this.lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(curCharacterType);
      VirtualGoodInfo item = this.lobbyNetwork.LocalProfile.customizationInfo.GetItem(this.lobbyNetwork.LocalProfile.curCharacterType, Client.Lobby.CharCustomization.ItemType.Skin);
      this.character3d.SetCharacterType(this.lobbyNetwork.LocalProfile.curCharacterType, true, item.name);
    }

    /// <summary>
    /// If building the tournament view throws, the main screen is shown instead, a sign-up request
    /// goes out, and a successful sign-up opens this screen again.
    /// </summary>
    private void ShowTournamentInfo()
    {
      try
      {
        this.HideAll();
        WeeklyEventInfo curWeeklyEventInfo = this.lobbyNetwork.LocalProfile.curWeeklyEventInfo;
        RatingSystemInfo ratingSystemInfo = this.lobbyNetwork.LocalProfile.ratingSystemInfo;
        this.tournamentView.Init(curWeeklyEventInfo, ratingSystemInfo);
        this.ShowView(this.tournamentView);
        this.matchSearchingScreen.SetOpenButtonActive(false);
        this.headView.SetStateBack();
        this.character3d.Hide();
        this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ShowTournamentInfoClick"));
        this.screensHystory.SetCurScreen(MenuScreen.WeeklyTournament);
      }
      catch (Exception ex)
      {
        Debug.LogWarning("Failed to show Tournaments info, msg: " + ex.Message);
        this.ShowMainScreen();
        this.lobbyNetwork.WeeklyEventSignUpRequest((Action<WeeklyEventSignUpResponse>) (r =>
        {
          if (r.HasError)
            return;
          this.ShowTournamentInfo();
        }));
      }
    }

    /// <summary>
    /// With an empty queue and the chest view showing, the sequence ends and the menu returns.
    /// Otherwise one chest is dequeued; Dequeue throws InvalidOperationException on an empty queue,
    /// so a chest must be queued whenever the chest view is hidden. The 3D chest is reset, shown,
    /// then opened, and only after opening is the header-only chest view swapped for the reward
    /// view.
    /// </summary>
    private void OpenChests()
    {
      if (this.chestsQueue.Count == 0 && this.chestView.IsVisible)
      {
        this.HideChestView();
      }
      else
      {
        ChestInfo chest = this.chestsQueue.Dequeue();
        this.HideAll();
        this.character3d.Hide();
        this.matchSearchingScreen.SetOpenButtonActive(false);
        this.rewardView.onBackClick = (Action) (() => this.HideRewardView());
        if (this.chest3d.IsVisible)
          this.chest3d.Hide((Action) null);
        this.chestView.HeaderOnly = true;
        this.chestView.SetHeaderName(chest.name);
        this.ShowView(this.chestView);
        this.chest3d.Show((Action) (() => this.chest3d.Open((Action) (() =>
        {
          this.HideView(this.chestView);
          Client.MonoBehaviours.Settings.Instance.GetCharacterSettings(this.lobbyNetwork.LocalProfile.curCharacterType);
          this.rewardView.Init(chest.reward);
          this.ShowView(this.rewardView);
        }))));
        this.menuCam.LookAtChest();
      }
    }

    /// <summary>
    /// The weekly event and chest views are left out of HideAll so they stay up, then tracked again
    /// with the news and button views. Also cancels matchmaking in progress, resets the 3D
    /// character, its skin and pose, and lets ProcessTutorial add a mask.
    /// </summary>
    private void ShowMainScreen()
    {
      this.HideAll(this.weeklyEventInfoWindow, this.chestsView);
      this.ShowView(this.weeklyEventInfoWindow);
      this.ShowView(this.chestsView);
      this.ShowView(this.newsManager);
      this.ShowView(this.buttonsGroup);
      if (this.chest3d.IsVisible)
        this.chest3d.Hide((Action) null);
      this.menuCam.LookAtCharacter(false, new Vector3());
      this.character3d.Show();
      this.matchSearchingScreen.SetOpenButtonActive(true);
      this.headView.SetStateMain();
      this.background.SetBlackRectOpacity(0.0f);
      this.CancelMatchSearching();
      this.character3d.SetCharacterType(this.lobbyNetwork.LocalProfile.curCharacterType, true, this.lobbyNetwork.LocalProfile.customizationInfo.GetItem(this.lobbyNetwork.LocalProfile.curCharacterType, Client.Lobby.CharCustomization.ItemType.Skin).name);
      this.character3d.CancelMatchSearchingPose();
      this.ProcessTutorial();
      this.screensHystory.SetCurScreen(MenuScreen.Main);
    }

    /// <summary>
    /// An id of 0 means there is no current event, so nothing is requested.
    /// </summary>
    private void OnWeeklyEventTimerElapsed()
    {
      if (this.lobbyNetwork.LocalProfile.curWeeklyEventInfo.id == 0L)
        return;
      this.lobbyNetwork.UpdateWeeklyEventInfo();
    }

    private void ShowShopChests()
    {
      this.ShowShop("Chest");
    }

    /// <summary>
    /// The score is truncated to int for the head view; the rating window receives the whole rating
    /// info.
    /// </summary>
    private void OnRatingSystemInfoUpdated()
    {
      RatingSystemInfo.UserRatingDetails userRatingDetails = this.lobbyNetwork.LocalProfile.ratingSystemInfo.GetUserRatingDetails();
      float score = this.lobbyNetwork.LocalProfile.ratingSystemInfo.score;
      this.headView.SetRatingBlock(userRatingDetails.currentRankNum, userRatingDetails.currentLeagueNum, (int) score);
      this.ratingWindow.Init(this.lobbyNetwork.LocalProfile.ratingSystemInfo);
    }

    /// <summary>
    /// Does nothing until rating info exists.
    /// </summary>
    private void ShowRatingScreen()
    {
      if (this.lobbyNetwork.LocalProfile.ratingSystemInfo == null)
        return;
      this.character3d.Hide();
      this.HideAll(this.ratingWindow);
      this.matchSearchingScreen.SetOpenButtonActive(false);
      this.headView.SetStateBack();
      this.ShowView(this.ratingWindow);
      this.screensHystory.SetCurScreen(MenuScreen.Rating);
    }

    /// <summary>
    /// The screen is selected before the window opens, so it opens on that theme.
    /// </summary>
    public void OpenNewsScreen(NewsScreenTheme theme)
    {
      this.newsWindow.SetScreen(theme);
      this.ShowNewsWindow();
    }

    private void ShowNewsWindow()
    {
      this.matchSearchingScreen.SetOpenButtonActive(false);
      this.HideAll(this.newsWindow);
      this.headView.SetStateBack();
      this.ShowView(this.newsWindow);
      this.character3d.Hide();
    }

    /// <summary>
    /// Links from news: FastLoading and NewSession start matchmaking, NewSession showing the 3D
    /// character first, and RatingSystem opens the rating screen; other themes do nothing.
    /// </summary>
    private void OnNewsWindowLink(NewsScreenTheme theme)
    {
      switch (theme)
      {
        case NewsScreenTheme.FastLoading:
          this.matchMaking.Play();
          break;
        case NewsScreenTheme.RatingSystem:
          this.ShowRatingScreen();
          break;
        case NewsScreenTheme.NewSession:
          this.character3d.Show();
          this.matchMaking.Play();
          break;
      }
    }

    /// <summary>
    /// newsId is the theme's numeric value plus one, so a theme with value 0 is sent as 1, together
    /// with its name.
    /// </summary>
    private void OnNewsScreenOpened(NewsScreenTheme theme)
    {
      this.newsManager.Refresh();
      this.buttonsGroup.SetMarker(ButtonTheme.Messages, this.newsWindow.GetHasUnseenScreen());
      AnalyticsData analyticsData = new AnalyticsData("uiNews").AddParam("newsId", (object) (int) (theme + 1)).AddParam("newsName", theme.ToString());
      this.lobbyNetwork.SendAnalyticsEvent(analyticsData);
    }

    private void ShowShopGold()
    {
      this.ShowShop("Gold");
    }

    public bool GetNewsScreenSeen(NewsScreenTheme theme)
    {
      return this.newsWindow.GetScreenSeen(theme);
    }

    public void OnRatingMapEnabled()
    {
      AnalyticsData analyticsData = new AnalyticsData("uiRatingMap");
      this.lobbyNetwork.SendAnalyticsEvent(analyticsData);
    }

    public void OnPositionsScreenEnabled(Rank rank)
    {
      AnalyticsData analyticsData = new AnalyticsData("uiRatingPosition").AddParam("page", rank.ToString());
      this.lobbyNetwork.SendAnalyticsEvent(analyticsData);
    }

    /// <summary>
    /// The background is half darkened and the camera moves to the customization framing from
    /// Settings.Instance.cameraSettings; ShowMainScreen sets the darkening back to 0.
    /// </summary>
    private void ShowCharCustomization()
    {
      CharacterType curCharacterType = this.lobbyNetwork.LocalProfile.curCharacterType;
      this.matchSearchingScreen.SetOpenButtonActive(false);
      this.charCustomization.SetChoosedCharacter(curCharacterType);
      this.background.SetBlackRectOpacity(0.5f);
      this.HideAll();
      this.headView.SetStateBack();
      this.ShowView(this.charCustomization);
      this.menuCam.LookAtCharacter(true, Client.MonoBehaviours.Settings.Instance.cameraSettings.charCustomization);
      this.character3d.Show();
      this.screensHystory.SetCurScreen(MenuScreen.CharCustomization);
    }

    /// <summary>
    /// Default or owned items are equipped directly, and unaffordable ones close customization and
    /// open the Silver shop. Otherwise the item is bought, then equipped; VersionUpdateEnabled is
    /// off from the purchase request until the equip response arrives, and both requests use
    /// charType and selectedItem as captured at the click.
    /// </summary>
    private void OnSetCustomizationItemClick()
    {
      CharacterType charType = this.charCustomization.GetSelectedCharacter();
      ItemData selectedItem = this.charCustomization.GetSelectedItem();
      VirtualGoodInfo virtualGoodInfo = this.lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(selectedItem.name);
      if (selectedItem.isDefault || virtualGoodInfo.possessionAmount > 0)
      {
        this.lobbyNetwork.SetCharCustomizationItem(charType, selectedItem, (Action<SetCharCustomizationItemResponse>) null);
      }
      else
      {
        if (this.lobbyNetwork.LocalProfile.silver < virtualGoodInfo.softCurrencyCost)
        {
          this.HideView(this.charCustomization);
          this.ShowShop("Silver");
        }
        else
        {
          this.charCustomization.VersionUpdateEnabled = false;
          this.lobbyNetwork.BuyCharCustomizationItem(selectedItem.name, (Action<BuyVirtualGoodResponse>) (resp =>
          {
            if (resp.HasError)
              return;
            this.lobbyNetwork.SetCharCustomizationItem(charType, selectedItem, (Action<SetCharCustomizationItemResponse>) (setItemResp => this.charCustomization.VersionUpdateEnabled = true));
          }));
        }
      }
    }

    /// <summary>
    /// Previews a skin on the 3D character. The ownership flag passed on is whether the character's
    /// base skin is owned or default, not the selected skin; without a base skin item nothing is
    /// previewed.
    /// </summary>
    private void OnSkinSelected(string name)
    {
      CharacterType selectedCharacter = this.charCustomization.GetSelectedCharacter();
      ItemData baseSkinItem = CustomizationItemsInfo.GetBaseSkinItem(selectedCharacter);
      if (baseSkinItem == null)
        return;
      VirtualGoodInfo virtualGoodInfo = this.lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(baseSkinItem.name);
      this.character3d.SetCharacterType(selectedCharacter, virtualGoodInfo.possessionAmount > 0 || baseSkinItem.isDefault, name);
    }

    /// <summary>
    /// Opening the preview cancels a running search first and closes the skill inventory. When the
    /// equipped skin cannot be cast to SkinItemData, only a warning is logged and the search screen
    /// keeps its previous skin info.
    /// </summary>
    private void ShowMatchPreviewScreen()
    {
      if (this.matchMaking.State == MatchMaking.FakeState.Search)
        this.CancelMatchSearching();
      this.passiveSkillSetView.HideInventory();
      this.HideAll(this.matchSearchingScreen);
      CharacterType curCharacterType = this.lobbyNetwork.LocalProfile.curCharacterType;
      VirtualGoodInfo virtualGoodInfo = this.lobbyNetwork.LocalProfile.customizationInfo.GetItem(curCharacterType, Client.Lobby.CharCustomization.ItemType.Skin);
      SkinItemData skinItemData = CustomizationItemsInfo.GetItem(curCharacterType, Client.Lobby.CharCustomization.ItemType.Skin, virtualGoodInfo.name) as SkinItemData;
      this.character3d.SetMatchSearchingPose();
      if (skinItemData == null)
        Debug.LogWarning("Can't cast itemData to skinItemData, name: " + virtualGoodInfo.name);
      else
        this.matchSearchingScreen.SetSkinInfo(skinItemData, curCharacterType);
      this.ShowView(this.matchSearchingScreen);
      this.headView.SetStateBack();
      this.menuCam.LookAtCharacter(true, Client.MonoBehaviours.Settings.Instance.cameraSettings.matchSearching);
      this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ShowMatchSearchingScreen"));
      this.ProcessTutorial();
      this.screensHystory.SetCurScreen(MenuScreen.MatchStartPreview);
    }

    /// <summary>
    /// Cancels only while the lobby reports matchmaking InProgress; any other status returns
    /// without a request.
    /// </summary>
    private void CancelMatchSearching()
    {
      if (this.lobbyNetwork.MatchMakingStatus != MatchMakingStatus.InProgress)
        return;
      this.lobbyNetwork.CancelMatchMaking();
    }

    /// <summary>
    /// Each level gained is queued in the level up window; the history records LevelUp so escape
    /// presses its continue button.
    /// </summary>
    private void OnLevelUp(int level)
    {
      this.HideAll(this.levelUpWindow);
      CharacterType curCharacterType = this.lobbyNetwork.LocalProfile.curCharacterType;
      this.levelUpWindow.AddLevelIntoQueue(curCharacterType, level);
      this.ShowView(this.levelUpWindow);
      this.screensHystory.SetCurScreen(MenuScreen.LevelUp);
    }

    /// <summary>
    /// After the levels are approved, the match result screen resumes applying experience if it was
    /// waiting, otherwise the main screen returns.
    /// </summary>
    private void OnLevelUpApproved()
    {
      if (this.matchResultView.WaitingForContinue)
      {
        this.HideAll();
        this.ShowView(this.matchResultView);
        this.matchResultView.ContinueExpApplying();
        this.screensHystory.SetCurScreen(MenuScreen.MatchResult);
      }
      else
        this.ShowMainScreen();
    }

    /// <summary>
    /// Does nothing before the profile arrives.
    /// </summary>
    internal void ShowSpecialOfferWindow()
    {
      if (!this.lobbyNetwork.ProfileReceived)
        return;
      this.matchSearchingScreen.SetOpenButtonActive(false);
      this.HideAll(this.specialOfferWindow);
      this.character3d.Hide();
      this.headView.SetStateBack();
      this.ShowView(this.specialOfferWindow);
      this.screensHystory.SetCurScreen(MenuScreen.SpecialOffer);
      this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ShowSpecialOfferWindow"));
    }

    /// <summary>
    /// TargetLevel -1 comes from the parameterless overload used by the head view and the history;
    /// the customization window passes a specific level.
    /// </summary>
    private void ShowLevelsMap(int level)
    {
      if (!this.lobbyNetwork.ProfileReceived)
        return;
      this.matchSearchingScreen.SetOpenButtonActive(false);
      this.HideAll(this.levelsMapWindow);
      this.character3d.Hide();
      this.headView.SetStateBack();
      this.levelsMapWindow.TargetLevel = level;
      this.ShowView(this.levelsMapWindow);
      this.screensHystory.SetCurScreen(MenuScreen.LevelsMap);
    }

    private void ShowLevelsMap()
    {
      this.ShowLevelsMap(-1);
    }

    /// <summary>
    /// Accepts levels 2 to LevelsInfo.MaxLevel. The claim request is sent and the reward window is
    /// filled from local level data without waiting for a response.
    /// </summary>
    private void GetLevelUpReward(int level)
    {
      if (level < 2 || level > this.lobbyNetwork.LevelsInfo.MaxLevel)
        return;
      this.lobbyNetwork.GetLevelUpReward(level);
      LevelInfo levelInfo = this.lobbyNetwork.LevelsInfo.GetLevelInfo(level);
      RewardInfo rewardInfo = new RewardInfo()
      {
        currencies = levelInfo.currenciesReward,
        VGoods = levelInfo.vGoodsReward,
        reason = "levelUp" + level.ToString()
      };
      for (int index = 0; index < rewardInfo.VGoods.Length; ++index)
      {
        RewardInfo.VirtualGood vGood = rewardInfo.VGoods[index];
        // Parachute and Skin goods the player already holds more than one of get quantity -1 in
        // the shown reward.
        if (vGood.name.EndsWith("Parachute") || vGood.name.EndsWith("Skin"))
        {
          VirtualGoodInfo virtualGoodInfo = this.lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(vGood.name);
          if (virtualGoodInfo.initialized && virtualGoodInfo.possessionAmount > 1)
            rewardInfo.VGoods[index].quantity = -1f;
        }
      }
      this.rewardView.Init(rewardInfo);
      // Continue defaults to the levels map; each access item or skin among the rewards overrides
      // it, so the last match wins. A reward listing a skin and then the rating access item leads
      // to the rating screen.
      this.rewardView.onContinueButtonClick = new Action(this.ShowLevelsMap);
      this.rewardView.SetButtonLabel(LocalizationManager.GetLocalizedValue("rewardWindowToLevels"));
      foreach (RewardInfo.VirtualGood vGoodsReward in levelInfo.vGoodsReward)
      {
        if (vGoodsReward.name == RatingSystemInfo.accessItemName)
        {
          this.rewardView.onContinueButtonClick = new Action(this.ShowRatingScreen);
          this.rewardView.SetButtonLabel(LocalizationManager.GetLocalizedValue("rewardWindowToRating"));
        }
        else if (vGoodsReward.name == WeeklyEventInfo.accessItemName)
        {
          this.rewardView.onContinueButtonClick = new Action(this.ShowTournamentInfo);
          this.rewardView.SetButtonLabel(LocalizationManager.GetLocalizedValue("rewardWindowToWeeklyEvent"));
        }
        else if (vGoodsReward.name.Contains("Skin"))
        {
          this.rewardView.onContinueButtonClick = new Action(this.ShowCharCustomization);
          this.rewardView.SetButtonLabel(LocalizationManager.GetLocalizedValue("rewardWindowToCharacters"));
        }
      }
      this.HideAll(this.rewardView);
      this.ShowView(this.rewardView);
      this.headView.SetStateBack();
    }

    /// <summary>
    /// Settings is shown directly, outside enabledViews, and the history records Main.
    /// </summary>
    private void ShowSettings()
    {
      this.settings.Show();
      this.screensHystory.SetCurScreen(MenuScreen.Main);
    }

    /// <summary>
    /// Toggling the skills shop switches the recorded screen between SkillsShop and
    /// MatchStartPreview and reports the new state to analytics.
    /// </summary>
    private void OnSkillsShopSetActive(bool active)
    {
      if (active)
        this.screensHystory.SetCurScreen(MenuScreen.SkillsShop);
      else
        this.screensHystory.SetCurScreen(MenuScreen.MatchStartPreview);
      this.lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("SkillsShopSetActive").AddParam("active", (object) active));
    }

    /// <summary>
    /// Raises the message window above the rest of the canvas and fills it with the localized error
    /// text and button label.
    /// </summary>
    private void ShowMatchStartErrorScreen()
    {
      this.messageWindow.transform.SetAsLastSibling();
      this.messageWindow.SetMsgText(LocalizationManager.GetLocalizedValue("errorScreenText")).SetBtnText(LocalizationManager.GetLocalizedValue("errorScreenButtonText")).Show();
    }

    /// <summary>
    /// The purchase callback carries the offer name and reward captured at the click.
    /// </summary>
    private void OnClickOffer(string name, int compensation, RewardInfo reward)
    {
      this.googlePurchaseManager.BuyProduct(name, compensation, (Action<bool>) (res => this.OnSpecialOfferBuyResult(name, res, reward)));
    }

    /// <summary>
    /// A failed purchase is only logged. On success the purchase is reported to analytics and the
    /// reward window replaces the menu, with continue returning to the main screen.
    /// </summary>
    private void OnSpecialOfferBuyResult(string name, bool result, RewardInfo reward)
    {
      Debug.Log("Special offer BUY: " + result.ToString());
      if (!result)
        return;
      AnalyticsData analyticsData = new AnalyticsData("SpecialOfferBuy");
      analyticsData.Params.Add("name", name);
      this.lobbyNetwork.SendAnalyticsEvent(analyticsData);
      this.HideAll(this.rewardView);
      this.rewardView.Init(reward);
      this.rewardView.onContinueButtonClick = new Action(this.ShowMainScreen);
      this.rewardView.SetButtonLabel(LocalizationManager.GetLocalizedValue("continueRewardWindow"));
      this.ShowView(this.rewardView);
      this.headView.SetStateBack();
    }
  }
}
