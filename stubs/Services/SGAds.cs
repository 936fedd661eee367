// Stands in for DalriVex.Center's SGAds (rewarded video ads): hands on to the Unity Ads stand-in, where no video is ready.
using System;
using UnityEngine.Advertisements;

namespace DalriVex.Center
{
    public static class SGAds
    {
        public static bool IsVideoReady(string zone)
        {
            return Advertisement.IsReady(zone);
        }

        public static void ShowVideo(string zone, Action<ShowResult> callback)
        {
            Advertisement.Show(zone, new ShowOptions { resultCallback = callback });
        }
    }
}
