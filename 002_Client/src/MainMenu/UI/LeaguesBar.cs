/*
 * Shows the player's current and next league icons, the current league's point range, and a
 * scrollbar whose size is the player's progress through that range. The icons are found by path,
 * with a fallback for layouts that nest them under their backgrounds. Init reads rating details
 * from RatingSystemInfo, loads both icons, fills the labels and then calls SetValue to size the
 * bar.
 */
namespace Client.MainMenu.UI
{
    using Client.Lobby;
    using Client.UI;
    using GameClient.UI.MainMenu;
    using UnityEngine;

    public class LeaguesBar
    {
        private LeagueIcon curLeagueIcon;
        private ITextMeshProUGUIAdapter maxPointsLabel;
        private ITextMeshProUGUIAdapter minPointsLabel;
        private LeagueIcon nextLeagueIcon;
        private UnityEngine.UI.Scrollbar scrollbar;

        public LeaguesBar(Transform transform)
        {
            var curLeagueBackground = transform.FindChildComponent<DownloadableIcon>("CurLeagueBgImgFill/Image");
            var nextLeagueBackground = transform.FindChildComponent<DownloadableIcon>("NextLeagueBgImgFill/Image");
            // Icons are looked up first directly under the root and then under their background
            // objects, so both prefab layouts work.
            var curLeagueIconTransform = transform.Find("CurLeagueImgFill/Image");
            if (!curLeagueIconTransform)
                curLeagueIconTransform = transform.Find("CurLeagueBgImgFill/CurLeagueImgFill/Image");
            var nextLeagueIconTransform = transform.Find("NextLeagueImgFill/Image");
            if (!nextLeagueIconTransform)
                nextLeagueIconTransform = transform.Find("NextLeagueBgImgFill/NextLeagueImgFill/Image");
            // Without both icon transforms the bar cannot work, so construction fails at once.
            if (!curLeagueIconTransform || !nextLeagueIconTransform)
                throw new System.NullReferenceException("Can not find league icon");
            var curDownloadable = curLeagueIconTransform.GetComponent<DownloadableIcon>();
            var nextDownloadable = nextLeagueIconTransform.GetComponent<DownloadableIcon>();
            this.curLeagueIcon = new LeagueIcon(curDownloadable, curLeagueBackground);
            this.nextLeagueIcon = new LeagueIcon(nextDownloadable, nextLeagueBackground);
            // InitObjects is the setup shared by both constructors: it stores the icons and finds
            // the point labels and scrollbar.
            InitObjects(transform, new LeagueIcon(curDownloadable, curLeagueBackground), new LeagueIcon(nextDownloadable, nextLeagueBackground));
        }

        public LeaguesBar(Transform transform, LeagueIcon curIcon, LeagueIcon nextIcon)
        {
            InitObjects(transform, curIcon, nextIcon);
        }

        /// <summary>
        /// Holds the rating details read by the last successful Init.
        /// </summary>
        public Client.Lobby.RatingSystemInfo.UserRatingDetails CurrentUserRatingDetails { get; private set; }

        private void InitObjects(Transform transform, LeagueIcon curIcon, LeagueIcon nextIcon)
        {
            this.curLeagueIcon = curIcon;
            this.nextLeagueIcon = nextIcon;
            this.minPointsLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Texts/PointsMin");
            this.maxPointsLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Texts/PointsMax");
            this.scrollbar = transform.FindChildComponent<UnityEngine.UI.Scrollbar>("Scrollbar");
        }

        public virtual void Init(RatingSystemInfo info)
        {
            // A null info leaves the bar as it was.
            if (info == null)
                return;

            float score = info.score;
            CurrentUserRatingDetails = info.GetUserRatingDetails();
            curLeagueIcon.LoadIcon(CurrentUserRatingDetails.currentRankNum, CurrentUserRatingDetails.currentLeagueNum, true);
            // When the next rank and league equal the current ones, there is nothing higher to
            // show, so the next icon is hidden.
            if (CurrentUserRatingDetails.currentRankNum == CurrentUserRatingDetails.nextRankNum && CurrentUserRatingDetails.currentLeagueNum == CurrentUserRatingDetails.nextLeagueNum)
            {
                nextLeagueIcon.Hide();
            }
            else
            {
                nextLeagueIcon.Show();
                nextLeagueIcon.LoadIcon(CurrentUserRatingDetails.nextRankNum, CurrentUserRatingDetails.nextLeagueNum, true);
            }
            var leagueInfo = info.GetCurrentLeagueInfo(CurrentUserRatingDetails);
            minPointsLabel.Text = leagueInfo.minPoints.ToString();
            // A maxPoints of -1 marks a league with no upper bound, so the max label is left
            // blank.
            maxPointsLabel.Text = leagueInfo.maxPoints == -1 ? string.Empty : leagueInfo.maxPoints.ToString();
            SetValue(score, leagueInfo);
        }

        public void SetValue(float score, LeagueInfo curLeagueInfo)
        {
            // Example: min 1000, max 1500 and score 1250 give a range of 500 and a size of 0.5; an
            // open-ended league with min 2000 and max -1 gives a range of -2001, so the bar is
            // full.
            int max = curLeagueInfo.maxPoints - curLeagueInfo.minPoints;
            scrollbar.size = max <= 0 ? 1 : (score - curLeagueInfo.minPoints) / max;
        }

        /// <summary>
        /// Sets the fill fraction directly without the score conversion; GetValue reads the same
        /// scrollbar size back.
        /// </summary>
        public void SetValue(float value)
        {
            scrollbar.size = value;
        }

        public float GetValue()
        {
            return scrollbar.size;
        }
    }
}
