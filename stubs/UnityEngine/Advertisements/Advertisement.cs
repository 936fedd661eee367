// Stand-in for UnityEngine.Advertisements (Unity Ads): no video is ever ready, a shown ad ends Skipped, unless a test sets another answer.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        // Test hooks: what IsReady and Show answer.
        public static bool TestVideoReady;
        public static ShowResult TestShowResult = ShowResult.Skipped;

        public static bool IsReady(string placementId)
        {
            return TestVideoReady;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(TestShowResult);
        }
    }
}
