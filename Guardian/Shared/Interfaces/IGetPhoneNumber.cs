namespace Guardian.Shared.Interfaces
{
    public interface IGetPhoneNumber
    {
        string GetPhoneNumber();
    }
}
