// Stand-ins for the ad network SDK wrappers (Chartboost and AdBuddiz, AppSponsor, AdMob, MoPub).
// No ads are served: an interstitial or more-apps screen prints one line and reports at once that it was shown and closed.
using System;

public static class AdBuddizChartboostInterstitialDummy
{
    public static bool HasAdBuddiz { get { return true; } }
    public static bool HasChartboost { get { return true; } }

    public static class ChartBoostHelper
    {
        public static void OpenInterstitial(Action<bool> onClosed) { AdNetwork.Show("Chartboost", onClosed); }
        public static bool CanCloseMoreApps() { return false; }
        public static void OpenMoreApps(Action onClosed) { Console.WriteLine("Chartboost: more apps shown"); onClosed(); }
        public static void Stop() { Console.WriteLine("Chartboost: stopped"); }
    }

    public static class AdBuddizHelper
    {
        public static void OpenInterstitial(Action<bool> onClosed) { AdNetwork.Show("AdBuddiz", onClosed); }
    }
}

public static class AppSponsorDummy
{
    public static class AppSponsorPlugin
    {
        public static void OpenInterstitial(Action<bool> onClosed) { AdNetwork.Show("AppSponsor", onClosed); }
    }
}

public static class AdMobDummy
{
    public static class AdMobPlugin
    {
        public static void OpenInterstitial(Action<bool> onClosed) { AdNetwork.Show("AdMob", onClosed); }
    }
}

public static class MoPubDummy
{
    public static bool HasMoPubPlugin { get { return true; } }
}

static class AdNetwork
{
    internal static void Show(string network, Action<bool> onClosed)
    {
        Console.WriteLine(network + ": interstitial shown");
        onClosed(true);
    }
}
