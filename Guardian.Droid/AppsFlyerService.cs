namespace Guardian.Droid
{
    public class AppsFlyerService
    {
    }
}
