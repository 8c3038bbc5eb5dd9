// Stand-in for the engine's analytics service: it is not initialised here, so nothing is sent and no privacy page is fetched.
namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }

    public static class Analytics
    {
        public static bool enabled { get; set; }
        public static AnalyticsResult FlushEvents()
        {
            Debug.Log("Analytics: flush requested; the service is not initialised, nothing to send.");
            return AnalyticsResult.NotInitialized;
        }
    }

    public static class DataPrivacy
    {
        // The page address comes from the service, which this build does not reach: the failure callback is told so.
        public static void FetchPrivacyUrl(System.Action<string> success, System.Action<string> failure = null)
        {
            failure?.Invoke("the analytics service is not initialised");
        }
    }
}
