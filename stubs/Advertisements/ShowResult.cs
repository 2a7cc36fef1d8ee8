// Stand-in for UnityEngine.Advertisements.ShowResult (Unity Ads SDK).
namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }
}
