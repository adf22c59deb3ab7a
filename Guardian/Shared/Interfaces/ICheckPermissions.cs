using Guardian.PCL.Enums;

namespace Guardian.Helpers
{
    public interface ICheckPermissions
    {
        bool PermissionGranted(PermissionType type);
    }
}
