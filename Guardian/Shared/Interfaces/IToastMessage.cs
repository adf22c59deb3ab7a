namespace Guardian.Shared
{
    public interface IToastMessage
    {
        void longAlert(string message);
        void shortAlert(string message);
    }
}
