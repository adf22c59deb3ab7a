using System.Diagnostics;

namespace Guardian.Shared
{
    public enum AppsFlyerEvent
    {
        NewChild, NewParent, NewPlan
    }

    // There is no AppsFlyer service here: the events go to the device log
    public static class AppsFlyerService
    {
        public static void TrackEvent(AppsFlyerEvent appsFlyerEvent) => Debug.WriteLine($"[appsflyer] {appsFlyerEvent}");
    }
}
