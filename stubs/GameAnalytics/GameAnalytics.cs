// Stand-in for the GameAnalytics SDK's GameAnalyticsSDK.GameAnalytics (no analytics service; it logs).
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static bool Initialized { get; private set; }

        // Sets the SDK up once; later calls only say so.
        public static void Initialize()
        {
            UnityEngine.Debug.Log(Initialized ? "GameAnalytics: already initialized" : "GameAnalytics: initialized");
            Initialized = true;
        }
    }
}
