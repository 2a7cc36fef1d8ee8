/*
 * Animates the experience gained in a match on a progress bar, one level span at a time. Set works
 * out the starting experience as the profile total minus the gain, finds its level and points the
 * bar at the span between that level's and the next level's requirements; ApplyExp starts the
 * fill. While the bar plays, Update reads its value back into curExp, draws down expToApply and
 * queues each level reached. Callers pop those levels, then call ContinueApplyExp for the next
 * span or Skip to run every span instantly. Reaching the max level freezes the bar full.
 */
using Client.Lobby.CharLevel;
using Client.UI;
using Client.UI.AnimatedProgressbar;
using Client.MainMenu.UI.Level;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.MatchResultView
{
    public sealed class LevelObjects : MonoBehaviour
    {
        [SerializeField]
        private AnimatedProgressbar progressbar;
        [SerializeField]
        private LevelObject levelObjLeft;
        [SerializeField]
        private LevelObject levelObjRight;
        [SerializeField]
        private AnimationInfo animInfo;
        /// <summary>
        /// Show and Hide return early when this flag already matches, so the serialized value must
        /// agree with how visible the window really is at start.
        /// </summary>
        [Header("Set correct start state here")]
        [SerializeField]
        private bool windowEnabled;
        [SerializeField]
        private GameObject expImageObj;
        [SerializeField]
        private RectTransform progressParticlesParent;

        [SerializeField]
        private GameObject expLabelObj;
        [SerializeField]
        private GameObject expToApplyLabelObj;
        private ParticleSystem[] progressParticles;
        private ITextMeshProUGUIAdapter expLabel;
        private ITextMeshProUGUIAdapter expToApplyLabel;

        private float leftBorderExp;
        private float rightBorderExp;
        private float startExp;
        private float curExp;
        private float targetExp;
        /// <summary>
        /// Experience still to animate; it starts at the gain, falls as curExp advances and is
        /// clamped to 0 once under 1.
        /// </summary>
        private float expToApply;
        private bool maxLevelReached = false;

        private LevelsInfo levelsInfo;
        private ProfileLevelInfo profileLevelInfo;
        private LevelInfo currLevelInfo;
        private LevelInfo nextLevelInfo;
        /// <summary>
        /// Level numbers crossed during the animation, oldest first, handed out by
        /// PopReceivedLevelNum.
        /// </summary>
        private Queue<int> receivedLevels = new Queue<int>();
        private Game.CharacterType charType;

        public bool IsProgressbarPlaying
        {
            get
            {
                return progressbar.IsPlaying;
            }
        }

        public bool Enabled
        {
            get
            {
                return windowEnabled;
            }
        }

        public bool AllExpApplied
        {
            get
            {
                // nextLevelInfo is assigned by Set, so Set must run first. This stays false once
                // curExp has reached the next level's requirement, even with nothing left to add,
                // so ContinueApplyExp still moves the bar on to the new level's span.
                return maxLevelReached || expToApply == 0 && curExp < nextLevelInfo.expRequirement;
            }
        }

        public void Set(Game.CharacterType characterType, ProfileLevelInfo profileLevel, LevelsInfo levelsInfo, int expDiff)
        {
            maxLevelReached = false;
            expImageObj.gameObject.SetActive(true);
            expToApply = expDiff;

            charType = characterType;
            Set(profileLevel, levelsInfo, expDiff);
        }

        public void ApplyExp()
        {
            if (AllExpApplied)
                return;

            progressbar.ApplyWithAnim();
        }

        public void ContinueApplyExp()
        {
            if (AllExpApplied)
                return;

            // Rebuilds the span from what is left: the start becomes the total minus expToApply,
            // which after a level-up lies in the next level, so the bar moves to that level's
            // span.
            Set(profileLevelInfo, levelsInfo, (int)expToApply);
            if (maxLevelReached)
                return;

            progressbar.ApplyWithAnim();
        }

        public void Skip()
        {
            // Stops once expToApply reaches 0 or max level is reached.
            while (expToApply != 0)
            {
                Set(profileLevelInfo, levelsInfo, (int)expToApply);
                if (maxLevelReached)
                    break;
                // Jumps the bar to its target; CalculateExp then reads the shown value back, so
                // expToApply shrinks by what the bar displayed and any level reached is queued.
                progressbar.ApplyInstantly();
                CalculateExp();
            }
            progressbar.ApplyInstantly();
            Show();
            // Puts the show animation at its last frame so the window appears at once, even when
            // Show returned early because the window was already open.
            animInfo.animation[animInfo.showAnimName].normalizedTime = 1;

            if (!maxLevelReached)
                SetExpLabels();
        }

        public int ReceivedLevelsCount { get { return receivedLevels.Count; } }

        public int PopReceivedLevelNum()
        {
            if (receivedLevels.Count == 0)
                return -1;

            return receivedLevels.Dequeue();
        }

        public void ClearReceivedLevels()
        {
            receivedLevels.Clear();
        }

        public void Show()
        {
            if (windowEnabled)
                return;
            
            animInfo.animation.Play(animInfo.showAnimName);
            windowEnabled = true;
            foreach (var progressParticle in progressParticles)
                progressParticle.Play(true);
        }

        public void Hide()
        {
            if (!windowEnabled)
                return;
            
            animInfo.animation.Play(animInfo.hideAnimName);
            windowEnabled = false;
            foreach (var progressParticle in progressParticles)
                progressParticle.Stop(true);
        }

        public void HideInstantly()
        {
            Hide();
            animInfo.animation[animInfo.hideAnimName].normalizedTime = 1;
        }

        public float DelayBeforeFillStart
        {
            get
            {
                return progressbar.delayBeforeFillStart;
            }
            set
            {
                progressbar.delayBeforeFillStart = value;
            }
        }

        /// <summary>
        /// Shows a full bar between MaxLevel-1 and MaxLevel with a max-level text instead of the
        /// count; maxLevelReached then makes AllExpApplied true and halts Skip and
        /// ContinueApplyExp.
        /// </summary>
        private void SetReachedMaxLevel()
        {
            maxLevelReached = true;
            expImageObj.gameObject.SetActive(false);
            expLabel.Text = LocalizationManager.GetLocalizedValue("matchRewardMaxLevel");
            expToApplyLabel.Text = string.Empty;
            progressbar.Set(1f);
            progressbar.ApplyInstantly();
            levelObjLeft.Set(charType, levelsInfo.MaxLevel - 1);
            levelObjRight.Set(charType, levelsInfo.MaxLevel);
        }

        private void Set(ProfileLevelInfo profileLevel, LevelsInfo levelsInfo, float expDiff)
        {
            this.levelsInfo = levelsInfo;
            profileLevelInfo = profileLevel;

            // Example: total 1250 and gain 300 give startExp 950; if 950 falls in a level
            // requiring 900 and the next requires 1500, the bar spans 900 to 1500, is shown at 950
            // instantly, then aimed at 1250. Clamping to 0 covers a gain larger than the total.
            startExp = profileLevel.experience - expDiff;
            if (startExp < 0)
                startExp = 0;

            currLevelInfo = levelsInfo.GetLevelByExp((int)startExp);
            if (currLevelInfo.level == levelsInfo.MaxLevel)
            {
                SetReachedMaxLevel();
                return;
            }

            nextLevelInfo = levelsInfo.GetLevelInfo(currLevelInfo.level + 1);
            levelObjLeft.Set(charType, currLevelInfo.level);
            levelObjRight.Set(charType, nextLevelInfo.level);

            curExp = startExp;
            SetProgressbar(currLevelInfo.expRequirement, nextLevelInfo.expRequirement, startExp);
            progressbar.ApplyInstantly();

            var targetExp = startExp + expDiff;
            // This second call only aims the bar at the target; ApplyExp or Skip plays it.
            SetProgressbar(currLevelInfo.expRequirement, nextLevelInfo.expRequirement, targetExp);
        }

        private void SetProgressbar(float leftBorder, float rightBorder, float targetExp)
        {
            // Keeps the span from inverting; an equal pair gives a zero-width span.
            if (rightBorder < leftBorder)
                rightBorder = leftBorder;
            
            progressbar.Set(leftBorder, rightBorder, targetExp);
            leftBorderExp = leftBorder;
            rightBorderExp = rightBorder;
            this.targetExp = targetExp;

            // startExp is the baseline the +N label counts from, so each new span starts its label
            // at zero.
            startExp = curExp;
            
            SetExpLabels();
        }

        private void Awake()
        {
            InitLabels();
            InitProgressParticle();
        }

        void InitProgressParticle()
        {
            progressParticles = progressParticlesParent.GetComponentsInChildren<ParticleSystem>();
        }

        private void Update()
        {
            UpdateProgressbarValues();
            UpdateProgressParticles();
        }

        void UpdateProgressParticles()
        {
            // Pins the particle anchor to the bar's fill fraction at mid height, so the particles
            // follow the fill edge; skipped when the anchor already matches.
            if (progressParticlesParent.anchorMin.x == progressbar.Value)
                return;

            progressParticlesParent.anchorMin = progressParticlesParent.anchorMax = 
                new Vector2(progressbar.Value, 0.5f);
            progressParticlesParent.anchoredPosition = Vector3.zero;
        }

        private void UpdateProgressbarValues()
        {
            if (!progressbar.IsPlaying)
                return;

            CalculateExp();

            SetExpLabels();
        }

        private void CalculateExp()
        {
            var prevCurExp = curExp;
            // Example: span 900 to 1500 with bar value 0.5 gives curExp 1200; coming from 950,
            // expToApply drops by 250.
            curExp = leftBorderExp + progressbar.Value * (rightBorderExp - leftBorderExp);
            expToApply -= curExp - prevCurExp;
            // Absorbs the float remainder so the expToApply == 0 checks in AllExpApplied and Skip
            // can pass.
            if (expToApply < 1)
                expToApply = 0;

            if (curExp >= nextLevelInfo.expRequirement)
            {
                // Runs every frame while curExp is at or past the requirement; comparing with the
                // queue's front keeps the same level from being queued again each frame.
                if (receivedLevels.Count == 0 || receivedLevels.Peek() != nextLevelInfo.level)
                {
                    receivedLevels.Enqueue(nextLevelInfo.level);
                }
            }
        }

        private void SetExpLabels()
        {
            expLabel.Text = ((int)curExp).ToString();
            // Shows how much of this span's gain has been applied: with target 1250, startExp 950
            // and 150 still to apply, toApply is 150 and the label reads +150; zero gives an empty
            // label.
            var toApply = (int)(targetExp - startExp - expToApply);
            expToApplyLabel.Text = toApply > 0 ? "+" + toApply: (toApply < 0 ? toApply.ToString() : string.Empty);

            ((RectTransform)expLabel.GameObject.transform).sizeDelta
                = expLabel.GetSize();
        }

        private void InitLabels()
        {
            expLabel = expLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            expToApplyLabel = expToApplyLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }
    }
}
