// Stand-in for UnityEngine.Advertisements.ShowResult (the ad network's SDK).
namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }
}
