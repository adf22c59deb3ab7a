namespace Guardian.Shared
{
    public enum SessionKey
    {
        Parent,
        GoneToParentApp,
        FirebaseDeviceId,
        NotificationToken = FirebaseDeviceId, // NovaConta reads the token that AppFirebaseIdService stores as FirebaseDeviceId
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
