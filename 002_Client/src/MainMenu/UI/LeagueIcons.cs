/*
 * Fills a row of league icons, one per child of a container, from a list of scores or leaderboard
 * participants. Each score is turned into a rank and league through RatingSystemInfo, and icons
 * past the end of the list are hidden, so the container can be reused for shorter lists.
 */
namespace Client.MainMenu.UI
{
    using Client.Lobby;
    using Client.UI;
    using GameClient.UI.MainMenu;
    using UnityEngine;

    public class LeagueIcons
    {
        private LeagueIcon[] leagueIcons;

        public LeagueIcons(Transform transform)
        {
            leagueIcons = new LeagueIcon[transform.childCount];
            for (int i = 0; i < transform.childCount; i++)
            {
                // Each child is expected to have the background under child 0 and the league icon
                // under child 1, each one level deeper.
                var backgroundIcon = transform.GetChild(i).GetChild(0).GetChild(0).GetComponent<DownloadableIcon>();
                var leagueIcon = transform.GetChild(i).GetChild(1).GetChild(0).GetComponent<DownloadableIcon>();
                leagueIcons[i] = new LeagueIcon(leagueIcon, backgroundIcon);
            }
        }

        public void Init(int[] scores, RatingSystemInfo systemInfo)
        {
            int i = 0;
            // The counter lives outside the loop so HideIcons starts where filling stopped; with 5
            // icons and 3 scores, icons 0 to 2 are filled and 3 to 4 hidden, while surplus scores
            // are ignored.
            for (; i < scores.Length && i < leagueIcons.Length; i++)
            {
                LoadIcon(scores[i], leagueIcons[i], systemInfo);
            }
                
            HideIcons(i);
        }

        public void Init(LeaderboardParticipant[] participants, RatingSystemInfo info)
        {
            int i = 0;
            for (; i < participants.Length && i < leagueIcons.Length; i++)
            {
                LoadIcon(participants[i].score, leagueIcons[i], info);
            }

            HideIcons(i);
        }

        private void LoadIcon(int score, LeagueIcon icon, RatingSystemInfo systemInfo)
        {
            var details = systemInfo.GetUserRatingDetails(score);
            // Show comes first so an icon hidden by an earlier, shorter list becomes visible
            // again.
            icon.Show();
            icon.LoadIcon(details.currentRankNum, details.currentLeagueNum, true);
        }

        private void HideIcons(int startIndex)
        {
            for (int i = startIndex; i < leagueIcons.Length; i++)
                leagueIcons[i].Hide();
        }
    }
}
