// Stand-in for UnityEngine.Advertisements.ShowOptions (Unity Ads), written from the game's calls.
using System;

namespace UnityEngine.Advertisements
{
    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }
}
