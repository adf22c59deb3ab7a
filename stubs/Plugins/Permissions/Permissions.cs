// Stand-in for Plugin.Permissions (its Android implementation) and the Plugin.CurrentActivity it relies on: a status is
// the device's CheckSelfPermission of the Android permissions behind it; a request goes through the current activity's
// RequestPermissions and completes when MainActivity forwards OnRequestPermissionsResult to PermissionsImplementation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;
using AndroidPermission = Android.Content.PM.Permission;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; set; }

        public void Init(Activity activity, Android.OS.Bundle bundle) => Activity = activity;
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Location,
        Photos,
        Storage,
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        const int PermissionCode = 25;
        TaskCompletionSource<Dictionary<string, AndroidPermission>> pending;

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        static string[] Names(Permission permission) => permission switch
        {
            Permission.Location => new[] { Manifest.Permission.AccessFineLocation },
            Permission.Camera => new[] { Manifest.Permission.Camera },
            Permission.Storage => new[] { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage },
            _ => new[] { Manifest.Permission.ReadExternalStorage }, // Photos
        };

        static PermissionStatus Status(Permission permission, Func<string, AndroidPermission> answer) =>
            Names(permission).All(name => answer(name) == AndroidPermission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;

        static AndroidPermission Check(string name) => Application.Context.CheckSelfPermission(name);

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission, Check));

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var asked = permissions.Where(p => Status(p, Check) != PermissionStatus.Granted).SelectMany(Names).Distinct().ToArray();
            var answers = new Dictionary<string, AndroidPermission>();
            if (asked.Length > 0)
            {
                var activity = CrossCurrentActivity.Current.Activity
                    ?? throw new InvalidOperationException("No current activity: MainActivity.OnCreate calls CrossCurrentActivity.Current.Init");
                pending = new TaskCompletionSource<Dictionary<string, AndroidPermission>>(TaskCreationOptions.RunContinuationsAsynchronously);
                activity.RequestPermissions(asked, PermissionCode);
                answers = await pending.Task;
            }
            return permissions.Distinct().ToDictionary(p => p, p => Status(p, name => answers.TryGetValue(name, out var a) ? a : Check(name)));
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, AndroidPermission[] grantResults)
        {
            if (requestCode == PermissionCode)
                pending?.TrySetResult(permissions.Zip(grantResults).ToDictionary(p => p.First, p => p.Second));
        }
    }
}
