namespace Guardian.Shared
{
    public enum SessionKey
    {
        Parent,
        GoneToParentApp,
        FirebaseDeviceId,
        NotificationToken,
        LastCheckApp
    }
}
