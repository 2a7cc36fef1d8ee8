// Stand-in for UnityEngine.Advertisements.ShowOptions (Unity Ads SDK).
using System;

namespace UnityEngine.Advertisements
{
    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }
}
