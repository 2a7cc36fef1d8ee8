// Stand-in for DevToDev.Analytics (devtodev SDK): keeps and prints the events and user data it is
// given; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevToDev
{
    public static class Analytics
    {
        private static readonly object sync = new object();
        private static readonly List<LoggedEvent> loggedEvents = new List<LoggedEvent>();
        private static string userId;

        /// <summary>Every call kept since the last Reset, in order (a copy).</summary>
        public static IList<LoggedEvent> LoggedEvents
        {
            get { lock (sync) return loggedEvents.ToList(); }
        }

        public static bool Initialized { get; private set; }

        public static ActiveUser ActiveUser { get; } = new ActiveUser();

        public static string UserId
        {
            get { return userId; }
            set
            {
                userId = value;
                Console.WriteLine("[devtodev] UserId " + value);
            }
        }

        /// <summary>
        /// This stub only prints the setting, and Keep prints every call whatever it was set to,
        /// whereas the devtodev SDK uses it to turn its own log output on or off.
        /// </summary>
        public static void SetActiveLog(bool active)
        {
            Console.WriteLine("[devtodev] SetActiveLog " + active);
        }

        /// <summary>
        /// The secretKey is ignored and nothing is checked here, whereas the devtodev SDK needs the
        /// app id and secret key to reach its servers.
        /// </summary>
        public static void Initialize(string appId, string secretKey)
        {
            Initialized = true;
            Console.WriteLine("[devtodev] Initialize " + appId);
        }

        public static void CustomEvent(string eventName, CustomEventParams eventParams)
        {
            var values = eventParams == null
                ? new Dictionary<string, object>()
                : new Dictionary<string, object>(eventParams.Values);
            Keep("CustomEvent", eventName, values);
        }

        public static void Tutorial(int step)
        {
            Keep("Tutorial", null, new Dictionary<string, object> { { "step", step } });
        }

        public static void LevelUp(int level, Dictionary<string, int> resources)
        {
            Keep("LevelUp", null, new Dictionary<string, object>
            {
                { "level", level },
                { "resources", resources == null ? null : new Dictionary<string, int>(resources) }
            });
        }

        public static void StartProgressionEvent(string locationName, LocationEventParams eventParams)
        {
            Keep("StartProgressionEvent", locationName, Describe(eventParams));
        }

        public static void EndProgressionEvent(string locationName, LocationEventParams eventParams)
        {
            Keep("EndProgressionEvent", locationName, Describe(eventParams));
        }

        public static void CurrencyAccrual(int amount, string currencyName, AccrualType accrualType)
        {
            Keep("CurrencyAccrual", null, new Dictionary<string, object>
            {
                { "amount", amount },
                { "currencyName", currencyName },
                { "accrualType", accrualType }
            });
        }

        public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            Keep("InAppPurchase", null, new Dictionary<string, object>
            {
                { "purchaseId", purchaseId },
                { "purchaseType", purchaseType },
                { "purchaseAmount", purchaseAmount },
                { "purchasePrice", purchasePrice },
                { "purchaseCurrency", purchaseCurrency }
            });
        }

        public static void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
            Keep("RealPayment", null, new Dictionary<string, object>
            {
                { "paymentId", paymentId },
                { "inAppPrice", inAppPrice },
                { "inAppName", inAppName },
                { "inAppCurrencyISOCode", inAppCurrencyISOCode }
            });
        }

        /// <summary>For tests: forgets the calls, the user id, the user data and the set-up.</summary>
        public static void Reset()
        {
            lock (sync)
                loggedEvents.Clear();
            ActiveUser.Clear();
            userId = null;
            Initialized = false;
        }

        private static Dictionary<string, object> Describe(LocationEventParams eventParams)
        {
            if (eventParams == null)
                return new Dictionary<string, object>();
            return new Dictionary<string, object>
            {
                { "difficulty", eventParams.Difficulty },
                { "earned", eventParams.Earned },
                { "successfulCompletion", eventParams.SuccessfulCompletion }
            };
        }

        private static void Keep(string kind, string name, Dictionary<string, object> values)
        {
            var logged = new LoggedEvent(kind, name, values);
            lock (sync)
                loggedEvents.Add(logged);
            Console.WriteLine("[devtodev] " + logged);
        }
    }
}
