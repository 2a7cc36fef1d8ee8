// Stand-in for UnityEngine.Advertisements.Advertisement (Unity Ads SDK): there is no ad network here, so
// no placement is ever ready and a Show reports Failed. Only a test's own call to MakeReady makes one ready.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        private static readonly Dictionary<string, ShowResult> readyPlacements = new Dictionary<string, ShowResult>();

        public static bool IsReady(string placementId)
        {
            return readyPlacements.ContainsKey(placementId);
        }

        /// <summary>A ready placement is used up by its Show and answers the result it was made ready with.</summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result;
            if (readyPlacements.TryGetValue(placementId, out result))
                readyPlacements.Remove(placementId);
            else
                result = ShowResult.Failed;
            Debug.Log("[ads] Show " + placementId + ": " + result);
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(result);
        }

        /// <summary>For tests only: makes one ad of the placement ready, ending with the given result.</summary>
        public static void MakeReady(string placementId, ShowResult result)
        {
            readyPlacements[placementId] = result;
        }

        /// <summary>For tests: no placement ready.</summary>
        public static void Reset()
        {
            readyPlacements.Clear();
        }
    }
}
