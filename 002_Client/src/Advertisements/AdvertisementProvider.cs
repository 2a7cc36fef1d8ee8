/*
 * Both public show methods pass their placement id to Show. Show checks that the placement is
 * ready, then has the ad network play the ad, and ToShowResult turns the network's ShowResult into
 * AdvertisementShowResult before the caller's callback gets it.
 */
using System;
using UnityEngine.Advertisements;

namespace Client.Advertisements
{
    /// <summary>
    /// Shows the ad network's unrewarded and rewarded placements; a placement that is not ready
    /// answers Unavailable without a show.
    /// </summary>
    public class AdvertisementProvider : IAdvertisementProvider
    {
        public const string UnrewardedPlacementId = "video";
        public const string RewardedPlacementId = "rewardedVideo";

        public bool IsUnrewardedAvailable { get { return Advertisement.IsReady(UnrewardedPlacementId); } }
        public bool IsRewardedAvailable { get { return Advertisement.IsReady(RewardedPlacementId); } }

        public void ShowUnrewarded(Action<AdvertisementShowResult> result)
        {
            Show(UnrewardedPlacementId, result);
        }

        public void ShowRewarded(Action<AdvertisementShowResult> result)
        {
            Show(RewardedPlacementId, result);
        }

        private void Show(string placementId, Action<AdvertisementShowResult> result)
        {
            if (!Advertisement.IsReady(placementId))
            {
                // The callback runs at once here, before ShowUnrewarded or ShowRewarded returns,
                // so callers must not assume it always comes later.
                result(AdvertisementShowResult.Unavailable);
                return;
            }

            // The lambda captures the caller's callback, so callers only ever see
            // AdvertisementShowResult values.
            Advertisement.Show(placementId, new ShowOptions
            {
                resultCallback = showResult => result(ToShowResult(showResult))
            });
        }

        private static AdvertisementShowResult ToShowResult(ShowResult showResult)
        {
            switch (showResult)
            {
                case ShowResult.Finished:
                    return AdvertisementShowResult.Finished;
                case ShowResult.Skipped:
                    return AdvertisementShowResult.Skipped;
                // Every result other than Finished and Skipped, including ShowResult.Failed,
                // becomes Failed.
                default:
                    return AdvertisementShowResult.Failed;
            }
        }
    }
}
