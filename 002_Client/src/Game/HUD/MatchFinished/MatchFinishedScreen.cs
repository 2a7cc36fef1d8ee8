using Client.Lobby;
using Client.Network.Game;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD.MatchFinished
{
    /// <summary>
    /// End-of-match screen of the local player: first a message (victory, killed by a player or by
    /// a force, suicide) with the place taken, then the results once the server sends them: time
    /// alive, kills, place, currencies earned and, when rating is open to the player, the rating
    /// received and the league. Its button goes back to the main menu.
    /// </summary>
    internal class MatchFinishedScreen
    {
        /// <summary>
        /// The screen fades in at this many alpha units per second.
        /// </summary>
        private const float fadeSpeed = 2f;

        private readonly GameObject root;
        private readonly CanvasGroup canvasGroup;
        private readonly ITextMeshProUGUIAdapter messageLabel;
        private readonly ITextMeshProUGUIAdapter placeLabel;
        private readonly GameObject resultsObject;
        private readonly ITextMeshProUGUIAdapter lifeTimeLabel;
        private readonly ITextMeshProUGUIAdapter killsLabel;
        private readonly Transform rewardsTransform;
        private readonly GameObject ratingObject;
        private readonly ITextMeshProUGUIAdapter ratingLabel;
        private readonly LeagueObject leagueObject;

        public bool IsVisible { get; private set; }

        public MatchFinishedScreen()
        {
            root = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/MatchFinishedScreen"));
            canvasGroup = root.GetComponent<CanvasGroup>();
            messageLabel = root.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Message");
            placeLabel = root.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Place");
            resultsObject = root.transform.Find("Results").gameObject;
            lifeTimeLabel = resultsObject.transform.FindChildComponent<ITextMeshProUGUIAdapter>("LifeTime");
            killsLabel = resultsObject.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Kills");
            rewardsTransform = resultsObject.transform.Find("Rewards");
            ratingObject = resultsObject.transform.Find("Rating").gameObject;
            ratingLabel = ratingObject.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Value");
            leagueObject = ratingObject.transform.FindChildComponent<LeagueObject>("League");

            var button = root.transform.FindChildComponent<Button>("ContinueButton");
            button.onClick.AddListener(() => Main.LoadMainMenu(false, true));

            resultsObject.SetActive(false);
            root.SetActive(false);
        }

        public void ShowWinMessage()
        {
            Show(LocalizationManager.GetLocalizedValue("matchFinishedWin"), 1);
        }

        public void ShowLoseMessage(string killerName, int place)
        {
            Show(LocalizationManager.GetFormat("matchFinishedKilledBy", killerName), place);
        }

        /// <summary>
        /// A death by a force (height, vehicle, zone...): the message key ends with the source's
        /// name, e.g. "matchFinishedDeathZone".
        /// </summary>
        public void ShowLoseMessage(DamageSource damageSource, int place)
        {
            Show(LocalizationManager.GetLocalizedValue("matchFinishedDeath" + damageSource), place);
        }

        public void ShowSuicideMessage(int place)
        {
            Show(LocalizationManager.GetLocalizedValue("matchFinishedSuicide"), place);
        }

        /// <summary>
        /// A null result (none received) leaves the results hidden. Each currency of the reward
        /// goes to the child of Rewards named as its comment ("lifeTime", "kills", "top1"), shown
        /// as "+quantity"; comments without a child are skipped.
        /// </summary>
        public void SetMatchResultInfo(MatchResultInfo matchResultInfo, RatingSystemInfo ratingSystemInfo, bool isRatingAccessed)
        {
            if (matchResultInfo == null)
                return;

            resultsObject.SetActive(true);

            // Time alive is given in seconds and shown as minutes and seconds, e.g. 123 as 02:03.
            lifeTimeLabel.Text = string.Format("{0:00}:{1:00}", matchResultInfo.lifeTime / 60, matchResultInfo.lifeTime % 60);
            killsLabel.Text = matchResultInfo.killsCount.ToString();
            placeLabel.Text = LocalizationManager.GetFormat("matchFinishedPlace", matchResultInfo.place);

            if (matchResultInfo.reward != null && matchResultInfo.reward.currencies != null)
            {
                foreach (var currency in matchResultInfo.reward.currencies)
                {
                    var rewardLabel = rewardsTransform.Find(currency.comment);
                    if (rewardLabel == null)
                        continue;
                    rewardLabel.GetComponent<ITextMeshProUGUIAdapter>().Text = "+" + currency.quantity;
                }
            }

            bool showRating = isRatingAccessed && ratingSystemInfo != null;
            ratingObject.SetActive(showRating);
            if (!showRating)
                return;

            // The received rating carries its sign, e.g. "+45" or "-12".
            ratingLabel.Text = matchResultInfo.receivedRating >= 0
                ? "+" + matchResultInfo.receivedRating
                : matchResultInfo.receivedRating.ToString();

            var details = ratingSystemInfo.GetUserRatingDetails();
            var leagueInfo = ratingSystemInfo.GetCurrentLeagueInfo(details);
            leagueObject.Set(details.currentRankNum, details.currentLeagueNum, leagueInfo.minPoints);
        }

        public void Update()
        {
            if (!IsVisible || canvasGroup.alpha >= 1f)
                return;

            canvasGroup.alpha = Mathf.Min(1f, canvasGroup.alpha + Time.deltaTime * fadeSpeed);
        }

        private void Show(string message, int place)
        {
            messageLabel.Text = message;
            placeLabel.Text = LocalizationManager.GetFormat("matchFinishedPlace", place);

            if (IsVisible)
                return;

            IsVisible = true;
            canvasGroup.alpha = 0f;
            root.SetActive(true);
        }
    }
}
