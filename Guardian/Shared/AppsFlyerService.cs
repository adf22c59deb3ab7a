using System.Diagnostics;

namespace Guardian.Shared
{
    public enum AppsFlyerEvent
    {
        NewChild, NewParent, NewPlan
    }

    // Stands in for the AppsFlyer service, which can't be had here: nothing is sent, each event is only written to the Debug output
    public static class AppsFlyerService
    {
        public static void TrackEvent(AppsFlyerEvent appsFlyerEvent) => Debug.WriteLine($"[appsflyer] {appsFlyerEvent}");
    }
}
