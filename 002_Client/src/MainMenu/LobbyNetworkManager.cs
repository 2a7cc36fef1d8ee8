/*
 * Watches the lobby connection every frame and shows a connection-status overlay until the client
 * is connected and holds a valid server state. Update drives everything. It discards the cached
 * state every 60 seconds and downloads and parses a state document from the configured stack. It
 * applies proxy addresses and a proxy-list URL from that document, and it blocks progress on a
 * version mismatch or a non-normal stack status. CreateWindow builds the overlay lazily,
 * DestroyWindow tears it down, and the overlay's button either opens the update URL or restarts
 * the reconnect timer. The static ServerStateIsValid flag is shared beyond this class.
 */
using System.Net;
using Client.Network;
using Client.Network.Lobby;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Client.MainMenu
{
    #region LobbyNetworkManager
    /// <summary>
    /// Update must be called once per frame. The instance owns the overlay it instantiates and
    /// destroys it once the connection succeeds or HideWindow is called.
    /// </summary>
    public class LobbyNetworkManager
    {
        /// <summary>
        /// Static switch checked first in Update; while it is false no state is fetched and the
        /// overlay stays as it is.
        /// </summary>
        public static bool enabled = true;

        readonly ILobbyNetwork lobbyNetwork;
        /// <summary>
        /// Once a version mismatch sets this, it is never cleared, so Update stays inert and the
        /// button keeps opening the update URL.
        /// </summary>
        bool requiredUpdate;
        /// <summary>
        /// Set when the stack reports a non-normal status; Update does nothing until the button
        /// clears it.
        /// </summary>
        bool waitStackRecheck;
        /// <summary>
        /// Pending state-document request, null when none is in flight. Each finished request is
        /// disposed and cleared before a new one starts.
        /// </summary>
        UnityWebRequestAsyncOperation? stateDownloadAsyncOperation;
        /// <summary>
        /// When true, the overlay appears at once instead of after the 4-second grace period. It is
        /// set after a successful connection or a button press, so later drops show immediately.
        /// </summary>
        bool disableDelayOnFirstMessage;
        /// <summary>
        /// Decides where progress text goes: the bare state text while the player has never been
        /// authorized, and the error window afterwards.
        /// </summary>
        bool wasNotAuthorized = true;

        /// <summary>
        /// Seconds of Time.time after which a received server state is discarded and fetched again.
        /// </summary>
        const float resetServerStateTimeout = 60f;
        float nextResetServerStateTime;

        Text? stateText;
        GameObject? errorCanvasObject;
        GameObject? errorWindowObject;
        Text? errorWindowText;
        Text? errorWindowText2;
        GameObject? buttonObject;

        /// <summary>
        /// Seconds spent without a usable connection. Update grows it in capped steps, and it is
        /// reset whenever the window is destroyed or the button is pressed.
        /// </summary>
        float disconnectTimeElapsed;

        /// <summary>
        /// True means either no state stack is configured or the last state document passed the
        /// version and status checks.
        /// </summary>
        internal static bool ServerStateIsValid { get; private set; }

        internal LobbyNetworkManager(ILobbyNetwork lobbyNetwork)
        {
            this.lobbyNetwork = lobbyNetwork;
            // With no configured stack there is nothing to download, so the state counts as valid
            // from the start.
            if (string.IsNullOrEmpty(Main.StateServerStack))
                ServerStateIsValid = true;

            nextResetServerStateTime = Time.time + resetServerStateTimeout;
        }

        /// <summary>
        /// Schedules the next reset 60 seconds out. When a stack is configured, it also forces a
        /// new download and restores the delay before the overlay appears.
        /// </summary>
        internal void ResetReceivedServerState()
        {
            nextResetServerStateTime = Time.time + resetServerStateTimeout;
            if (string.IsNullOrEmpty(Main.StateServerStack))
            {
                return;
            }

            ServerStateIsValid = false;
            disableDelayOnFirstMessage = false;
        }

        internal void Update()
        {
            // A pending update or stack recheck freezes all processing, including the periodic
            // state reset.
            if (!enabled || requiredUpdate || waitStackRecheck) return;

            if (Time.time > nextResetServerStateTime)
            {
                ResetReceivedServerState();
            }

            // Success case: record that authorization was reached once and remove any overlay.
            if (lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && ServerStateIsValid)
            {
                disableDelayOnFirstMessage = true;
                if (lobbyNetwork.IsAuthorized)
                {
                    wasNotAuthorized = false;
                }

                DestroyWindow();
                return;
            }

            // With no network at all, the timer restarts every frame, so the long-disconnect
            // branch cannot be reached until reachability returns.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                disconnectTimeElapsed = 0;
                disableDelayOnFirstMessage = false;
                CreateWindow(false);
                errorWindowText!.text = LocalizationManager.GetLocalizedValue("networkConnectionNotReachable");
                errorWindowText2!.text = "";
                stateText!.text = "";
                buttonObject!.SetActive(false);
            }
            else
            {
                if (!ServerStateIsValid)
                {
                    // Starts the download on one frame and polls it on later frames; the 5-second
                    // timeout bounds each attempt.
                    if (stateDownloadAsyncOperation == null)
                    {
                        var req = UnityWebRequest.Get($"http://config.example:10000/{Main.StateServerStack}/state/");
                        req.timeout = 5;
                        stateDownloadAsyncOperation = req.SendWebRequest();
                    }
                    else
                    {
                        if (stateDownloadAsyncOperation.isDone)
                        {
                            // A failed request is dropped so the next frame starts a fresh one;
                            // the disconnect timer below keeps running meanwhile.
                            if (stateDownloadAsyncOperation.webRequest.isHttpError
                                || stateDownloadAsyncOperation.webRequest.isNetworkError)
                            {
                                stateDownloadAsyncOperation.webRequest.Dispose();
                                stateDownloadAsyncOperation = null;
                            }
                            else
                            {
                                // Malformed JSON throws ArgumentException from JsonUtility and is
                                // treated like a null result.
                                State? state = null;
                                try
                                {
                                    state =
                                        JsonUtility.FromJson<State>(stateDownloadAsyncOperation.webRequest.downloadHandler
                                            .text);
                                }
                                catch (System.ArgumentException)
                                {
                                }

                                // A null result gives up this frame before touching the timer, and
                                // the next frame retries.
                                if (state == null)
                                {
                                    stateDownloadAsyncOperation.webRequest.Dispose();
                                    stateDownloadAsyncOperation = null;
                                    return;
                                }
                                // Each address is applied only when present and parseable;
                                // otherwise the current one is kept.
                                if (!string.IsNullOrEmpty(state.lobbyProxyIpAddress) && IPAddress.TryParse(state.lobbyProxyIpAddress, out var newIp))
                                {
                                    Main.currentLobbyProxyIp = newIp;
                                }

                                if (!string.IsNullOrEmpty(state.realtimeProxyIpAddress) && IPAddress.TryParse(state.realtimeProxyIpAddress, out newIp))
                                {
                                    Main.currentRealtimeProxyIp = newIp;
                                    // The realtime address endpoint always uses port 20000 with
                                    // the new address.
                                    ProxyAddress.addressServerEndPoint = new IPEndPoint(Main.currentRealtimeProxyIp, 20000);
                                }

                                if (!string.IsNullOrEmpty(state.proxyListUrl))
                                {
                                    Main.proxyListCheckerUrl = state.proxyListUrl;
                                }

                                stateDownloadAsyncOperation.webRequest.Dispose();
                                stateDownloadAsyncOperation = null;

                                // Any difference between the running version and the state's
                                // version, in either direction, blocks the client until it is
                                // updated.
                                if (Application.version != state.version)
                                {
                                    CreateWindow(true);
                                    errorWindowObject!.SetActive(true);
                                    errorWindowText2!.text = LocalizationManager.GetLocalizedValue("requiredUpdate");
                                    errorWindowText!.text = "";
                                    stateText!.text = "";
                                    buttonObject!.SetActive(true);
                                    buttonObject.transform.GetComponentInChildren<Text>().text =
                                        LocalizationManager.GetLocalizedValue("updateButton");
                                    requiredUpdate = true;
                                    return;
                                }

                                // A PlannedWork status gives the key stackStatusPlannedWork, while
                                // a number outside the enum, say 7, gives stackStatusUnknown.
                                if (state.status != State.StackStatus.Normal)
                                {
                                    var localizedKey = "stackStatus" + (
                                        System.Enum.IsDefined(typeof(State.StackStatus), (int) state.status)
                                            ? state.status.ToString()
                                            : "Unknown");

                                    CreateWindow(false);
                                    errorWindowObject!.SetActive(true);
                                    errorWindowText2!.text = LocalizationManager.GetLocalizedValue(localizedKey);
                                    errorWindowText!.text = "";
                                    stateText!.text = "";
                                    buttonObject!.SetActive(true);
                                    waitStackRecheck = true;
                                    return;
                                }
                                
                                // Reached only when the version matches and the status is Normal.
                                ServerStateIsValid = true;
                            }
                        }
                    }
                }
                
                // Each frame adds at most 0.1 seconds, so a stall cannot jump the timer past the
                // thresholds; a 2-second hitch counts as 0.1.
                disconnectTimeElapsed += Mathf.Min(Time.unscaledDeltaTime, 0.1f);
                // The overlay stays hidden for the first 4 seconds of a drop unless
                // disableDelayOnFirstMessage is set.
                if (disableDelayOnFirstMessage || disconnectTimeElapsed > 4)
                {
                    CreateWindow(false);
                    // After 30 seconds the message becomes an error with the reconnect button;
                    // before that it is progress text showing the elapsed seconds.
                    if (disconnectTimeElapsed > 30)
                    {
                        errorWindowObject!.SetActive(true);
                        buttonObject!.SetActive(true);
                        stateText!.text = "";
                        errorWindowText!.text = "";
                        string key;
                        // The message names the first failing layer: general internet, then the
                        // state server, then the game server.
                        if (!ExternalServiceAvailableChecker.IsAvailable)
                        {
                            key = "internetNotReachable";
                        }
                        else if (!ServerStateIsValid)
                        {
                            key = "stateServerNotReachable";
                        }
                        else
                        {
                            key = "serverNotReachable";
                        }
                        errorWindowText2!.text = LocalizationManager.GetLocalizedValue(key);
                    }
                    else
                    {
                        buttonObject!.SetActive(false);
                        errorWindowText2!.text = "";
                        string key;
                        if (!ExternalServiceAvailableChecker.IsAvailable)
                        {
                            key = "connectingToInternet";
                        }
                        else if (!ServerStateIsValid)
                        {
                            key = "receivingServerState";
                        }
                        else
                        {
                            key = "connectingToServer";
                        }
                        // Elapsed time is truncated to whole seconds, so 12.9 shows as 12.
                        string text = LocalizationManager.GetFormat(key, (int) disconnectTimeElapsed);
                        if (wasNotAuthorized)
                        {
                            errorWindowObject!.SetActive(false);
                            stateText!.text = text;
                        }
                        else
                        {
                            errorWindowObject!.SetActive(true);
                            errorWindowText!.text = text;
                            stateText!.text = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the overlay only once and returns at once on later calls, so versionCheckError
        /// affects AdditionalInfoObj only on the first creation.
        /// </summary>
        void CreateWindow(bool versionCheckError)
        {
            if (errorCanvasObject == null)
            {
                errorCanvasObject = Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/UI/LobbyConnectionCanvas"));
                stateText = errorCanvasObject!.transform.Find<Text>("StateText");
                errorWindowObject = errorCanvasObject.transform.Find("Window").gameObject;
                errorWindowText = errorWindowObject.transform.Find<Text>("Border/Text");
                errorWindowText2 = errorWindowObject.transform.Find<Text>("Border/Text2");
                buttonObject = errorWindowObject.transform.Find("Border/ReconnectButton").gameObject;
                // The listener is attached once per created canvas, matching the single creation.
                buttonObject!.GetComponent<Button>().onClick.AddListener(ButtonClick);
                errorCanvasObject.transform.Find("AdditionalInfoObj").gameObject.SetActive(versionCheckError);
            }
        }

        /// <summary>
        /// When an update is required, opens a URL built from the application identifier. Otherwise
        /// it clears the stack-recheck block and restarts the timer with the overlay shown
        /// immediately, so Update retries from zero.
        /// </summary>
        void ButtonClick()
        {
            if (requiredUpdate)
            {
                Application.OpenURL("market://details?id=" + Application.identifier);
            }
            else
            {
                if (waitStackRecheck)
                {
                    waitStackRecheck = false;
                }

                disconnectTimeElapsed = 0;
                disableDelayOnFirstMessage = true;
            }
        }

        /// <summary>
        /// Acts only when a canvas exists; clearing the references lets the next CreateWindow
        /// rebuild everything.
        /// </summary>
        void DestroyWindow()
        {
            if (errorCanvasObject != null)
            {
                Object.Destroy(errorCanvasObject);
                errorCanvasObject = null;
                stateText = null;
                errorWindowText = null;
                errorWindowText2 = null;
                buttonObject = null;
                disconnectTimeElapsed = 0;
            }
        }

        /// <summary>
        /// Target for JsonUtility.FromJson, so field names must match the JSON keys, and
        /// JsonUtility reads the enum field as an integer.
        /// </summary>
        class State
        {
            public enum StackStatus
            {
                Normal = 0,
                PlannedWork = 1,
                Crash = 2
            }
            
            public string version;
            public StackStatus status;
            public string lobbyProxyIpAddress;
            public string realtimeProxyIpAddress;
            public string proxyListUrl;
        }

        /// <summary>
        /// Unlike DestroyWindow, resets the timer even when no canvas exists.
        /// </summary>
        internal void HideWindow()
        {
            disconnectTimeElapsed = 0;
            DestroyWindow();
        }
    }
    #endregion
}
