namespace Guardian.Shared
{
    public interface IAppVersion
    {
        string GetVersion();
    }
}
