using System;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Guardian.PCL.Models;
using Guardian.Shared;
using Xamarin.Forms;
using Guardian.Helpers;

namespace Guardian.Droid
{
    public class GoogleManager : Java.Lang.Object, ILoginGoogle, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
    {
        private static GoogleApiClient _googleApiClient { get; set; }
        public static GoogleManager Instance { get; private set; }

        private readonly SessionManager _session = new SessionManager();

        private readonly Navigation _navigation = new Navigation();
        public GoogleManager()
        {
            Instance = this;
            var signInOptions = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                        .RequestEmail()
                        .Build();

            _googleApiClient = new GoogleApiClient.Builder(((MainActivity)Forms.Context).ApplicationContext)
                                                    .AddConnectionCallbacks(this)
                                                    .AddOnConnectionFailedListener(this)
                                                    .AddApi(Auth.GOOGLE_SIGN_IN_API, signInOptions)
                                                    .AddScope(new Android.Gms.Common.Apis.Scope(Scopes.Profile))
                                                    .Build();
        }

        public async void OnAuthCompleted(GoogleSignInResult result)
        {
            if (result.IsSuccess)
            {
                // Login OK
                var acct = result.SignInAccount;
                var name = acct.DisplayName;
                var email = acct.Email;
                var userId = acct.Id;

                var parent = new ParentModel
                {
                    FacebookId = userId,
                    Name = name,
                    Email = email
                };

                ParentModel resultSession = await SessionManager.ValidateSocialLoginAndLogAccess(parent);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _navigation.RedirectToStartPage(resultSession, false, true, false);
                });
            }
            else
            {
                // Login Falhou
                Android.Widget.Toast.MakeText(Application.Context, "Houve um problema na autenticação.", Android.Widget.ToastLength.Long).Show();
            }


        }

        public void Login()
        {
            Intent signInIntent = Auth.GoogleSignInApi.GetSignInIntent(_googleApiClient);
            ((MainActivity)Forms.Context).StartActivityForResult(signInIntent, 1); // MY_REQUEST_CODE_SIGN_IN
            _googleApiClient.Connect();
        }

        public void Logout()
        {
            _googleApiClient.Disconnect();
        }

        public void OnConnected(Bundle connectionHint) { }

        public void OnConnectionFailed(ConnectionResult result)
        {
            Android.Widget.Toast.MakeText(Application.Context, result.ErrorMessage == null ? "" : result.ErrorMessage, Android.Widget.ToastLength.Long).Show();
        }

        public void OnConnectionSuspended(int cause)
        {
            Android.Widget.Toast.MakeText(Application.Context, "Cancelado", Android.Widget.ToastLength.Long).Show();
        }
    }
}
