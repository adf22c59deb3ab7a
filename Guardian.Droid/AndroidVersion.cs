using Android.App;
using Android.Content.PM;
using Guardian.Shared;
namespace Guardian.Droid
{
    public class AndroidVersion : IAppVersion
    {
        public int GetBuild()
        {
            var buildVersion = 0;

            var context = Android.App.Application.Context;
            var packageInfo = context.PackageManager.GetPackageInfo(
                context.PackageName, 0);
            buildVersion = packageInfo.VersionCode;

            return buildVersion;
        }

        public string GetVersion()
        {
            string version = string.Empty;

            var context = Android.App.Application.Context;
            var packageInfo = context.PackageManager.GetPackageInfo(
                context.PackageName, 0);
            version = packageInfo.VersionName;

            return version;
        }

        public string GetPackageName()
        {
            return Application.Context.PackageName;
        }
    }
}
