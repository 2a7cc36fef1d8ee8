/*
 * Runs the client as one persistent singleton whose Update drives a state machine. The usual path
 * is Init, LoadingMainMenu, MainMenu, then LoadingGame, InitGame and Game, with LoadMainMenu
 * bringing it back to the menu. Scene loads take two frames: one Update calls
 * SceneManager.LoadScene and a later Update moves to the next state. Network and ad providers are
 * set from outside through the static Init methods, and Init waits for them. The class also counts
 * app launches to decide when to show ads, keeps a session log file, sends analytics, and drops a
 * multiplayer match that stalls or has the wrong id.
 */
using Client.Analytics;
using Client.Network;
using Client.Advertisements;
using Client.Game;
using Client.MainMenu;
using Client.MonoBehaviours;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Lobby.CharCustomization;
using Client.Loading;
using Client.PushNotifications;
using Client.UI;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using Client.Network.Game;
using Time = UnityEngine.Time;

namespace Client
{
    public class Main : MonoBehaviour
    {
        /// <summary>
        /// Why the last multiplayer match was abandoned; reset to Default whenever a game scene
        /// starts loading.
        /// </summary>
        public enum ValidatMatchStatus
        {
            Default = 0,
            MismatchMatchId,
            ConnectTimeout,
            StartMatchTimeout
        }

        public enum GameType : byte
        {
            Multiplayer,
            BalanceTest,
            Tutorial
        }

        /// <summary>
        /// Update switches on these states.
        /// </summary>
        internal enum State : byte
        {
            Init,
            LoadingMainMenu,
            MainMenu,
            LoadingGame,
            InitGame,
            Lobby,
            Game
        }

        /// <summary>
        /// Must be set before Awake runs, or Awake throws.
        /// </summary>
        public static string ApplicationId;

        public static volatile System.Net.IPAddress currentLobbyProxyIp = System.Net.IPAddress.Parse("203.0.113.10");
        public static volatile System.Net.IPAddress currentRealtimeProxyIp = System.Net.IPAddress.Parse("203.0.113.10");
        public static volatile string proxyListCheckerUrl = "http://203.0.113.10:9000/state/";

        private State currentState;
        private GameType gameType;

        private ILobbyNetwork lobbyNetwork;
        private IGameNetwork gameNetwork;
        private IAdvertisementProvider advertisementProvider;

        private MainMenuManager mainMenuManager;
        private GameManager gameManager;
        private LoadingScreenManager loadingScreenManager;

        private static readonly object logLockObject = new object();

        internal static State CurrentState
        {
            get { return instance.currentState; }
        }

        public static ValidatMatchStatus MatchValidationStatus { get; private set; }

        internal static string StateServerStack { get; private set; }

        public static bool IsAdvertisementsEnabled
        {
            // Launch count starts at 1 for the first run, so ads begin on the third launch and
            // never run in the editor.
            get { return CurrentAppLaunch > 2 && !Application.isEditor; }
        }
        public static int CurrentAppLaunch { get; private set; }
        public static IAdvertisementProvider AdvertisementProvider { get { return instance.advertisementProvider; } }

        /// <summary>
        /// The one live Main; the static members below read from it, so they fail before Awake has
        /// set it.
        /// </summary>
        private static Main instance;

        private Texture2D shadowTex;
        private Texture2D defaultFogOfWarTexture;
        private bool networkInterfacesInitialized;
        private bool sceneLoadCalled;
        private bool updateProfileRequired;
        public AudioMixer masterAudioMixer;
        public AudioMixerGroup musicAudioMixerGroup;
        public AudioMixerGroup soundEffectAudioMixerGroup;

        public static AudioMixer MasterAudioMixer { get { return instance.masterAudioMixer; } }
        public static AudioMixerGroup MusicAudioMixerGroup { get { return instance.musicAudioMixerGroup; } }
        public static AudioMixerGroup SoundEffectAudioMixerGroup { get { return instance.soundEffectAudioMixerGroup; } }

        /// <summary>
        /// True on every third launch (3, 6, 9...); Init clears it after the ad is shown or after a
        /// 2 second wait.
        /// </summary>
        private bool requiredAdvertisementOnAppLaunch;
        /// <summary>
        /// Counts returns from a match while ads were allowed; every third one shows an unrewarded
        /// ad.
        /// </summary>
        private int returnFromMatchAmount;
        /// <summary>
        /// While true, LoadingMainMenu waits; the ad callback clears it.
        /// </summary>
        private bool waitForAdvertisement;
        /// <summary>
        /// Unscaled seconds spent in Init waiting for a launch ad to become available.
        /// </summary>
        private float waitForLaunchAdsStartTime;

        private void Awake()
        {
            // The counter goes up before the duplicate check, so every Awake counts, including
            // that of an instance that is destroyed.
            CurrentAppLaunch = PlayerPrefs.GetInt("CurrentAppLaunch", 0);
            CurrentAppLaunch += 1;
            PlayerPrefs.SetInt("CurrentAppLaunch", CurrentAppLaunch);
            PlayerPrefs.Save();

            requiredAdvertisementOnAppLaunch = CurrentAppLaunch % 3 == 0;

			ProxyAddress.addressServerEndPoint = new System.Net.IPEndPoint(currentRealtimeProxyIp, 20000);

			// A second Main is destroyed here, so only the first one keeps the log hook and the
			// state machine.
			if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            try
            {
                // Each run starts a fresh session log; a failed delete is ignored.
                if (File.Exists(Application.persistentDataPath + "/SessionLog.txt"))
                {
                    File.Delete(Application.persistentDataPath + "/SessionLog.txt");
                }
            }
            catch
            {
            }
           Application.logMessageReceived += HandleLog;

            SkillSystem.Init();        

            if (ApplicationId == null)
            {
                // This check comes before instance is assigned, so a missing ID leaves no live
                // Main.
                throw new Exception("Application ID not found!");
            }
            instance = this;

            DontDestroyOnLoad(gameObject);
            GeneralAudioManager.Init();
            VkApi.Init();
            LocalizationManager.Init();
            CustomizationItemsInfo.Init();
            loadingScreenManager = new LoadingScreenManager();
            shadowTex = Resources.Load<Texture2D>("Textures/CloudShadow");
            Shader.SetGlobalTexture("_CloudShadowTex", shadowTex);
            // A 1x1 fully transparent texture that LoadMainMenu sets as the global _FogOfWar
            // texture.
            defaultFogOfWarTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            defaultFogOfWarTexture.SetPixel(0, 0, new Color32(0, 0, 0, 0));
            defaultFogOfWarTexture.Apply();
        }

        private void OnDestroy()
        {
            // Only the live instance unhooks the log handler, so destroying a duplicate does not
            // stop logging.
            if (instance == this)
            {
                Application.logMessageReceived -= HandleLog;
                instance = null;
            }
        }

        /// <summary>
        /// Appends every Unity log message to the session log with local and UTC time, and sends
        /// errors and exceptions as "Error" analytics events. Any failure in the lock, such as a
        /// file error or a null instance, is swallowed. Exceptions also open the error window,
        /// which pauses the state machine in Update.
        /// </summary>
        public static void HandleLog(string msg, string stackTrace, LogType logType)
        {
            lock (logLockObject)
            {
                try
                {
                    File.AppendAllText(Application.persistentDataPath + "/SessionLog.txt", DateTime.Now + " UTC: " + DateTime.UtcNow + ": " + logType + " " + msg + "\r\n");
                    if (logType == LogType.Exception || logType == LogType.Error)
                    {
                        var gameEvent = new AnalyticsData("Error");
                        gameEvent.AddParam("stackTrace", stackTrace);
                        gameEvent.AddParam("msg", msg);
                        Main.instance.SendAnalyticsEvent(gameEvent);
                    }
                }
                catch
                {
                }
            }
            if (logType == LogType.Exception)
            {
                ErrorWindow.ShowError(msg, stackTrace);
            }
        }

        public static void InitNetworkInterfaces(ILobbyNetwork lobby, IGameNetwork game, string stateServerStack)
        {
            // May be called only once; Init in Update does not go on until this has run.
            if (instance.networkInterfacesInitialized)
            {
                throw new Exception("Network interfaces already initialized!");
            }
            instance.lobbyNetwork = lobby;
            instance.gameNetwork = game;
            StateServerStack = stateServerStack;
            instance.networkInterfacesInitialized = true;
        }

        public static void InitAdvertisementProvider(IAdvertisementProvider advertisementProvider)
        {
            if (instance.advertisementProvider != null)
            {
                throw new Exception("AdvertisementProvider already initialized!");
            }

            instance.advertisementProvider = advertisementProvider;
        }

        /// <summary>
        /// Leaves any allowed state for the menu: it ends analytics progression, stops both
        /// managers, clears the load and connection flags and shows the loading screen. The next
        /// Updates load the MainMenu scene. gameInterrupted marks the progression as failed. A
        /// tutorial progression always ends here. A multiplayer one ends here only when
        /// interrupted. advertisementAvailable lets a return from Game count toward the every third
        /// match ad.
        /// </summary>
        internal static void LoadMainMenu(bool gameInterrupted, bool advertisementAvailable)
        {
            // Sent before the state check, so a rejected call is still reported.
            var loadMenuRequestEvent = new AnalyticsData("LoadMainMenuRequest");
            instance.SendAnalyticsEvent(loadMenuRequestEvent);
            if (instance.currentState != State.MainMenu && instance.currentState != State.Game && instance.currentState != State.Init && instance.currentState != State.Lobby)
            {
                throw new Exception("LoadMainMenu allowed from MainMenu or Game or Init or Lobby!");
            }

            var prevState = instance.currentState;

            var result = new ProgressionEventParams();

            result.SetSuccessfulCompletion(!gameInterrupted);
            if (instance.gameType == GameType.Tutorial)
            {
                instance.lobbyNetwork.EndAnalyticProgression(ProgressionLocation.Tutorial, result);
            }
            else
            {
                if (instance.gameType == GameType.Multiplayer && gameInterrupted)
                {
                    instance.lobbyNetwork.EndAnalyticProgression(ProgressionLocation.Game, result);
                }
            }

            if (instance.gameManager != null)
            {
                instance.gameManager.Stop();
                instance.gameManager = null;
            }

            if (instance.mainMenuManager != null)
            {
                instance.mainMenuManager.Stop();
                instance.mainMenuManager = null;
            }

            // Clears the lobby's matchmaking status so the menu starts with none in progress.
            instance.lobbyNetwork.ResetMatchMakingStatus();

            // Cleared so ValidateMatch waits again for the init message in the next match.
            instance.connected = false;
            instance.sceneLoadCalled = false;
            instance.currentState = State.LoadingMainMenu;
            // Makes the MainMenu state request a fresh profile once the lobby is connected and
            // authorized.
            instance.updateProfileRequired = true;
            Shader.SetGlobalVector("_CloudShadowParams", new Vector4(0.018f, 0, 0.93f));
            Shader.SetGlobalTexture("_FogOfWar", instance.defaultFogOfWarTexture);
            System.GC.Collect();
            // BalanceTest is not Multiplayer, so no skill slots are shown on this loading screen.
            instance.loadingScreenManager.Show(instance.transform, GameType.BalanceTest, null);

            if (prevState == State.Game && advertisementAvailable && IsAdvertisementsEnabled)
            {
                // Pre-increment: the 3rd, 6th, 9th qualifying return shows an ad, so 1 and 2
                // don't.
                if (++instance.returnFromMatchAmount % 3 == 0)
                {
                    if (AdvertisementProvider.IsUnrewardedAvailable)
                    {
                        instance.waitForAdvertisement = true;
                        // The menu scene load waits on waitForAdvertisement until this callback
                        // runs.
                        AdvertisementProvider.ShowUnrewarded(showResult =>
                        {
                            instance.waitForAdvertisement = false;
                            SendToAnalyticsAdvertisementShowResult(false, showResult, nameof(LoadMainMenu));
                        });
                    }
                    else
                    {
                        SendToAnalyticsAdvertisementShowResult(false, AdvertisementShowResult.Unavailable, nameof(LoadMainMenu));
                    }
                }
            }
        }

        /// <summary>
        /// Multiplayer may start only from the menu; other game types are not checked against the
        /// state. Skills appear on the loading screen only for a player above level 1.
        /// </summary>
        public static void LoadGame(GameType gameType)
        {
            if (gameType == GameType.Multiplayer && instance.currentState != State.MainMenu)
            {
                throw new InvalidOperationException(string.Format("{0}({1}) allowed from {2} only!", nameof(LoadGame), gameType, State.MainMenu));
            }

            if (instance.mainMenuManager != null)
            {
                instance.mainMenuManager.Stop();
                instance.mainMenuManager = null;
            }

            instance.sceneLoadCalled = false;
            instance.currentState = State.LoadingGame;
            instance.gameType = gameType;
            System.GC.Collect();
            instance.loadingScreenManager.Show(instance.transform, gameType, gameType == GameType.Multiplayer && instance.lobbyNetwork.LocalProfile.levelInfo.level > 1 ? instance.lobbyNetwork.LocalProfile.passiveSkillSet : null);
            Shader.SetGlobalVector("_CloudShadowParams", new Vector4(0.018f, 0.35f, 0.93f));
            // The first LoadingGame Update only clears this flag, so the scene load begins one
            // frame later.
            frameSkip = true;
        }

        /// <summary>
        /// Unlike SendAnalyticsEvent, this has no null check on lobbyNetwork.
        /// </summary>
        internal static void SendAnalyticsEventGlobal(AnalyticsData gameEvent)
        {
            instance.lobbyNetwork.SendAnalyticsEvent(gameEvent);
        }

        private void SendAnalyticsEvent(AnalyticsData gameEvent)
        {
            // Log handling and early startup can send events before InitNetworkInterfaces has run.
            if(lobbyNetwork == null)
            {
                Debug.LogWarning("Failed to send analytics event, lobbyNetwork is not ready");
                return;
            }

            lobbyNetwork.SendAnalyticsEvent(gameEvent);
        }

        internal static void ConnectToGamesparksRT()
        {
            // Connects only from Disconnected, so repeat calls while connecting or connected do
            // nothing.
            if (instance.gameNetwork.GameNetworkStatus == GameNetworkStatus.Disconnected)
            {
                Debug.Log("Connect to GameSparksRT");
                instance.gameNetwork.Connect(instance.lobbyNetwork.MatchInfo);
            }
        }

        public static void SendToAnalyticsAdvertisementShowResult(bool isRewarded, AdvertisementShowResult advertisementShowResult, string screenName)
        {
            var gameEvent = new AnalyticsData("AdvertisementShowResult")
                .AddParam("Type", isRewarded ? "Rewarded" : "Unrewarded")
                .AddParam("Result", advertisementShowResult)
                .AddParam("ScreenName", screenName);

            instance.SendAnalyticsEvent(gameEvent);
        }

        /// <summary>
        /// Time.time when the current timeout window began; it is reset when a game starts and when
        /// the init message arrives.
        /// </summary>
        private float startWaitTime;
        /// <summary>
        /// True once the multiplayer game manager has reported its init message.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Timeouts are in seconds of Time.time.
        /// </summary>
        private const float connectTimeout = 40;
        private const float startMatchTimeout = 40;
        private const float initMatchTimeout = 10;

        private void Update()
        {
            if (currentState != State.Game)
            {
                // Service checks run everywhere except in a match.
                ExternalServiceAvailableChecker.Update();
            }
            Application.targetFrameRate = 30;
            // An open error window stops the state machine until it closes.
            if (ErrorWindow.Enabled)
            {
                return;
            }

            CharacterSkinnedMeshCreator.Update();

            switch (currentState)
            {
                case State.Init:
                    {
                        Client.MonoBehaviours.AudioSettings.Init();

                        // -1 is Unity's SleepTimeout.NeverSleep; the menu states use 20 seconds
                        // instead.
                        SetSleepTimeOut(-1);
                        // Update stays in Init until network, Google Play and the ad provider are
                        // all ready.
                        if (networkInterfacesInitialized && GooglePlayApi.IsInit && advertisementProvider != null) // wait while the interface will be initialized
                        {
                            if (IsAdvertisementsEnabled)
                            {                               
                                if (requiredAdvertisementOnAppLaunch)
                                {                                    
                                    if (AdvertisementProvider.IsUnrewardedAvailable)
                                    {
                                        waitForAdvertisement = true;
                                        requiredAdvertisementOnAppLaunch = false;
                                        // The ad callback runs later, so the next Update, with the
                                        // flag cleared, goes on to LoadMainMenu while
                                        // waitForAdvertisement holds the menu load.
                                        AdvertisementProvider.ShowUnrewarded(result =>
                                        {
                                            waitForAdvertisement = false;
                                            SendToAnalyticsAdvertisementShowResult(false, result, nameof(State.InitGame));
                                        });                                        
                                    }
                                    else
                                    {
                                        waitForLaunchAdsStartTime += Time.unscaledDeltaTime;
                                        // With no ad ready, this gives up after 2 unscaled
                                        // seconds; the Update after that loads the menu.
                                        if (waitForLaunchAdsStartTime > 2f)
                                        {
                                            requiredAdvertisementOnAppLaunch = false;
                                            waitForAdvertisement = false;

                                            SendToAnalyticsAdvertisementShowResult(false, AdvertisementShowResult.Unavailable, nameof(State.Init));
                                        }
                                    }                                    
                                }
                                else
                                {
                                    InitPushNotifications();

                                    // The state then becomes LoadingMainMenu, so push
                                    // notifications are set up only once.
                                    LoadMainMenu(false, false);
                                }
                            }
                            else
                            {
                                InitPushNotifications();

                                LoadMainMenu(false, false);
                            }
                        }

                        break;
                    }
                case State.LoadingMainMenu:

                    if (waitForAdvertisement)
                    {
                        break;
                    }

                    SetSleepTimeOut(-1);
                    // Scene loading has two steps: the first pass calls LoadScene, which Unity
                    // finishes at the next frame, and a later pass builds the menu manager on the
                    // loaded scene.
                    if (!sceneLoadCalled)
                    {
                        sceneLoadCalled = true;
                        var gameEvent = new AnalyticsData("StartMainMenuLoading");
                        SendAnalyticsEvent(gameEvent);
                        SceneManager.LoadScene("MainMenu");
                    }
                    else
                    {
                        currentState = State.MainMenu;
                        mainMenuManager = new MainMenuManager(lobbyNetwork);
                        loadingScreenManager.Hide();
                    }
                    break;

                case State.MainMenu:
                    // A lost connection or authorization marks the profile as stale, so it is
                    // fetched again after reconnecting.
                    if (!updateProfileRequired)
                    {
                        var networkStatus = mainMenuManager.lobbyNetwork.NetworkStatus;
                        if (networkStatus != LobbyNetworkStatus.Connected || !mainMenuManager.lobbyNetwork.IsAuthorized)
                        {
                            updateProfileRequired = true;
                        }
                    }

                    {
                        SetSleepTimeOut(20);                        
                        // Only one profile request is sent at a time; the flag is cleared before
                        // the request.
                        if (updateProfileRequired && instance.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected
                            && instance.lobbyNetwork.IsAuthorized && instance.lobbyNetwork.RequestingProfileStatus != RequestingProfileStatus.InProgress)
                        {
                            updateProfileRequired = false;
                            instance.lobbyNetwork.UpdateProfile();
                        }

                        mainMenuManager.Update();
                    }
                    break;
                case State.LoadingGame:
                    SetSleepTimeOut(-1);
                    if (frameSkip)
                    {
                        frameSkip = false;
                        break;
                    }
                    // As in LoadingMainMenu, the first pass creates the game manager and starts
                    // the scene load, and the next pass moves to InitGame.
                    if (!sceneLoadCalled)
                    {
                        sceneLoadCalled = true;
                        MatchValidationStatus = ValidatMatchStatus.Default;


                        ProgressionEventParams parameters = new ProgressionEventParams();

                        // Progression analytics start at difficulty 0 for the tutorial and 1 for
                        // multiplayer; balance tests send none.
                        switch (gameType)
                        {
                            case GameType.BalanceTest:
                                gameManager = new SinglePlayerGameManger(GameManager.GameMode.BalanceTest);
                                break;
                            case GameType.Tutorial:
                                gameManager = new SinglePlayerGameManger(GameManager.GameMode.Tutorial);
                                parameters.SetDifficulty(0);
                                lobbyNetwork.StartAnalyticProgression(ProgressionLocation.Tutorial, parameters);
                                break;
                            case GameType.Multiplayer:
                                parameters.SetDifficulty(1);
                                lobbyNetwork.StartAnalyticProgression(ProgressionLocation.Game, parameters);
                                gameManager = new MultiplayerGameManager(lobbyNetwork, gameNetwork, lobbyNetwork.MatchInfo);
                                break;
                        }

                        switch (gameType)
                        {
                            case GameType.BalanceTest:
                                SceneManager.LoadScene("BalanceTest");
                                break;
                            case GameType.Tutorial:
                                {
                                    var gameEvent = new AnalyticsData("TutorSceneLoadingStart");
                                    instance.SendAnalyticsEvent(gameEvent);
                                    SceneManager.LoadScene("Tutorial");
                                    break;
                                }
                            case GameType.Multiplayer:
                                {
                                    var gameEvent = new AnalyticsData("GameSceneLoadingStart");
                                    instance.SendAnalyticsEvent(gameEvent);
                                    SceneManager.LoadScene("Game");
                                    break;
                                }
                        }
                    }
                    else
                    {
                        currentState = State.InitGame;
                    }
                    break;

                case State.InitGame:
                    SetSleepTimeOut(-1);
                    // Load is called every frame until the manager reports InitComplete.
                    gameManager.Load();

                    if (gameManager.InitComplete)
                    {
                        var gameEvent = new AnalyticsData("GameManagerInitialized")
                            .AddParam("playedMatchCount", lobbyNetwork.PlayedMatchCount);
                        instance.SendAnalyticsEvent(gameEvent);

                        // Starts the connect timeout window that ValidateMatch checks.
                        startWaitTime = Time.time;
                        currentState = State.Game;
                        // Multiplayer keeps the loading screen until the manager is ready, which
                        // the Game state checks.
                        if (gameType != GameType.Multiplayer)
                        {
                            loadingScreenManager.Hide();
                        }

                        // A player kicked from this same match goes straight back to the menu as
                        // an interrupted game.
                        if (lobbyNetwork.MatchResultInfo != null && lobbyNetwork.MatchResultInfo.playerKicked && lobbyNetwork.MatchInfo.matchId == lobbyNetwork.MatchResultInfo.matchId)
                        {
                            LoadMainMenu(true, false);
                        }
                    }
                    break;

                case State.Lobby:
                    SetSleepTimeOut(-1);
                    // The cast assumes only multiplayer reaches this state.
                    if (((MultiplayerGameManager)gameManager).InitMessageRecieved && !connected)
                    {
                        Debug.Log("Connected after " + (Time.time - startWaitTime) + " seconds");
                        connected = true;
                        startWaitTime = Time.time;
                    }

                    ValidateMatch();
                    break;
                case State.Game:
                    SetSleepTimeOut(20);
                    // On failure LoadMainMenu has already run and stopped the manager, so this
                    // frame's update is skipped.
                    if (!ValidateMatch())
                    {
                        return;
                    }

                    gameManager.Update();
                    if (gameType == GameType.Multiplayer && ((MultiplayerGameManager)gameManager).IsReady)
                    {
                        loadingScreenManager.Hide();
                    }

                    break;
            }
        }

        private void LateUpdate()
        {
            if (currentState == State.Game)
            {
                gameManager.LateUpdate();
            }
        }

        /// <summary>
        /// Returns false after sending the player back to the menu when a multiplayer match has the
        /// wrong id or stalls. Timeouts count from startWaitTime: 40 s for the init message, 40 s
        /// in Lobby after it, and 10 s in Game to get ready. Example: the game starts at t=100 and
        /// the init message comes at t=105, so connected is set and the window restarts; if the
        /// match is not ready by t=115 it times out. Single player managers always pass.
        /// </summary>
        private bool ValidateMatch()
        {
            MultiplayerGameManager mgm = gameManager as MultiplayerGameManager;
            // Balance tests and the tutorial have no match to check.
            if (mgm == null)
            {
                return true;
            }

            if (lobbyNetwork.MatchInfo != null && !mgm.CheckMatch(lobbyNetwork.MatchInfo.matchId))
            {
                Debug.LogWarning("Mismatch match id! Returning to main menu!");
                MatchValidationStatus = ValidatMatchStatus.MismatchMatchId;
                LoadMainMenu(true, false);
                SendAnalyticsEvent(new AnalyticsData("MismatchMatchId"));
                return false;
            }

            if (!mgm.InitMessageRecieved && Time.time - startWaitTime >= connectTimeout)
            {
                Debug.LogWarning("Connect timeout!");
                MatchValidationStatus = ValidatMatchStatus.ConnectTimeout;
                LoadMainMenu(true, false);
                SendAnalyticsEvent(new AnalyticsData("ConnectTimeout"));
                return false;
            }

            if (currentState == State.Lobby)
            {
                if (mgm.InitMessageRecieved && Time.time - startWaitTime >= startMatchTimeout)
                {
                    Debug.LogWarning("Start match timeout!");
                    MatchValidationStatus = ValidatMatchStatus.StartMatchTimeout;
                    LoadMainMenu(true, false);
                    SendAnalyticsEvent(new AnalyticsData("StartMatchTimeout"));
                    return false;
                }
            }

            if (currentState == State.Game)
            {
                if (mgm.InitMessageRecieved && !connected)
                {
                    connected = true;
                    startWaitTime = Time.time;
                }

                if (connected && !mgm.IsReady && Time.time - startWaitTime >= initMatchTimeout)
                {
                    Debug.LogWarning("Init match timeout!");
                    MatchValidationStatus = ValidatMatchStatus.StartMatchTimeout;
                    LoadMainMenu(true, false);
                    SendAnalyticsEvent(new AnalyticsData("InitMatchTimeout"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Regaining focus in the menu clears the lobby server state already received.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            if (focus && currentState == State.MainMenu)
            {
                mainMenuManager.lobbyNetworkManager.ResetReceivedServerState();
            }
        }

        /// <summary>
        /// Static and shared; only LoadGame sets it and LoadingGame clears it.
        /// </summary>
        private static bool frameSkip = false;

        private void SetSleepTimeOut(int timeOut)
        {
            // Writes only on a change, so setting it every frame costs nothing.
            if (Screen.sleepTimeout != timeOut)
            {
                Screen.sleepTimeout = timeOut;
            }
        }

        /// <summary>
        /// Needs an INotificationsManager and a PushNotifications component on this GameObject and
        /// a local profile from the lobby. It links notification opens and receipts to analytics
        /// and then starts the notification system.
        /// </summary>
        private void InitPushNotifications()
        {
            INotificationsManager notificationsManager = this.GetComponent<INotificationsManager>();
            NotificationHandlersCreator notificationCreator = new NotificationHandlersCreator(lobbyNetwork.LocalProfile);

            notificationsManager.OnNotificationClicked += notification =>
            {
                var gameEvent = new AnalyticsData("OpenedByPushNotification")
                    .AddParam("Title", notification.Title)
                    .AddParam("Body", notification.Text);
                SendAnalyticsEvent(gameEvent);
            };

            notificationsManager.OnNotificationsReceived += notifications =>
            {
                foreach (var notification in notifications)
                {
                    var gameEvent = new AnalyticsData("NotificationReceived")
                        .AddParam("Id", notification.Id)
                        .AddParam("Text", notification.Text);
                    SendAnalyticsEvent(gameEvent);
                }
            };

            PushNotifications.PushNotifications notificationSystem = this.GetComponent<PushNotifications.PushNotifications>();
            notificationSystem.Initialize(notificationsManager, notificationCreator);
        }
    }
}
