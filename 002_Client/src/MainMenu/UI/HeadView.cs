/*
 * Drives the main menu header: silver and gold counters, settings and back buttons, shop
 * shortcuts, the player level and rating blocks, and a tooltip with a glow that announces newly
 * unlocked rating. The constructor builds all of it from the head prefab, plus a separate cash
 * animation object placed on the menu canvas. Update, called each frame by the owner, polls the
 * local profile from the lobby network. It animates silver changes as a floating amount while the
 * counter counts toward the new value, and it turns a highlight on when any level reward is
 * waiting. Clicks are passed on through events or straight to the main menu manager.
 */
using UnityEngine;
using UnityEngine.UI;
using Client.Lobby.CharLevel;
using Client.UI;
using Client.Network;
using Client.MainMenu.UI.Level;
using Client.MainMenu.UI.Rating;
using Client.Analytics;

namespace Client.MainMenu.UI
{
	class HeadView : MenuView
	{
        public event System.Action OnSettingsClick;

        private readonly MainMenuManager mainMenuManager;
        private readonly ITextMeshProUGUIAdapter silverText;
        private readonly ITextMeshProUGUIAdapter goldText;
        private readonly GameObject settingsButtonObject;
        private readonly GameObject returnButtonObject;

        private readonly BlickAnimationPlayer blickAnimationPlayer;
        Animator glowAnimator;
        /// <summary>
        /// Static, so the last shown silver amount outlives a header instance, and a new header
        /// starts its counter from it.
        /// </summary>
        static uint currentSilver;
        private uint lastSilver = 0;
        private uint lastGold = 0;

        public event System.Action OnRatingBlockClick;
        private PlayerLevelBlock levelBlock;
        private PlayerRatingBlock ratingBlock;
        /// <summary>
        /// Reads as unlocked when the rating lock object is inactive. Locking sets glowState to 1,
        /// and unlocking after that raises it to 2, which Update turns into one tooltip and glow
        /// announcement.
        /// </summary>
        public bool RatingAccessed
        {
            get => !ratingBlock.lockObject.activeSelf;
            set
            {
                if(value == false)
                {
                    glowState = 1;
                }
                else if(glowState == 1)
                {
                    glowState = 2;
                }
                ratingBlock.lockObject.SetActive(!value);
            }
        }
        /// <summary>
        /// 0 means nothing is pending, 1 means rating was locked, and 2 means rating was just
        /// unlocked and the announcement is due.
        /// </summary>
        int glowState;
        GameObject tooltip;
        CanvasGroup tooltipParentCanvasGroup;

        public event System.Action OnBackButtonClick;
        public event System.Action OnLevelBlockClick;

        GameObject cashAnimationObject;
        ITextMeshProUGUIAdapter cashText;
        /// <summary>
        /// Starts above the 1.5 s animation length, so no count-up runs before the first silver
        /// change.
        /// </summary>
        float cashAnimationTimer = 10.0f;
        bool cashAnimationEnabled = true;
        Animation cashAnimation;
        /// <summary>
        /// Also static: the first silver value seen after launch is shown directly, with no
        /// animation.
        /// </summary>
        static bool currencyReceived = false;

        /// <summary>
        /// Turning animations back on replays a change that happened while they were off: the
        /// floating amount moves on top of the canvas and plays CashOut for a decrease or CashIn
        /// for an increase. Turning them off hides the floating object. While they are off, Update
        /// neither starts nor advances the count.
        /// </summary>
        internal void EnableCashAnimation(bool state)
        {
            if (cashAnimationEnabled == state) return;
            if (cashAnimationEnabled == false)
            {
                if (currentSilver != lastSilver)
                {
                    cashAnimationObject.transform.SetAsLastSibling();
                    cashAnimationObject.SetActive(true);
                    cashAnimation.Stop();
                    cashAnimationTimer = 0;
                    if (currentSilver > lastSilver)
                        cashAnimation.Play("CashOut");
                    else
                        cashAnimation.Play("CashIn"); 
                }
            }
            else
            {
                cashAnimationObject.SetActive(false);
            }
            cashAnimationEnabled = state;
        }

        /// <summary>
        /// Clears a pending or shown announcement. The rating block's click handler calls it.
        /// </summary>
        internal void ResetGlow()
        {
            glowState = 0;
            tooltip.GetComponent<Animation>().Stop();
            tooltip.GetComponent<CanvasGroup>().alpha = 0.0f;
            
            glowAnimator.SetBool("Enabled", false);
        }

        internal void Update()
        {
            // The tooltip parent is visible only while the weekly event info window is visible.
            tooltipParentCanvasGroup.alpha = mainMenuManager.weeklyEventInfoWindow.IsVisible ? 1 : 0;

            if (glowState > 1)
            {
                glowState = 0;
                tooltip.GetComponent<Animation>().Stop();
                tooltip.GetComponent<CanvasGroup>().alpha = 1.0f;
                tooltip.GetComponentInChildren<ITextMeshProUGUIAdapter>().Text = LocalizationManager.GetLocalizedValue("ratingAvailableTooltip");
                glowAnimator.SetBool("Enabled", true);
            }

            Profile playerProfile = mainMenuManager.lobbyNetwork.LocalProfile;
            // Compares against the last polled value, so each change of profile silver is handled
            // once, even when no animation starts.
            if (playerProfile.silver != lastSilver)
            {
                if (currencyReceived == false)
                {
                    currentSilver = playerProfile.silver;
                    silverText.Text = playerProfile.silver.ToString();
                    currencyReceived = true;
                }
                else
                {
                    if (cashAnimationEnabled == true)
                    {
                        cashAnimationObject.transform.SetAsLastSibling();
                        cashAnimationObject.SetActive(true);
                        cashAnimation.Stop();
                        cashAnimationTimer = 0;
                        // A drop from the shown amount plays CashOut, and a rise plays CashIn.
                        if (currentSilver > playerProfile.silver)
                            cashAnimation.Play("CashOut");
                        else
                            cashAnimation.Play("CashIn");
                    }
                }
                lastSilver = playerProfile.silver;
            }
            if (playerProfile.gold != lastGold)
            {
                lastGold = playerProfile.gold;
                goldText.Text = lastGold.ToString();
            }
            
            if(cashAnimationEnabled == true)
            { 
                cashAnimationTimer += Time.deltaTime;
                // The counter holds for 0.4 s, counts from currentSilver to lastSilver over the
                // next second, and ends at 1.4 s. The floating label shows the amount still left
                // to count. For example, going from 100 to 160, at 0.9 s t is 0.5, so the counter
                // reads 130 and the label reads 30.
                if (cashAnimationTimer < 1.5f)
                {
                    int textSilver = (int)currentSilver;
                    textSilver = (int)Mathf.Lerp(currentSilver, lastSilver, Mathf.Clamp01(cashAnimationTimer - 0.4f));
                    int textAddedSilver = (int)lastSilver - textSilver;
                    cashText.Text = Mathf.Abs(textAddedSilver).ToString();
                    silverText.Text = textSilver.ToString();
                }
                else
                {
                    // Once the timer passes 1.5 s, the new amount becomes the base for the next
                    // change.
                    currentSilver = lastSilver;
                    cashAnimationObject.SetActive(false);
                }
            }

            int maxLevel = mainMenuManager.lobbyNetwork.LevelsInfo.MaxLevel;
            // Levels are checked from 1 to MaxLevel inclusive. The first level with an available
            // reward turns the highlight on and ends this update.
            for (int i = 1; i < maxLevel + 1; i++)
            {
                if (mainMenuManager.lobbyNetwork.LocalProfile.levelInfo.IsRewardAvailable(i))
                {
                    blickAnimationPlayer.enabled = true;
                    return;
                }
            }
            blickAnimationPlayer.enabled = false;
		}

        public void SetRatingBlock(int playersRankNum, int playersLeagueNum, int score)
        {
            ratingBlock.Set(playersRankNum, playersLeagueNum, score);
        }

        public void SetLevelBlock(LevelsInfo levelsInfo, ProfileLevelInfo profileLevelInfo)
        {
            levelBlock.Set(levelsInfo, profileLevelInfo);
        }

        public HeadView(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/Head")
        {
            this.mainMenuManager = mainMenuManager;

            var settingsButton = Transform.FindChildComponent<Button>("Content/IconSettings");
            settingsButton.onClick.AddListener(OnSettingsButtonClick);

            blickAnimationPlayer = Transform.GetComponentInChildren<BlickAnimationPlayer>();
            blickAnimationPlayer.Reset();

            silverText = Transform.Find<ITextMeshProUGUIAdapter>("Content/SilverText");
            goldText = Transform.Find<ITextMeshProUGUIAdapter>("Content/GoldText");

            // Shows the static last known silver right away. Gold starts at 0 until Update reads
            // the profile.
            silverText.Text = currentSilver.ToString();
            goldText.Text = "0";

            settingsButtonObject = Transform.Find("Content/IconSettings").gameObject;

            Transform.Find<Button>("Content/IconGold").onClick.AddListener(
                () => ShowShop("Gold"));

            Transform.Find<Button>("Content/IconSilver").onClick.AddListener(
                () => ShowShop("Silver"));

            returnButtonObject = Transform.Find("Content/IconReturn").gameObject;
            returnButtonObject.GetComponent<Button>().onClick.AddListener(() => { if (OnBackButtonClick != null) OnBackButtonClick.Invoke(); });
            returnButtonObject.SetActive(false);

            levelBlock = Transform.FindChildComponent<PlayerLevelBlock>("Content/LevelBlock");
            levelBlock.OnClick += () => { if (OnLevelBlockClick != null) OnLevelBlockClick.Invoke(); };

            ratingBlock = Transform.FindChildComponent<PlayerRatingBlock>("Content/RatingBlock");
            ratingBlock.OnClick += () => 
            {
                ResetGlow();
                if(OnRatingBlockClick != null) OnRatingBlockClick();
            };

            glowAnimator = ratingBlock.transform.Find("Glow").GetComponent<Animator>();

            tooltipParentCanvasGroup = Transform.Find("Content/RatingBlock/TooltipParent").GetComponent<CanvasGroup>();
            tooltip = tooltipParentCanvasGroup.transform.Find("Tooltip").gameObject;
            var tooltipAnim = tooltip.GetComponent<Animation>();
            // Clicking the lock plays the tooltip animation, but does not restart it while it is
            // still playing.
            ratingBlock.lockObject.GetComponent<Button>().onClick.AddListener(() => 
            {
                if(!tooltipAnim.isPlaying)
                {
                    tooltipAnim.Play();
                }
            });
            // The cash animation object is created under the menu canvas, not inside the header.
            // Each change moves it to the last sibling so it draws above the other canvas
            // children.
            cashAnimationObject = Resources.Load<GameObject>("Prefabs/UI/MainMenu/CashAnimationObject");
            cashAnimationObject = GameObject.Instantiate(cashAnimationObject, mainMenuManager.canvasTransform, false);
            cashText = cashAnimationObject.transform.Find<ITextMeshProUGUIAdapter>("SilverText");
            cashAnimation = cashAnimationObject.GetComponent<Animation>();
            cashAnimationObject.SetActive(false);
        }

        void OnSettingsButtonClick()
        {
            if (OnSettingsClick != null)
                OnSettingsClick();
        }

        void ShowShop(string category)
        {
            mainMenuManager.ShowShop(category);
            // Every shop opening from the header also sends a ShowShop analytics event.
            AnalyticsData analyticsData = new AnalyticsData("ShowShop");
            mainMenuManager.lobbyNetwork.SendAnalyticsEvent(analyticsData);
        }

        /// <summary>
        /// The main state shows settings and hides the back button, and SetStateBack swaps them.
        /// </summary>
        internal void SetStateMain()
        {
            settingsButtonObject.SetActive(true);
            returnButtonObject.SetActive(false);
        }

        internal void SetStateBack()
        {
            settingsButtonObject.SetActive(false);
            returnButtonObject.SetActive(true);
        }
    }
}
