/*
 * Install steps; Usage is 0, so default(InstallStep) is Usage, while the member named Default has
 * the value 3.
 */
namespace Guardian.PCL.Enums
{
    public enum InstallStep
    {
        Usage,
        QrCode,
        Admin,
        Default,
        EnableAutoStart,
        AdditionalXiaomiPermissions,
        EnableAppearOnTop
    }
}
