/*
 * Two failure cases for email handling; EmailNotFound is 0, so it is the default value.
 */
namespace Guardian.PCL.Enums
{
    public enum Errors
    {
        EmailNotFound,
        EmailNotSended
    }
}
