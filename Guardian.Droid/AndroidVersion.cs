using Android.App;
using Android.Content.PM;
using Guardian.Shared;
namespace Guardian.Droid
{
    public class AndroidVersion : IAppVersion
    {
        public int GetBuild()
        {
            var context = Android.App.Application.Context;
            var packageInfo = context.PackageManager.GetPackageInfo(
                context.PackageName, 0);
            return packageInfo.VersionCode;
        }

        public string GetVersion()
        {
            var context = Android.App.Application.Context;
            var packageInfo = context.PackageManager.GetPackageInfo(
                context.PackageName, 0);
            return packageInfo.VersionName;
        }

        public string GetPackageName()
        {
            return Application.Context.PackageName;
        }
    }
}
