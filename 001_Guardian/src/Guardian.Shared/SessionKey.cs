namespace Guardian.Shared
{
    public enum SessionKey
    {
        Parent,
        GoneToParentApp,
        FirebaseDeviceId,
        NotificationToken,
        LastCheckApp,
        CameraAskAgain,
        IsAlreadyCreatedDefaultTimeLimits,
        AppUsageWeekChart,
        ConfigurateYoutube,
        YoutubeAccessModel,
        YoutubeListModel,
        PlanControls
    }
}
