namespace Guardian.Shared
{
    // The iOS head's push token (NovaConta's iOS path); the Android head registers no implementation
    public interface IGetiOSNotificationToken
    {
        string iOSNotificationToken();
    }
}
