namespace Guardian.Shared
{
    public interface ILoginGoogle
    {
        void Login();
    }
}
