// Stand-in for Firebase.Analytics.FirebaseAnalytics (Firebase SDK): keeps and prints the events,
// the user id and the user properties it is given; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventEarnVirtualCurrency = "earn_virtual_currency";
        public const string EventEcommercePurchase = "ecommerce_purchase";
        public const string EventLevelEnd = "level_end";
        public const string EventLevelStart = "level_start";
        public const string EventLevelUp = "level_up";
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";
        public const string EventTutorialBegin = "tutorial_begin";
        public const string EventTutorialComplete = "tutorial_complete";

        public const string ParameterCurrency = "currency";
        public const string ParameterItemName = "item_name";
        public const string ParameterLevel = "level";
        public const string ParameterLevelName = "level_name";
        public const string ParameterSuccess = "success";
        public const string ParameterTransactionId = "transaction_id";
        public const string ParameterValue = "value";
        public const string ParameterVirtualCurrencyName = "virtual_currency_name";

        private static readonly object sync = new object();
        private static readonly List<LoggedEvent> loggedEvents = new List<LoggedEvent>();
        private static readonly Dictionary<string, string> userProperties = new Dictionary<string, string>();

        /// <summary>Every event logged since the last Reset, in order (a copy).</summary>
        public static IList<LoggedEvent> LoggedEvents
        {
            get { lock (sync) return loggedEvents.ToList(); }
        }

        public static string UserId { get; private set; }

        /// <summary>The user properties set since the last Reset (a copy).</summary>
        public static IDictionary<string, string> UserProperties
        {
            get { lock (sync) return new Dictionary<string, string>(userProperties); }
        }

        public static void LogEvent(string name)
        {
            LogEvent(name, new Parameter[0]);
        }

        /// <summary>
        /// Every name and any number of parameters are kept here, whereas Firebase Analytics checks
        /// event names and parameter counts and drops events that break its limits.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var copy = (parameters ?? new Parameter[0]).ToList();
            lock (sync)
                loggedEvents.Add(new LoggedEvent(name, copy));
            Console.WriteLine("[Firebase] LogEvent " + name + " " + string.Join(", ", copy));
        }

        public static void SetUserId(string id)
        {
            lock (sync)
                UserId = id;
            Console.WriteLine("[Firebase] SetUserId " + id);
        }

        public static void SetUserProperty(string name, string property)
        {
            // A null property is kept as a null entry here, whereas Firebase Analytics takes a
            // null value as clearing the property.
            lock (sync)
                userProperties[name] = property;
            Console.WriteLine("[Firebase] SetUserProperty " + name + "=" + property);
        }

        /// <summary>For tests: forgets the events, the user id and the user properties.</summary>
        public static void Reset()
        {
            lock (sync)
            {
                loggedEvents.Clear();
                userProperties.Clear();
                UserId = null;
            }
        }
    }
}
