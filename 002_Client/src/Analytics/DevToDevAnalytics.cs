/*
 * Adapts client analytics calls to the DevToDev SDK's static Analytics API. The constructor stores
 * the credentials and initializes the SDK, but skips initialization when either credential is null
 * or empty. Each custom event is sent at once through OnEvent, with parameter values converted by
 * runtime type. Events named after the known tutorial steps also report a tutorial step number.
 */
using System.Collections.Generic;
namespace Client.Analytics
{
    using DevToDev;

    public class DevToDevAnalytics : IClientAnalyticsImpl
    {
        private string appId = "";
        private string secretKey = "";
        /// <summary>
        /// When true, Init turns on SDK logging before checking the credentials.
        /// </summary>
        private bool logEnabled = false;

        public DevToDevAnalytics(string appId, string secretKey)
        {
            this.appId = appId;
            this.secretKey = secretKey;
            Init();
        }

        /// <summary>
        /// Name hashes of the tutorial events in step order; OnEvent looks an event's hash up here
        /// to find its step.
        /// </summary>
        int[] tutorialEventHashes = new[]
        {
            "TutorSceneLoadingStart".GetHashCode(),
            "TutorialStart".GetHashCode(),
            "TutorialMovedToBush".GetHashCode(),
            "TutorialKilledFirstBot".GetHashCode(),
            "TutorialWeaponPickup".GetHashCode(),
            "TutorialKilledNextBots".GetHashCode(),
            "TutorialGrenadePickup".GetHashCode(),
            "TutorialFinish".GetHashCode()
        };

        public void OnEvent(AnalyticsData e)
        {
            var eventParams = GetEventParams(e);
            Analytics.CustomEvent(e.Name, eventParams);
            // The array position gives the step: TutorialMovedToBush, at index 2, reports step 3.
            // A name not in the array gives -1, and no tutorial call is made.
            int tutorialEventInd = System.Array.IndexOf(tutorialEventHashes, e.Name.GetHashCode());
            if(tutorialEventInd >= 0)
                Analytics.Tutorial(tutorialEventInd + 1);
        }

        public void SendBatchEvents(Queue<AnalyticsData> events)
        {
        }

        public void SetUserId(string playerId)
        {
            Analytics.UserId = playerId;
        }

        void Init()
        {
            // Logging is enabled before the credentials check, so it applies even when
            // initialization is skipped.
            if(logEnabled)
                Analytics.SetActiveLog(true);
            if(string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(secretKey))
                return;
            Analytics.Initialize(appId, secretKey);
        }

        public void SetUserData(Dictionary<string, object> data)
        {
            // The whole dictionary is handed to the SDK as is; no null checks are made here.
            Analytics.ActiveUser.SetUserData(data);
        }

        public void IncUserDataVal(Dictionary<string, object> data)
        {
            Analytics.ActiveUser.Increment(data);
        }

        public void LevelUp(int level, Dictionary<string, int> resources)
        {
            Analytics.LevelUp(level, resources);
        }

        public void StartProgression(string id, ProgressionEventParams progressionParams)
        {
            Analytics.StartProgressionEvent(id, GetLocationEventParams(progressionParams));
        }

        public void EndProgression(string id, ProgressionEventParams progressionParams, int duration)
        {
            Analytics.EndProgressionEvent(id, GetLocationEventParams(progressionParams));
        }

        public void ResourceAccrual(int amount, string resourceName, bool inAppPurchase)
        {
            // A true purchase flag maps to the Purchased accrual type; false maps to Earned.
            Analytics.CurrencyAccrual(amount, resourceName, inAppPurchase ? AccrualType.Purchased : AccrualType.Earned);
        }

        public void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            Analytics.InAppPurchase(purchaseId, purchaseType, purchaseAmount, purchasePrice, purchaseCurrency);
        }

        public void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
            Analytics.RealPayment(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode);
        }

        /// <summary>
        /// Copies each parameter using the SDK overload for its runtime type. Int, long, float,
        /// double and string values keep their type; any other value is sent as its ToString text.
        /// A null value would fail at that ToString call.
        /// </summary>
        CustomEventParams GetEventParams(AnalyticsData gameEvent)
        {
            var parameters = new CustomEventParams();
            foreach (var param in gameEvent.Params)
            {
                if (param.Value is int)
                    parameters.AddParam(param.Key, (int)param.Value);
                else if (param.Value is long)
                    parameters.AddParam(param.Key, (System.Int64)param.Value);
                else if (param.Value is float)
                    parameters.AddParam(param.Key, (float)param.Value);
                else if (param.Value is double)
                    parameters.AddParam(param.Key, (double)param.Value);
                else if (param.Value is string)
                    parameters.AddParam(param.Key, (string)param.Value);
                else
                    parameters.AddParam(param.Key, param.Value.ToString());
            }
            return parameters;
        }

        /// <summary>
        /// Copies difficulty, earned rewards and the completion flag from the client's progression
        /// params into the SDK's location params.
        /// </summary>
        LocationEventParams GetLocationEventParams(ProgressionEventParams progressionParams)
        {
            var locParams = new LocationEventParams();
            locParams.SetDifficulty(progressionParams.GetDifficulty());
            locParams.SetEarned(progressionParams.GetEarnedRewards());
            locParams.SetSuccessfulCompletion(progressionParams.GetSucessfulCompletion());
            return locParams;
        }
    }
}
