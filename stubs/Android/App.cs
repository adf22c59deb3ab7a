// Stand-in for Mono.Android's Java.Lang, Android.App, Android.Content(.PM/.Res), Android.OS, Android.Net, Android.Runtime,
// Android.Telephony and Android.Manifest: contexts, activities, intents, the package manager and permissions.
// What the device answers (manifest values, permission state, settings) comes from Device.cs.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Java.Lang
{
    public class Object { }
}

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q; // the device runs Android 10
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        internal Uri(string text) => this.text = text;

        public override string ToString() => text;
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum LaunchMode { Multiple, SingleTop, SingleTask }

    public enum PackageInfoFlags { }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => packageName != AndroidDevice.PackageName
            ? throw new ArgumentException("NameNotFoundException: " + packageName)
            : new PackageInfo { VersionCode = int.Parse(AndroidDevice.ManifestValue("versionCode")), VersionName = AndroidDevice.ManifestValue("versionName") };
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object { }

    public class ColorStateList : Java.Lang.Object
    {
        Graphics.Color color;

        public static ColorStateList ValueOf(Graphics.Color color) => new ColorStateList { color = color };

        public override string ToString() => color.ToString();
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string TelephonyService = "phone";

        public virtual Context ApplicationContext => App.Application.Context;
        public PackageManager PackageManager { get; } = new PackageManager();
        public string PackageName => AndroidDevice.PackageName;

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => new Views.LayoutInflater(),
            TelephonyService => new Telephony.TelephonyManager(),
            _ => null,
        };

        public Permission CheckSelfPermission(string permission) => AndroidDevice.Check(permission);

        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    // the files a content URI names (the gallery answers file:// URIs)
    public class ContentResolver : Java.Lang.Object
    {
        public System.IO.Stream OpenInputStream(Net.Uri uri) => System.IO.File.OpenRead(new System.Uri(uri.ToString()).LocalPath);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        internal string Action;
        internal Type Component;
        internal readonly Dictionary<string, string> Extras = new Dictionary<string, string>();

        internal string MimeType;
        internal Intent Target;

        public Intent() { }

        public Intent SetType(string type)
        {
            MimeType = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) => new Intent { Action = ActionChooser, Target = target };

        public Intent(Context packageContext, Type type) => Component = type;

        public Net.Uri Data { get; internal set; }

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var value) ? value : null;

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }
    }
}

namespace Android.App
{
    public class Application : Context
    {
        static Application app;

        public static Context Context => app ??= new Application();
        public override Context ApplicationContext => this;
    }

    public abstract class Service : Context { }

    public enum Result { Canceled = 0, Ok = -1 }

    // Android's own entry to an activity: the phone host starts the app's launcher activity with it (a fresh start)
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => AndroidDevice.Boot(activity, icicle);
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        internal void Create(Bundle bundle) => OnCreate(bundle);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal void NewIntent(Intent intent) => OnNewIntent(intent);

        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void RequestPermissions(string[] permissions, int requestCode) => AndroidDevice.RequestPermissions(this, permissions, requestCode);

        public void StartActivity(Intent intent) => AndroidDevice.Start(intent);

        // the Google sign-in intent opens Google's sign-in screen (Gms.cs), an image GET_CONTENT the gallery (Device.cs), whose
        // results come back here; others start their activity
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action == Gms.Auth.Api.Auth.SignInAction)
                AndroidDevice.Post(() => OnActivityResult(requestCode, Gms.Auth.Api.Auth.SignInScreen(out var data), data));
            else if ((intent.Target ?? intent).Action == Intent.ActionGetContent && (intent.Target ?? intent).MimeType?.StartsWith("image/") == true)
                AndroidDevice.PickImage(uri => OnActivityResult(requestCode, uri == null ? Result.Canceled : Result.Ok, uri == null ? null : new Intent { Data = uri }));
            else
                StartActivity(intent);
        }

        public void Finish() => AndroidDevice.Activities.Remove(this);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }

        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public string Line1Number => AndroidDevice.PhoneNumber;
    }
}
