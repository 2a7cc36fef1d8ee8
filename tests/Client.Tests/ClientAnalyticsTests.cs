/*
 * Runs ClientAnalytics against the Firebase and DevToDev SDK classes and checks what each one
 * logged. CreateAnalytics clears both logs and adds one wrapper per service. The tests then call
 * the ClientAnalytics methods and read back LoggedEvents. They cover events, progressions and
 * purchases reaching both services, a purchase held back until the Firebase dependency check
 * succeeds, and ending a progression that was never started.
 */
using System.Linq;
using System.Threading;
using Client.Analytics;
using Firebase;
using Xunit;
using DevToDevSdk = DevToDev.Analytics;
using FirebaseSdk = Firebase.Analytics.FirebaseAnalytics;

namespace Client.Tests
{
    public class ClientAnalyticsTests
    {
        private static ClientAnalytics CreateAnalytics()
        {
            // Both SDK logs are cleared first, so the asserts see only this test's events.
            FirebaseSdk.Reset();
            DevToDevSdk.Reset();
            var analytics = new ClientAnalytics();
            analytics.AddClientAnalytics(new FirebaseAnalytics());
            analytics.AddClientAnalytics(new DevToDevAnalytics("app", "secret"));
            // The Firebase dependency check completes on a continuation thread.
            Thread.Sleep(100);
            return analytics;
        }

        [Fact]
        public void EventsProgressionsAndPurchasesReachBothServices()
        {
            var analytics = CreateAnalytics();

            analytics.SendEvent(new AnalyticsData("MatchStart").AddParam("Map", "Island"));
            // Start and end form one progression, so ProgressionStarted is false again afterwards.
            analytics.StartProgression(ProgressionLocation.Game, new ProgressionEventParams().SetDifficulty(2));
            analytics.EndProgression(ProgressionLocation.Game, new ProgressionEventParams().SetSuccessfulCompletion(true));
            analytics.InAppPurchase("skin", "customization", 1, 50, "gold");

            Assert.True(DevToDevSdk.Initialized);
            var devtodev = DevToDevSdk.LoggedEvents;
            // Single also proves that DevToDev logged each call exactly once.
            Assert.Equal("Island", devtodev.Single(e => e.Kind == "CustomEvent" && e.Name == "MatchStart").Values["Map"]);
            Assert.Equal("Game", devtodev.Single(e => e.Kind == "StartProgressionEvent").Name);
            Assert.Equal(true, devtodev.Single(e => e.Kind == "EndProgressionEvent").Values["successfulCompletion"]);
            Assert.Equal("skin", devtodev.Single(e => e.Kind == "InAppPurchase").Values["purchaseId"]);

            var firebase = FirebaseSdk.LoggedEvents.Select(e => e.Name).ToList();
            Assert.Contains("MatchStart", firebase);
            Assert.Contains(FirebaseSdk.EventLevelStart, firebase);
            Assert.Contains(FirebaseSdk.EventLevelEnd, firebase);
            Assert.Contains(FirebaseSdk.EventSpendVirtualCurrency, firebase);
            Assert.False(analytics.ProgressionStarted);
        }

        [Fact]
        public void APurchaseWaitsForTheFirebaseCheckAndEachOfItsEventsKeepsItsOwnParameters()
        {
            FirebaseSdk.Reset();
            // The wrapper gets a fresh queuedActions and a dependency status of UnavailableOther,
            // so Firebase is not ready yet.
            var firebase = Unbuilt.Make<FirebaseAnalytics>("queuedActions", Unbuilt.Fresh, "dependencyStatus", DependencyStatus.UnavailableOther);
            var analytics = new ClientAnalytics();
            analytics.AddClientAnalytics(firebase);

            analytics.InAppPurchase("skin", "customization", 2, 50, "gold");
            // Nothing reaches Firebase while the dependency check has not succeeded.
            Assert.Empty(FirebaseSdk.LoggedEvents);

            Unbuilt.Set(firebase, "dependencyStatus", DependencyStatus.Available);
            // Once the status is Available, the next call sends the held purchase events ahead of
            // its own, in the order asserted below.
            analytics.SendEvent(new AnalyticsData("ShopOpened"));

            var events = FirebaseSdk.LoggedEvents;
            Assert.Equal(new[] { FirebaseSdk.EventEcommercePurchase, FirebaseSdk.EventSpendVirtualCurrency, "ShopOpened" }, events.Select(e => e.Name));
            var purchase = events[0].Parameters.ToDictionary(p => p.Name, p => p.Value);
            // The purchase event carries the price of 50, and the spend event carries 100, the
            // amount 2 times the price 50. Each keeps its own item parameters.
            Assert.Equal("skin", purchase[FirebaseSdk.ParameterTransactionId]);
            Assert.Equal(50L, purchase[FirebaseSdk.ParameterValue]);
            var spend = events[1].Parameters.ToDictionary(p => p.Name, p => p.Value);
            Assert.Equal("skin", spend[FirebaseSdk.ParameterItemName]);
            Assert.Equal(100L, spend[FirebaseSdk.ParameterValue]);
        }

        [Fact]
        public void EndingAProgressionThatWasNotStartedReportsAnError()
        {
            var analytics = CreateAnalytics();

            // No StartProgression came before this call.
            analytics.EndProgression(ProgressionLocation.Tutorial, new ProgressionEventParams());

            Assert.Contains(DevToDevSdk.LoggedEvents, e => e.Name == "ProgressionError");
            Assert.DoesNotContain(DevToDevSdk.LoggedEvents, e => e.Kind == "EndProgressionEvent");
            Assert.Contains("ProgressionError", FirebaseSdk.LoggedEvents.Select(e => e.Name));
        }
    }
}
