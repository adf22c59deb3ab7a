using System;

using Xamarin.Auth;

using Android.App;
using Android.OS;

using Guardian.Helpers;

namespace Guardian.Droid
{
    [Activity(Label = "UrlSchemeInterceptor", NoHistory = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
        DataSchemes = new[] { "com.googleusercontent.apps.guardian-parental" },
        DataPath = "/oauth2redirect")]

    public class UrlSchemeInterceptor : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            try
            {
                // Convert Android.Net.Url to Uri
                var uri = new Uri(Intent.Data.ToString());

                // Load redirectUrl page
                var intent = new Android.Content.Intent(this, typeof(MainActivity));
                intent.PutExtra("GoTo", "YouTube");
                this.StartActivity(intent);

                // Send the Uri to the Authenticator
                OAuth2Helper.AuthenticationState.OnPageLoading(uri);

                Finish();
            }
            catch (Exception)
            {
                Finish();
            }
        }
    }
}
