// Stand-in for the Heyzap ads SDK (HeyzapAds, HZIncentivizedAd, HZInterstitialAd): no ad network
// is reachable, so no ad is ever available, a fetch answers "fetch_failed" and a show "failed".
using System;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        public static void Start(string publisherId, int options)
        {
        }
    }

    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string state, string tag);

        private static AdDisplayListener listener;

        public static void SetDisplayListener(AdDisplayListener displayListener)
        {
            listener = displayListener;
        }

        public static void Fetch()
        {
            listener?.Invoke("fetch_failed", "default");
        }

        public static bool IsAvailable()
        {
            return false;
        }

        public static void Show()
        {
            listener?.Invoke("failed", "default");
        }
    }

    public static class HZInterstitialAd
    {
        public delegate void AdDisplayListener(string state, string tag);

        private static AdDisplayListener listener;

        public static void SetDisplayListener(AdDisplayListener displayListener)
        {
            listener = displayListener;
        }

        public static void Show()
        {
            listener?.Invoke("failed", "default");
        }
    }
}
