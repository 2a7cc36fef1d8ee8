/*
 * Drives the matchmaking panel. It opens and closes with animations, switches between idle,
 * searching and match-found states, and while searching counts a timer down and fills a
 * players-found counter and slider with a randomly growing number. Show and Hide toggle the
 * panel's own enabled flag. The State setter swaps the animation sets of the old and new state,
 * and SetButtons runs after each of these to decide which of the open, start and cancel buttons
 * are visible. Update also highlights the map label and marker that match the static
 * MapButton.ZoneId. Button clicks are only forwarded as events for other code to handle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Client.UI;
using Client.UI.Behaviours;
using Client.MainMenu.UI.CharacterCustomization;
using Client.MonoBehaviours;
using Client.Lobby.CharCustomization;
using Client.Game;
using Client.Lobby;
using Client.Lobby.CustomNetworking;

namespace Client.MainMenu.UI
{
    class MatchSearchingScreen : MonoBehaviour, IMenuView
    {
        ITextMeshProUGUIAdapter timeLabel;
        [SerializeField]
        AnimationInfo mainAnimInfo;
        Slider playersFoundSlider;
        [SerializeField]
        AnimationInfo[] idleStateAnimations;
        [SerializeField]
        AnimationInfo[] searchingAnimations;
        [SerializeField]
        AnimationInfo[] foundAnimations;
        [SerializeField]
        AnimationInfo openScreenBtnAnim;

        [SerializeField]
        Button openScreenButton;
        [SerializeField]
        Button startSearchingButton;
        [SerializeField]
        Button cancelSearchingButton;
        [SerializeField]
        SkinInfo skinInfo;
        [SerializeField]
        Button toCustomizationButton;
        [SerializeField]
        CanvasGroup disabledOnSearching;

        ITextMeshProUGUIAdapter playersFoundCounterText;
        ITextMeshProUGUIAdapter timerLabel;
        MapButton mapButton;

        /// <summary>
        /// Hides the inherited Behaviour.enabled, so it tracks only whether the panel is shown;
        /// setting it does not stop Unity from calling Update.
        /// </summary>
        bool enabled;
        float searchTime;
        int labelTime;
        /// <summary>
        /// Static, so it is shared by every instance; while true, Update shows the full count
        /// instead of the simulated one.
        /// </summary>
        public static bool finishState;

        private int fakePlayersCount;
        private float showDelayTimer;
        /// <summary>
        /// Starts at -1 so the first Update applies the zone highlight even before any change.
        /// </summary>
        int lastZoneId = -1;
        public const float MatchmakingDelay = 1f;
        public bool Enabled
        {
            get { return enabled; }
        }

        ITextMeshProUGUIAdapter[] mapLabelTexts;
        GameObject[] mapLabelMarkers;

        public void Show()
        {
            if (enabled)
                return;

            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            enabled = true;
            // Assigns the field, not the State property, so no hide animations of the previous
            // state play, stateInited is left unchanged and the Searching counters are not reset
            // here.
            state = ScreenState.Idle;
            mainAnimInfo.animation.Play(mainAnimInfo.showAnimName);
            PlayShowAnimations(idleStateAnimations);
            SetButtons();
        }

        public void Hide()
        {
            if (!enabled)
                return;

            enabled = false;
            mainAnimInfo.animation.Play(mainAnimInfo.hideAnimName);
            if (state == ScreenState.Searching)
                PlayHideAnimations(searchingAnimations);
            else
                PlayHideAnimations(idleStateAnimations);
            // The counter stays hidden until the next simulated step in Update shows it again, and
            // the simulated count restarts from zero.
            playersFoundCounterText.Enabled = false;
            fakePlayersCount = 0;
            SetButtons();
        }

        bool openButtonActive;
        public event Action OnSearchButtonClick;
        public event Action OnCancelSearchingClick;
        public event Action OnOpenButtonClick;
        public event Action OnToCustomizationButtonClick;
        /// <summary>
        /// Writes the counter as full once, e.g. 10/10; the next simulated step in Update
        /// overwrites it unless finishState is set or the state has left Searching.
        /// </summary>
        public void SetSuccessState()
        {
            var maxCount = Client.MonoBehaviours.Settings.Instance.totalPlayerCount;
            playersFoundCounterText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", maxCount, maxCount);
        }
        public void SetSkinInfo(SkinItemData skinItemData, CharacterType characterType)
        {
            skinInfo.SetSkinData(skinItemData, characterType);
        }
        private void Update()
        {
            // MapButton.ZoneId is one-based against the label arrays: zone 2 turns index 1 white
            // with its marker on and dims the rest to grey, while a zone of 0 or beyond the label
            // count highlights none.
            if (lastZoneId != MapButton.ZoneId)
            {
                lastZoneId = MapButton.ZoneId;
                for (int i = 0; i < mapLabelTexts.Length; i++)
                {
                    mapLabelTexts[i].Color = i == lastZoneId - 1 ? Color.white : new Color(0.75f, 0.75f, 0.75f, 1f);
                    mapLabelMarkers[i].SetActive(i == lastZoneId - 1);
                }
            }
            if (State != ScreenState.Searching)
                return;
            showDelayTimer += Time.deltaTime;
            searchTime += Time.deltaTime;
            nextFakeStepTimer -= Time.deltaTime;
            // Whole seconds left, e.g. matchMakingTime 30 and searchTime 12.7 give 18; it goes
            // negative once the time has run out.
            int newLabelTime = Client.MonoBehaviours.Settings.Instance.matchMakingTime - (int)searchTime;
            // Labels are rewritten only when the whole-second value changes, not every frame.
            if (labelTime != newLabelTime)
            {
                labelTime = newLabelTime;

                // Down to -1 the counter shows the remaining time floored at 0; from -2, two whole
                // seconds past the limit, the heading switches to the connection text and the
                // counter keeps showing 0.
                if (labelTime > -2)
                {
                    var time = labelTime;
                    if (time < 0) time = 0;

                    timerLabel.Text = time.ToString();
                    timeLabel.Text = LocalizationManager.GetLocalizedValue("matchmakingTimerLabel");
                }
                else
                {
                    timeLabel.Text = LocalizationManager.GetLocalizedValue("matchmakingConnectionLabel");
                }


            }

            if (!finishState)
            {
                // A simulated step runs whenever the random delay set by the previous step runs
                // out; the State setter does not reset nextFakeStepTimer, so a new search starts
                // with whatever remained from the last one.
                if (nextFakeStepTimer < 0f)
                {
                    int fakePlayersFoundCount = 0;
                    int totalMaxCount = Client.MonoBehaviours.Settings.Instance.totalPlayerCount;
                    {
                        // Ease-out target t = 1 - (1 - t)^2 grows fast early and slowly near the
                        // end; with matchMakingTime 30, 10 players and searchTime 15, t is 0.5,
                        // then 0.75, giving a target of 7.
                        float t = Mathf.Clamp01(searchTime / Client.MonoBehaviours.Settings.Instance.matchMakingTime);
                        t = -((1f - t) * (1f - t)) + 1f;
                        fakePlayersFoundCount = (int)(t * totalMaxCount);
                    }
                    int gapToTarget = Mathf.Max(0, fakePlayersFoundCount - this.fakePlayersCount);

                    // Random.Range with ints excludes the upper bound, so the step lies between
                    // -(gap/2) and gap+1, and Mathf.Max stops the count from falling. E.g. count
                    // 3, target 7: gap 4, step -2 to 5, new count 3 to 8. With gap 0 the count can
                    // still rise by 1.
                    float newCount = Mathf.Max(this.fakePlayersCount, this.fakePlayersCount + UnityEngine.Random.Range(-(gapToTarget / 2), gapToTarget + 2));
                    // While searching the count never shows 0 or the full total; only finishState
                    // or SetSuccessState shows it full.
                    newCount = Mathf.Clamp(newCount, 1, totalMaxCount - 1);

                    playersFoundCounterText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", (int)newCount, totalMaxCount);
                    playersFoundCounterText.Enabled = true;
                    fakePlayersCount = (int)newCount;

                    playersFoundSlider.value = fakePlayersCount;

                    // Average seconds per player, e.g. 30 s over 10 players gives 3, so the next
                    // step comes after 0.2 to 9 seconds.
                    float normalStepTime = Client.MonoBehaviours.Settings.Instance.matchMakingTime / (float)Client.MonoBehaviours.Settings.Instance.totalPlayerCount;
                    nextFakeStepTimer = UnityEngine.Random.Range(0.2f, normalStepTime * 3f);
                }
            }
            else
            {
                // While finishState is set, the counter and slider are pinned to full on every
                // frame.
                var maxCount = Client.MonoBehaviours.Settings.Instance.totalPlayerCount;
                playersFoundCounterText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", maxCount, maxCount);
                playersFoundCounterText.Enabled = true;

                playersFoundSlider.value = maxCount;
            }
        }
        float nextFakeStepTimer = 1f;
        public void SetPlayButtonInteractable(bool interactable)
        {
            startSearchingButton.interactable = interactable;
        }

        /// <summary>
        /// The flag starts false, so an early call with false plays nothing; otherwise the show or
        /// hide animation plays only on a real change.
        /// </summary>
        public void SetOpenButtonActive(bool active)
        {
            if (active == openButtonActive)
                return;

            if (active)
            {
                openScreenBtnAnim.animation.Play(openScreenBtnAnim.showAnimName);
            }
            else
            {
                openScreenBtnAnim.animation.Play(openScreenBtnAnim.hideAnimName);
            }

            openButtonActive = active;
            SetButtons();
        }
        bool stateInited;
        ScreenState state;
        /// <summary>
        /// The very first assignment always runs, even for Idle, because stateInited is still
        /// false; later assignments of an unchanged value are ignored.
        /// </summary>
        public ScreenState State
        {
            get
            {
                return state;
            }
            set
            {
                if (stateInited && state == value)
                    return;

                // The old state's animation set is hidden before the new one is shown.
                switch (state)
                {
                    case ScreenState.Idle:
                        PlayHideAnimations(idleStateAnimations);
                        break;
                    case ScreenState.Searching:
                        PlayHideAnimations(searchingAnimations);
                        break;
                    case ScreenState.MatchFound:
                        PlayHideAnimations(foundAnimations);
                        break;
                }
                switch (value)
                {
                    case ScreenState.Idle:
                        PlayShowAnimations(idleStateAnimations);
                        break;
                    // Restarts the simulated count, slider and timers. As long as matchMakingTime
                    // is not 0, labelTime 0 differs from the first computed remaining time, so the
                    // labels refresh on the next Update.
                    case ScreenState.Searching:
                        PlayShowAnimations(searchingAnimations);
                        fakePlayersCount = 0;
                        playersFoundSlider.value = 0f;
                        showDelayTimer = 0f;
                        labelTime = 0;
                        searchTime = 0f;
                        break;
                    // MatchFound resets the timers but keeps the count and slider as they were.
                    case ScreenState.MatchFound:
                        PlayShowAnimations(foundAnimations);
                        showDelayTimer = 0f;
                        labelTime = 0;
                        searchTime = 0f;
                        break;
                }
                this.state = value;
                stateInited = true;
                SetButtons();
            }
        }
        void Awake()
        {
            // Lookups and listeners must exist before SetButtons; with the panel not yet shown,
            // only the open button ends up visible.
            Init(transform);
            SetButtons();
        }

        void Init(Transform transform)
        {
            mapButton = transform.FindChildComponent<MapButton>("MapButtonContainer/MapButton");

            Transform timerTransform = transform.Find("Timer");
            timeLabel = timerTransform.FindChildComponent<ITextMeshProUGUIAdapter>("TimeLabel");
            timerLabel = timerTransform.FindChildComponent<ITextMeshProUGUIAdapter>("TimeCounter");
            timerLabel.Text = "";
            playersFoundCounterText = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Slider/PlayersFoundCounter");
            playersFoundSlider = transform.FindChildComponent<Slider>("Slider");
            // The slider's range is 0 to totalPlayerCount, the same scale as the simulated count
            // written into it.
            playersFoundSlider.maxValue = Client.MonoBehaviours.Settings.Instance.totalPlayerCount;
            playersFoundSlider.value = 0f;
            transform.FindChildComponent<ITextMeshProUGUIAdapter>("Slider/PlayersFoundText");

            Transform labels = mapButton.transform.Find("Labels");
            Transform markers = mapButton.transform.Find("Markers");
            int labelsCount = labels.childCount;
            mapLabelTexts = new ITextMeshProUGUIAdapter[labelsCount];
            mapLabelMarkers = new GameObject[labelsCount];
            // Labels and markers are paired by child index, so Markers needs at least as many
            // children as Labels or GetChild throws.
            for (int i = 0; i < labelsCount; i++)
            {
                mapLabelTexts[i] = labels.GetChild(i).GetComponent<ITextMeshProUGUIAdapter>();
                mapLabelMarkers[i] = markers.GetChild(i).gameObject;
            }

            // Each button only raises its event; none of these listeners changes the screen state.
            openScreenButton.onClick.AddListener(() =>
            {
                OnOpenButtonClick?.Invoke();
            });
            startSearchingButton.onClick.AddListener(() =>
            {
                OnSearchButtonClick?.Invoke();
            });
            cancelSearchingButton.onClick.AddListener(() =>
            {
                OnCancelSearchingClick?.Invoke();
            });
            toCustomizationButton.onClick.AddListener(() =>
            {
                OnToCustomizationButtonClick?.Invoke();
            });
        }

        void PlayShowAnimations(AnimationInfo[] animationsInfo)
        {
            for (int i = 0; i < animationsInfo.Length; i++)
            {
                var aInfo = animationsInfo[i];
                aInfo.animation.Play(aInfo.showAnimName);
            }
        }

        void PlayHideAnimations(AnimationInfo[] animationsInfo)
        {
            for (int i = 0; i < animationsInfo.Length; i++)
            {
                var aInfo = animationsInfo[i];
                aInfo.animation.Play(aInfo.hideAnimName);
            }
        }

        /// <summary>
        /// The open button shows only while the panel is hidden, start only when shown and Idle,
        /// and cancel only when shown and Searching; in MatchFound neither start nor cancel is
        /// visible.
        /// </summary>
        void SetButtons()
        {
            openScreenButton.gameObject.SetActive(!enabled);
            startSearchingButton.gameObject.SetActive(enabled && state == ScreenState.Idle);
            cancelSearchingButton.gameObject.SetActive(enabled && state == ScreenState.Searching);
        }

        /// <summary>
        /// Idle is the default value, so the state field starts as Idle.
        /// </summary>
        public enum ScreenState
        {
            Idle,
            Searching,
            MatchFound
        }
    }
}
