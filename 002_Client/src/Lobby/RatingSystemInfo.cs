using System;

namespace Client.Lobby
{
    /// <summary>
    /// The player's rating score and the ranks of leagues it is measured against. Ranks and their
    /// leagues are listed from lowest to highest; a league's maxPoints of -1 means no upper bound.
    /// </summary>
    [Serializable]
    public class RatingSystemInfo
    {
        /// <summary>
        /// Virtual good that opens the rating.
        /// </summary>
        public const string accessItemName = "rating_access";

        public float score;
        public RankInfo[] ranksInfo = new RankInfo[0];

        /// <summary>
        /// Where a score stands: its rank and league, and the rank and league that follow. At the
        /// top league the next ones equal the current ones.
        /// </summary>
        [Serializable]
        public struct UserRatingDetails
        {
            public int currentRankNum;
            public int currentLeagueNum;
            public int nextRankNum;
            public int nextLeagueNum;
        }

        public UserRatingDetails GetUserRatingDetails()
        {
            return GetUserRatingDetails((int)score);
        }

        /// <summary>
        /// The league holding the score is the last one, in order, whose minPoints the score
        /// reaches; a score below the first league counts in the first one.
        /// </summary>
        public UserRatingDetails GetUserRatingDetails(int score)
        {
            var details = new UserRatingDetails();
            bool first = true, passed = false;
            for (int r = 0; ranksInfo != null && r < ranksInfo.Length; r++)
            {
                var leagues = ranksInfo[r].leagues;
                for (int l = 0; leagues != null && l < leagues.Length; l++)
                {
                    if (first || score >= leagues[l].minPoints)
                    {
                        details.currentRankNum = details.nextRankNum = r;
                        details.currentLeagueNum = details.nextLeagueNum = l;
                        first = false;
                    }
                    else if (!passed)
                    {
                        details.nextRankNum = r;
                        details.nextLeagueNum = l;
                        passed = true;
                    }
                }
            }
            return details;
        }

        /// <summary>
        /// An empty league while the server has sent no ranks.
        /// </summary>
        public LeagueInfo GetCurrentLeagueInfo(UserRatingDetails details)
        {
            if (ranksInfo.Length == 0)
                return new LeagueInfo();
            return ranksInfo[details.currentRankNum].leagues[details.currentLeagueNum];
        }
    }
}
