using System;
using Client.Game;
using Client.Lobby;
using Client.Lobby.CharLevel;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.MatchResultView
{
    /// <summary>
    /// The results screen after a match: place, kills and time alive with their stars, the rating
    /// won, and the experience bar. Each level the bar reaches is handed to OnLevelReceived, and the
    /// bar waits until ContinueExpApplying.
    /// </summary>
    internal class MatchResultView : MenuView
    {
        private readonly MainMenuManager mainMenuManager;
        private readonly LevelObjects levelObjects;
        private readonly StarsObject placeStars;
        private readonly StarsObject killsStars;
        private readonly StarsObject lifeTimeStars;
        private readonly ITextMeshProUGUIAdapter placeLabel;
        private readonly ITextMeshProUGUIAdapter killsLabel;
        private readonly ITextMeshProUGUIAdapter lifeTimeLabel;
        private readonly ITextMeshProUGUIAdapter ratingLabel;
        private readonly GameObject ratingObject;

        public event Action OnContinueClick;
        public event Action<int> OnLevelReceived;

        /// <summary>
        /// True while a level the bar reached is shown elsewhere; ContinueExpApplying resumes.
        /// </summary>
        public bool WaitingForContinue { get; private set; }

        public MatchResultView(MainMenuManager mainMenuManager, Transform parent) : base(parent, "Prefabs/UI/MainMenu/MatchResultView")
        {
            this.mainMenuManager = mainMenuManager;
            levelObjects = Transform.Find<LevelObjects>("LevelObjects");
            placeStars = Transform.Find<StarsObject>("Place/Stars");
            killsStars = Transform.Find<StarsObject>("Kills/Stars");
            lifeTimeStars = Transform.Find<StarsObject>("LifeTime/Stars");
            placeLabel = Transform.Find<ITextMeshProUGUIAdapter>("Place/Text");
            killsLabel = Transform.Find<ITextMeshProUGUIAdapter>("Kills/Text");
            lifeTimeLabel = Transform.Find<ITextMeshProUGUIAdapter>("LifeTime/Text");
            ratingObject = Transform.Find("Rating").gameObject;
            ratingLabel = Transform.Find<ITextMeshProUGUIAdapter>("Rating/Text");
            Transform.Find<Button>("ContinueButton").onClick.AddListener(() => PressContinueButton(false));
        }

        public void Init(CharacterType characterType, MatchResultInfo matchResultInfo, ProfileLevelInfo profileLevelInfo, LevelsInfo levelsInfo)
        {
            placeLabel.Text = matchResultInfo.place.ToString();
            killsLabel.Text = matchResultInfo.killsCount.ToString();
            lifeTimeLabel.Text = string.Format("{0}:{1:00}", matchResultInfo.lifeTime / 60, matchResultInfo.lifeTime % 60);
            placeStars.Set(matchResultInfo.place);
            killsStars.Set(matchResultInfo.killsCount);
            lifeTimeStars.Set(matchResultInfo.lifeTime);

            // The rating line shows only once the rating is open to the player.
            ratingObject.SetActive(mainMenuManager.lobbyNetwork.IsRatingAccessed);
            int rating = matchResultInfo.receivedRating;
            ratingLabel.Text = rating > 0 ? "+" + rating : rating.ToString();

            WaitingForContinue = false;
            levelObjects.ClearReceivedLevels();
            levelObjects.HideInstantly();
            levelObjects.Set(characterType, profileLevelInfo, levelsInfo, GetExperience(matchResultInfo));
        }

        public override void Show()
        {
            if (IsVisible)
                return;

            base.Show();
            levelObjects.Show();
            levelObjects.ApplyExp();
        }

        public override void Hide()
        {
            base.Hide();
            levelObjects.Hide();
        }

        public void Update()
        {
            if (!IsVisible || WaitingForContinue)
                return;

            // A level is handed on once the bar has stopped at it.
            if (levelObjects.ReceivedLevelsCount > 0 && !levelObjects.IsProgressbarPlaying)
            {
                WaitingForContinue = true;
                OnLevelReceived?.Invoke(levelObjects.PopReceivedLevelNum());
            }
        }

        /// <summary>
        /// Resumes the bar after the level handed to OnLevelReceived has been shown.
        /// </summary>
        public void ContinueExpApplying()
        {
            WaitingForContinue = false;
            levelObjects.ContinueApplyExp();
        }

        /// <summary>
        /// The continue button's press: while experience is still being applied the first press
        /// applies it at once; with force the screen then goes on in the same press. Levels still
        /// to show come first.
        /// </summary>
        public void PressContinueButton(bool force)
        {
            if (!IsVisible || WaitingForContinue)
                return;

            if (!levelObjects.AllExpApplied || levelObjects.IsProgressbarPlaying)
            {
                levelObjects.Skip();
                if (!force)
                    return;
            }
            if (levelObjects.ReceivedLevelsCount > 0)
                return;

            OnContinueClick?.Invoke();
        }

        /// <summary>
        /// The match reward's currencies (for time alive, kills and place) are the experience won.
        /// </summary>
        private static int GetExperience(MatchResultInfo matchResultInfo)
        {
            if (matchResultInfo.reward == null || matchResultInfo.reward.currencies == null)
                return 0;

            float experience = 0f;
            foreach (var currency in matchResultInfo.reward.currencies)
                experience += currency.quantity;
            return (int)experience;
        }
    }
}
