using Android;
using Android.Content; 
using Android.App;
using Guardian.Helpers;
using Guardian.PCL.Enums;

namespace Guardian.Droid
{
    public class CheckPermission : ICheckPermissions
    {  
        public bool PermissionGranted(PermissionType type)
        {
            return type switch
            {
                PermissionType.Location =>
                    Application.Context.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted,
                PermissionType.Camera =>
                    Application.Context.CheckSelfPermission(Manifest.Permission.Camera) ==
                    Android.Content.PM.Permission.Granted,
                PermissionType.Storage =>
                    Application.Context.CheckSelfPermission(Manifest.Permission.ReadExternalStorage) ==
                    Android.Content.PM.Permission.Granted &&
                    Application.Context.CheckSelfPermission(Manifest.Permission.WriteExternalStorage) ==
                    Android.Content.PM.Permission.Granted,
                _ => false,
            };
        }

        public void AskPermission()
        {
        }
    }
}
