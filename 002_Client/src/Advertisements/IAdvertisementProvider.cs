/*
 * Abstracts an ad source: callers check whether a rewarded or unrewarded ad is available, then
 * show one and get its outcome through the callback.
 */
using System;

namespace Client.Advertisements
{
    public enum AdvertisementShowResult
    {
        Finished,
        Skipped,
        Failed,
        Unavailable,
    }

    public interface IAdvertisementProvider
    {
        bool IsUnrewardedAvailable { get; }
        bool IsRewardedAvailable { get; }

        void ShowUnrewarded(Action<AdvertisementShowResult> result);
        void ShowRewarded(Action<AdvertisementShowResult> result);
    }
}
