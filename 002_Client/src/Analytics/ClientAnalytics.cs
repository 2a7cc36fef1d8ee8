/*
 * Forwards analytics calls to every registered IClientAnalyticsImpl, adding progression
 * bookkeeping and batched event delivery. Implementations are added with AddClientAnalytics, and
 * each user-data, level-up, purchase, payment and progression call goes to all of them in the
 * order they were added. StartProgression and EndProgression share ProgressionStarted,
 * CurProgressionLocation and progressionStartTime. A start without an end is closed as
 * unsuccessful, and a mismatched end is reported as a ProgressionError event. SendEvent forwards
 * each event at once through OnEvent and also queues it. Once Start clears the pause flag, Update
 * hands the queue to SendBatchEvents at most every 30 seconds and then empties it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Client.Analytics
{
    public enum ProgressionLocation { Tutorial, Game }

    public class ClientAnalytics
    {
        #region User Data Setters
        public void SetUserData(Dictionary<string, object> data)
        {
            foreach (var analytics in analyticsImpls)
                analytics.SetUserData(data);
        }

        public void IncUserDataVal(Dictionary<string, object> data)
        {
            foreach (var analytics in analyticsImpls)
                analytics.IncUserDataVal(data);
        }
        #endregion User Data Setters

        #region Progression
        /// <summary>
        /// PlayerPrefs key for the last level passed to LevelUp, so GetLastLevelUp can read it
        /// after a restart.
        /// </summary>
        const string lastLevelUpKey = "LastLevelUpAnalytics";
        /// <summary>
        /// Minimum wall-clock gap, in seconds, between batch flushes in Update.
        /// </summary>
        const int UpdateTimeSeconds = 30;

        public bool ProgressionStarted { get; private set; }

        public ProgressionLocation CurProgressionLocation { get; private set; }

        /// <summary>
        /// If a progression is still open, this first sends a ProgressionError event and closes the
        /// old one as unsuccessful, so at most one progression is open at a time. The start time
        /// then comes from Time.time and is used for the duration that EndProgression reports.
        /// </summary>
        public void StartProgression(ProgressionLocation location, ProgressionEventParams progressionParams)
        {
            if (ProgressionStarted)
            {
                string message = string.Format("Start progression called but last progression wasn't finished! Current progression location: {0}, new progression location: {1}. Current progression will be finished with completion 'false'", CurProgressionLocation.ToString(), location.ToString());
                Debug.LogWarning(message);
                AnalyticsData e = new AnalyticsData("ProgressionError")
                    .AddParam("Reason", message);
                SendEvent(e);

                // Passing the current location keeps EndProgression's mismatch branch from firing
                // for this forced close.
                var prev = CurProgressionLocation;
                EndProgression(prev, new ProgressionEventParams().SetSuccessfulCompletion(false));
            }

            string locStr = location.ToString();
            progressionStartTime = Time.time;
            foreach (var analytics in analyticsImpls)
                analytics.StartProgression(locStr, progressionParams);

            // The location is stored only here; EndProgression later compares against it and
            // reports under it.
            ProgressionStarted = true;
            CurProgressionLocation = location;
        }

        /// <summary>
        /// With no open progression, this only reports an error and returns. On a location mismatch
        /// it reports an error, resets the start time so the duration is about zero, and replaces
        /// the params with an unsuccessful completion. The end is still sent under the current
        /// location, not the one passed in.
        /// </summary>
        public void EndProgression(ProgressionLocation location, ProgressionEventParams locationParams)
        {
            if (!ProgressionStarted)
            {
                string message = "End progression called but it wasn't started.";
                Debug.LogWarning(message);
                AnalyticsData e = new AnalyticsData("ProgressionError")
                    .AddParam("Reason", message);
                SendEvent(e);
                return;
            }

            if (location != CurProgressionLocation)
            {
                string message = string.Format("End progression called for location {0} but current location is {1}. Location params will be reseted.", location.ToString(), CurProgressionLocation.ToString());
                Debug.LogWarning(message);
                AnalyticsData e = new AnalyticsData("ProgressionError")
                    .AddParam("Reason", message);
                SendEvent(e);
                progressionStartTime = Time.time;
                locationParams = new ProgressionEventParams().SetSuccessfulCompletion(false);
            }

            ProgressionStarted = false;
            string curLocStr = CurProgressionLocation.ToString();
            // Truncated to whole seconds: a start at 12.4 and an end at 47.9 give (int)35.5 = 35.
            int duration = (int)(Time.time - progressionStartTime);
            foreach (var analytics in analyticsImpls)
                analytics.EndProgression(curLocStr, locationParams, duration);
        }
        #endregion Progression

        #region Level Up
        public void LevelUp(int level, Dictionary<string, int> resources)
        {
            // Stored before forwarding, so GetLastLevelUp reflects this level even if an
            // implementation throws.
            PlayerPrefs.SetInt(lastLevelUpKey, level);

            foreach (var analytics in analyticsImpls)
                analytics.LevelUp(level, resources);
        }

        public int GetLastLevelUp()
        {
            int retVal = PlayerPrefs.GetInt(lastLevelUpKey);
            // PlayerPrefs returns 0 when the key is missing, so both "never stored" and level 1
            // give -1; a stored 5 returns 5.
            if (retVal < 2) //means that last level was 0 or 1
                retVal = -1;//there is no levelUp on first lvl
            return retVal;
        }
        #endregion Level Up

        #region Resource Accrual
        public void ResourceAccrual(int amount, string resourceName, bool inAppPurchase)
        {
            // Negative amounts are dropped without notice; zero is still forwarded.
            if (amount < 0) return;

            foreach (var analytics in analyticsImpls)
                analytics.ResourceAccrual(amount, resourceName, inAppPurchase);
        }
        #endregion Resource Accrual

        #region In App Purchase
        public void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            foreach (var analytics in analyticsImpls)
                analytics.InAppPurchase(purchaseId, purchaseType, purchaseAmount, purchasePrice, purchaseCurrency);
        }
        #endregion In App Purchase

        #region Real Payment
        public void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
            foreach (var analytics in analyticsImpls)
                analytics.RealPayment(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode);
        }
        #endregion Real Payment

        #region User Id
        public void SetUserId(string playerId)
        {
            foreach (var analytics in analyticsImpls)
                analytics.SetUserId(playerId);
        }
        #endregion User Id

        #region SendBatch
        /// <summary>
        /// Events waiting for the next Update flush; SendEvent stops adding once 128 are queued.
        /// </summary>
        Queue<AnalyticsData> events = new Queue<AnalyticsData>();
        /// <summary>
        /// Starts true, so Update sends nothing until Start is called.
        /// </summary>
        bool pause = true;
        List<IClientAnalyticsImpl> analyticsImpls = new List<IClientAnalyticsImpl>();

        /// <summary>
        /// Shared by SendEvent and Update so that queueing and flushing don't overlap.
        /// </summary>
        object LockObject = new object();

        public void AddClientAnalytics(IClientAnalyticsImpl impl)
        {
            // Implementations are not de-duplicated; one added twice receives every call twice.
            analyticsImpls.Add(impl);
        }

        public void ClearImplementors()
        {
            analyticsImpls.Clear();
        }

        public void Start()
        {
            pause = false;
        }

        public void Stop()
        {
            pause = true;
        }

        /// <summary>
        /// Once 128 events are queued, new events are dropped entirely, reaching neither OnEvent
        /// nor the batch, until Update flushes the queue.
        /// </summary>
        public void SendEvent(AnalyticsData e)
        {
            if (events.Count < 128)
            {
                lock (LockObject)
                {
                    foreach (var analytics in analyticsImpls)
                        analytics.OnEvent(e);

                    events.Enqueue(e);
                }
            }
        }

        private System.DateTime nextSendTime;
        private float progressionStartTime;

        /// <summary>
        /// Pacing uses DateTime.Now, not Time.time. nextSendTime starts at the default DateTime, so
        /// the first call after Start flushes at once. The timer moves forward by 30 seconds even
        /// when the queue is empty.
        /// </summary>
        public void Update()
        {
            if (pause) return;

            if (System.DateTime.Now < nextSendTime) return;
            nextSendTime = System.DateTime.Now.AddSeconds(UpdateTimeSeconds);

            lock (LockObject)
            {
                if (events.Any())
                {
                    // Every implementation receives the same queue instance, which is cleared
                    // right after, so it must be read during the call.
                    foreach (var analytics in analyticsImpls)
                        analytics.SendBatchEvents(events);

                    events.Clear();
                }
            }
        }
        #endregion SendBatch
    }
}
