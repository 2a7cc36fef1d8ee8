/*
 * Adapts client analytics calls to Firebase Analytics. Level start and end, level up, purchases
 * and currency earning or spending map onto Firebase's standard events. Every logging call is
 * wrapped in a closure and passed to InvokeOnDependencyAvailable. That method queues the closures
 * until the dependency check started in the constructor reports Available, then runs them in
 * order. The GetParameters overloads turn client event data and progression params into Firebase
 * Parameter arrays. IncUserDataVal, RealPayment and SendBatchEvents do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using FirebaseSdk = Firebase.Analytics.FirebaseAnalytics;
using Parameter = Firebase.Analytics.Parameter;

namespace Client.Analytics
{
    public class FirebaseAnalytics : IClientAnalyticsImpl
    {
        /// <summary>
        /// Closures waiting for Firebase; the first call made after the status becomes Available
        /// runs all of them in order.
        /// </summary>
        private Queue<Action> queuedActions = new Queue<Action>();
        /// <summary>
        /// Starts as not available and changes only when the dependency check's continuation stores
        /// its result.
        /// </summary>
        private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

        /// <summary>
        /// OnEvent compares event name hashes against these to spot tutorial start and finish.
        /// </summary>
        private int tutorStartEventNameHash = "TutorialStart".GetHashCode();
        private int tutorFinishedEventNameHash = "TutorialFinish".GetHashCode();

        public FirebaseAnalytics()
        {
            Init();
        }

        public void SetUserId(string id)
        {
            InvokeOnDependencyAvailable(() => FirebaseSdk.SetUserId(id));
        }

        /// <summary>
        /// The parameters are the level name, then Duration in seconds, then the progression
        /// parameters. Two earned rewards give 4 progression parameters, so 6 in total.
        /// </summary>
        public void EndProgression(string id, ProgressionEventParams progressionParams, int duration)
        {
            var gameEventParams = GetParameters(progressionParams);
            var parameters = new Parameter[gameEventParams.Length + 2];
            parameters[0] = new Parameter(FirebaseSdk.ParameterLevelName, id);
            parameters[1] = new Parameter("Duration", duration);
            Array.Copy(gameEventParams, 0, parameters, 2, gameEventParams.Length);
            InvokeOnDependencyAvailable(() => FirebaseSdk.LogEvent(FirebaseSdk.EventLevelEnd, parameters));
        }

        public void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            // First logs a purchase whose value is the unit price, then a virtual-currency spend
            // whose value is price times amount; price 50 and amount 3 give 150.
            var parameters = new Parameter[5]
            {
                new Parameter(FirebaseSdk.ParameterTransactionId, purchaseId),
                new Parameter(FirebaseSdk.ParameterCurrency, purchaseCurrency),
                new Parameter(FirebaseSdk.ParameterValue, purchasePrice),
                new Parameter("PurchaseType", purchaseType),
                new Parameter("PurchaseAmount", purchaseAmount)
            };
            InvokeOnDependencyAvailable(() => FirebaseSdk.LogEvent(FirebaseSdk.EventEcommercePurchase, parameters));

            var spendParameters = new Parameter[]
            {
                new Parameter(FirebaseSdk.ParameterItemName, purchaseId),
                new Parameter(FirebaseSdk.ParameterVirtualCurrencyName, purchaseCurrency),
                new Parameter(FirebaseSdk.ParameterValue, purchasePrice * purchaseAmount)
            };
            InvokeOnDependencyAvailable(() => FirebaseSdk.LogEvent(FirebaseSdk.EventSpendVirtualCurrency, spendParameters));
        }

        public void IncUserDataVal(Dictionary<string, object> data) { }

        public void LevelUp(int level, Dictionary<string, int> resources)
        {
            // One slot holds the level, plus one per resource, each named by the resource key with
            // "Amount" appended.
            var parameters = new Parameter[resources.Count + 1];
            parameters[0] = new Parameter(FirebaseSdk.ParameterLevel, level);
            int index = 1;
            foreach (var res in resources)
                parameters[index++] = new Parameter(res.Key + "Amount", res.Value);
            InvokeOnDependencyAvailable(() => FirebaseSdk.LogEvent(FirebaseSdk.EventLevelUp, parameters));
        }

        public void OnEvent(AnalyticsData e)
        {
            var parameters = GetParameters(e);
            // The custom event is always logged; the tutorial begin and complete events are extra.
            InvokeOnDependencyAvailable(() => FirebaseSdk.LogEvent(e.Name, parameters));

            int eventNameHash = e.Name.GetHashCode();
            if (eventNameHash == tutorStartEventNameHash)
            {
                InvokeOnDependencyAvailable(() => FirebaseSdk.LogEvent(FirebaseSdk.EventTutorialBegin));
            }
            else if (eventNameHash == tutorFinishedEventNameHash)
            {
                InvokeOnDependencyAvailable(() => FirebaseSdk.LogEvent(FirebaseSdk.EventTutorialComplete));
            }
        }

        public void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode) { }

        public void ResourceAccrual(int amount, string currencyName, bool inAppPurchase)
        {
            // The purchase flag is sent as 1 or 0 through the long conversion.
            var parameters = new Parameter[3]
            {
                new Parameter(FirebaseSdk.ParameterVirtualCurrencyName, currencyName),
                new Parameter(FirebaseSdk.ParameterValue, amount),
                new Parameter("IsInAppPurchase", Convert.ToInt64(inAppPurchase))
            };
            InvokeOnDependencyAvailable(() => FirebaseSdk.LogEvent(FirebaseSdk.EventEarnVirtualCurrency, parameters));
        }

        public void SendBatchEvents(Queue<AnalyticsData> events) { }

        public void SetUserData(Dictionary<string, object> data)
        {
            foreach (var pair in data)
            {
                // Pairs with a null key or value are logged and skipped; the rest become string
                // user properties.
                if (pair.Key == null || pair.Value == null)
                {
                    Debug.LogWarning("INVALID USER DATA IN ANALYTICS! PAIR: " + pair.Key + " VALUE: " + pair.Value);
                    continue;
                }

                // Each property gets its own queued closure, which captures that pair.
                InvokeOnDependencyAvailable(() => FirebaseSdk.SetUserProperty(pair.Key, pair.Value.ToString()));
            }
        }

        public void StartProgression(string id, ProgressionEventParams progressionParams)
        {
            var gameEventParams = GetParameters(progressionParams);
            var parameters = new Parameter[gameEventParams.Length + 1];
            parameters[0] = new Parameter(FirebaseSdk.ParameterLevelName, id);
            Array.Copy(gameEventParams, 0, parameters, 1, gameEventParams.Length);
            InvokeOnDependencyAvailable(() => FirebaseSdk.LogEvent(FirebaseSdk.EventLevelStart, parameters));
        }

        private void Init()
        {
            try
            {
                // The continuation stores the check's result. A missing native library is caught
                // and logged, which leaves the status unavailable, so later calls stay queued.
                FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => dependencyStatus = task.Result);
            }
            catch (DllNotFoundException dllEx)
            {
                Debug.LogWarning(dllEx);
            }
        }

        /// <summary>
        /// Builds exactly one entry per parameter. Int, long, float, double and string keep their
        /// type; other values become their ToString text.
        /// </summary>
        private Parameter[] GetParameters(AnalyticsData data)
        {
            var parameters = new Parameter[data.Params.Count];
            int index = 0;
            foreach (var param in data.Params)
            {
                if (param.Value is int)
                    parameters[index] = new Parameter(param.Key, (int)param.Value);
                else if (param.Value is long)
                    parameters[index] = new Parameter(param.Key, (long)param.Value);
                else if (param.Value is float)
                    parameters[index] = new Parameter(param.Key, (float)param.Value);
                else if (param.Value is double)
                    parameters[index] = new Parameter(param.Key, (double)param.Value);
                else if (param.Value is string)
                    parameters[index] = new Parameter(param.Key, (string)param.Value);
                else
                    parameters[index] = new Parameter(param.Key, param.Value.ToString());
                index++;
            }
            return parameters;
        }

        /// <summary>
        /// Earned rewards come first, then Difficulty, then success as 1 or 0, so the array size is
        /// the reward count plus 2.
        /// </summary>
        private Parameter[] GetParameters(ProgressionEventParams p)
        {
            var earnedRewards = p.GetEarnedRewards();
            var difficulty = p.GetDifficulty();
            var isSuccessful = p.GetSucessfulCompletion();

            var parameters = new Parameter[earnedRewards.Count + 2];
            int index = 0;
            foreach (var it in earnedRewards)
                parameters[index++] = new Parameter(it.Key, it.Value);
            parameters[index++] = new Parameter("Difficulty", difficulty);
            parameters[index++] = new Parameter(FirebaseSdk.ParameterSuccess, Convert.ToInt64(isSuccessful));

            return parameters;
        }

        /// <summary>
        /// The action is always queued first, so calls keep their order. Once the status is
        /// Available, the whole backlog runs during this call. Before that nothing runs, and the
        /// queue grows with every call.
        /// </summary>
        private void InvokeOnDependencyAvailable(Action action)
        {
            queuedActions.Enqueue(action);
            if (dependencyStatus == DependencyStatus.Available)
            {
                while (queuedActions.Count > 0)
                    queuedActions.Dequeue().Invoke();
            }
        }
    }
}
