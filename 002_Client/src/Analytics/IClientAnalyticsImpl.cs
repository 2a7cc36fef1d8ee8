/*
 * Contract each analytics backend implements, so that ClientAnalytics can forward the same
 * user-data, progression, level-up, currency, purchase, payment and event calls to all of them.
 */
using System.Collections.Generic;

namespace Client.Analytics
{
    public interface IClientAnalyticsImpl
    {
        void OnEvent(AnalyticsData e);
        /// <summary>
        /// Receives ClientAnalytics' pending queue, which is cleared as soon as this call returns.
        /// </summary>
        void SendBatchEvents(Queue<AnalyticsData> events);
        void SetUserData(Dictionary<string, object> data);
        void IncUserDataVal(Dictionary<string, object> data);
        void LevelUp(int level, Dictionary<string, int> resources);
        void StartProgression(string id, ProgressionEventParams progressionParams);
        void EndProgression(string id, ProgressionEventParams progressionParams, int duration);
        void ResourceAccrual(int amount, string currencyName, bool inAppPurchase);
        void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency);
        void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode);
        void SetUserId(string playerId);
    }
}
