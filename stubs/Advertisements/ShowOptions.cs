// Stand-in for UnityEngine.Advertisements.ShowOptions (the ad network's SDK).
using System;

namespace UnityEngine.Advertisements
{
    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }
}
