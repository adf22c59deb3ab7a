using System.Diagnostics;

namespace Guardian.Shared
{
    public enum PageCategory
    {
        AppLock, AppsUsage, ConfigFilho, FirstInstall, ForgotPassword, LockApps, Login, LoginFacebook, LoginGoogle,
        Map, MyAccount, NewAccount, NewPassword, NewProfile, Payment, QrCode, TimeLimit
    }

    public enum EventCategory
    {
        AddedChild, AddedDevice, AddedTimeLimit, AlterPlanClicked, BlockAppsClicked, CancelClicked, Clicked, DailyReport,
        DoLater, ExcludedChild, ExcludedDevice, ExcludedTimeLimit, FavoritesAppsClicked, InstalledAppsClicked, Login,
        MonthlyReport, NewParent, NewPlan, Permissions, SecurityAppsClicked, Updated, UpdatedLockedApps, WeeklyReport
    }

    // Stands in for the analytics service, which can't be had here: nothing is sent, each page and event is only written to the Debug output
    public static class AnalyticsService
    {
        public static void TrackPage(PageCategory page) => Debug.WriteLine($"[analytics] page {page}");

        public static void TrackEvent(PageCategory page, EventCategory category) => TrackEvent(page, category.ToString());

        public static void TrackEvent(PageCategory page, string category) => Debug.WriteLine($"[analytics] {page} {category}");
    }
}
