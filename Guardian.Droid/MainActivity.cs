using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api;
using Android.OS;
using Android.Telephony;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(Guardian.Droid.ToastAndroid))]
[assembly: Dependency(typeof(Guardian.Droid.AndroidVersion))]
[assembly: Dependency(typeof(Guardian.Droid.GoogleManager))]
[assembly: Dependency(typeof(Guardian.Droid.CheckPermission))]
[assembly: Dependency(typeof(Guardian.Droid.PlatformMethods))]
[assembly: Dependency(typeof(Guardian.Droid.PicturePickerImplementation))]
[assembly: ExportRenderer(typeof(Guardian.Helpers.CustomMap), typeof(Guardian.Droid.CustomRenderers.CustomMapRender))]
[assembly: ExportRenderer(typeof(Guardian.CustomRenderers.CustomSlider), typeof(Guardian.Droid.CustomRenderers.CustomSlider))]

namespace Guardian.Droid
{
    [Activity(Label = "Guardian", MainLauncher = true, LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public const int PickImageId = 1000;

        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            CrossCurrentActivity.Current.Init(this, bundle);
            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }

        // UrlSchemeInterceptor's redirect (GoTo=YouTube): once the linking completes, the app opens again on the child's YouTube page
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.GetStringExtra("GoTo") == "YouTube" && Guardian.Helpers.OAuth2Helper.AuthenticationState != null
                && Xamarin.Forms.Application.Current.MainPage is NavigationPage nav && nav.CurrentPage is YouTube page)
                Guardian.Helpers.OAuth2Helper.AuthenticationState.Completed += (s, e) =>
                {
                    if (!e.IsAuthenticated) return;
                    LoadApplication(new App());
                    (Xamarin.Forms.Application.Current.MainPage as NavigationPage)?.Navigation.PushAsync(new YouTube(page._childId));
                };
        }

        public string GetPhoneNumber()
        {
            var telephony = (TelephonyManager)GetSystemService(TelephonyService);
            return telephony?.Line1Number ?? "";
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == 1) // MY_REQUEST_CODE_SIGN_IN (GoogleManager.Login)
                GoogleManager.Instance.OnAuthCompleted(Auth.GoogleSignInApi.GetSignInResultFromIntent(data));
            else if (requestCode == PickImageId)
                PickImageTaskCompletionSource?.TrySetResult(resultCode == Result.Ok && data != null ? ContentResolver.OpenInputStream(data.Data) : null);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
