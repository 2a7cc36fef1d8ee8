/*
 * Shows the weekly tournament from one WeeklyEventInfo: Init writes the header, fills a fixed set
 * of prefab rows for participants and rewards, and starts a Timer on the event's end time. The
 * time-left label only changes through the timer's OnTimeChanged event, which is subscribed in the
 * constructor, so the owner must call Update every frame while the view is open.
 */
using System;
using Client.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.WeeklyEvent
{
    /// <summary>
    /// The weekly tournament screen: time left, the leaderboard rows with each player's league
    /// icon, and the place each reward tier needs.
    /// </summary>
    internal class TournamentsView : MenuView
    {
        private readonly Transform participantRows;
        private readonly LeagueIcons participantLeagues;
        private readonly Transform rewardRows;
        private readonly ITextMeshProUGUIAdapter timeLeftLabel;
        private readonly ITextMeshProUGUIAdapter playersLabel;
        /// <summary>
        /// Created with the view and reused on every Init, which simply restarts it on the new end
        /// time.
        /// </summary>
        private readonly Timer timer = new Timer();

        public event Action OnBackButtonClick;

        public TournamentsView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/TournamentsView")
        {
            participantRows = Transform.Find("Participants/Rows");
            participantLeagues = new LeagueIcons(Transform.Find("Participants/Leagues"));
            rewardRows = Transform.Find("Rewards/Rows");
            timeLeftLabel = Transform.Find<ITextMeshProUGUIAdapter>("Header/TimeLeftText");
            playersLabel = Transform.Find<ITextMeshProUGUIAdapter>("Header/PlayersText");
            Transform.Find<Button>("BackButton").onClick.AddListener(() => OnBackButtonClick?.Invoke());
            timer.OnTimeChanged += UpdateTimeLeftLabel;
        }

        /// <summary>
        /// Throws when no event is running (id 0) or its leaderboard has not come, so that the
        /// caller signs the player up instead.
        /// </summary>
        public void Init(WeeklyEventInfo eventInfo, RatingSystemInfo ratingSystemInfo)
        {
            if (eventInfo.id == 0L)
                throw new InvalidOperationException("No weekly event is running");
            if (eventInfo.participants == null)
                throw new InvalidOperationException("The weekly event has no leaderboard");

            // endTime is in milliseconds since the Unix epoch.
            timer.Init(new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(eventInfo.endTime));
            playersLabel.Text = eventInfo.totalPlayers.ToString();

            // Init has already thrown on a null array, so participants is non-null from here on.
            LeaderboardParticipant[] participants = eventInfo.participants;
            // The rows are a fixed pool from the prefab. With 10 rows and 3 participants, rows 0
            // to 2 are filled and rows 3 to 9 are hidden. Participants beyond the row count are
            // never shown.
            for (int i = 0; i < participantRows.childCount; i++)
            {
                Transform row = participantRows.GetChild(i);
                row.gameObject.SetActive(i < participants.Length);
                if (i >= participants.Length)
                    continue;
                row.Find<ITextMeshProUGUIAdapter>("Place").Text = participants[i].rank.ToString();
                row.Find<ITextMeshProUGUIAdapter>("Name").Text = participants[i].displayName;
                row.Find<ITextMeshProUGUIAdapter>("Score").Text = participants[i].score.ToString();
            }
            // Without rating info, the league icons keep whatever the previous Init gave them.
            if (ratingSystemInfo != null)
                participantLeagues.Init(participants, ratingSystemInfo);

            // A missing reward list counts as empty, so every reward row is hidden.
            TournamentRewardInfo[] rewards = eventInfo.rewardsInfo ?? new TournamentRewardInfo[0];
            for (int i = 0; i < rewardRows.childCount; i++)
            {
                Transform row = rewardRows.GetChild(i);
                // Only the place requirement is written; each visible row keeps the rest of its
                // prefab content.
                row.gameObject.SetActive(i < rewards.Length);
                if (i < rewards.Length)
                    row.Find<ITextMeshProUGUIAdapter>("Place").Text = rewards[i].placeRequirement.ToString();
            }
        }

        /// <summary>
        /// Without this call the timer never fires OnTimeChanged and the label stays frozen.
        /// </summary>
        public void Update()
        {
            timer.Update();
        }

        /// <summary>
        /// With 1 day 5 h 30 min left, the days format gets 1 and 5. With 0 days 0 h 45 min 10 s,
        /// the minutes format gets 45 and 10. Units below the second shown unit are dropped, not
        /// rounded.
        /// </summary>
        private void UpdateTimeLeftLabel()
        {
            TimeSpan timeLeft = timer.GetTimeLeft();
            // The two largest units, as the weekly event window shows them.
            if (timeLeft.Days > 0)
                timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftDays", timeLeft.Days, timeLeft.Hours);
            else if (timeLeft.Hours > 0)
                timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftHours", timeLeft.Hours, timeLeft.Minutes);
            else
                timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftMinuts", timeLeft.Minutes, timeLeft.Seconds);
        }
    }
}
