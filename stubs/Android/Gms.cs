// Stand-in for Google Play services (Xamarin.GooglePlayServices.Auth/Base/Maps: Android.Gms.*) and Firebase
// (Xamarin.Firebase.Iid: Firebase.Iid). Google's sign-in screen returns the phone's account (setting
// GUARDIAN_GOOGLE_ACCOUNT, Device.cs), else a failed result; Firebase's token is made once and kept on the phone (Device.cs).
// The map keeps its markers; `item MAP N` taps marker N, which opens its info window (shown under the map's line).
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public string ErrorMessage { get; internal set; }
    }

    public static class Scopes
    {
        public const string Profile = "profile";
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object { }

    public class Scope : Java.Lang.Object
    {
        public Scope(string scopeUri) { }
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        public void Connect() { }

        public void Disconnect() { }

        public interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public class Builder
        {
            public Builder(Context context) { }

            public Builder AddConnectionCallbacks(IConnectionCallbacks listener) => this;
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) => this;
            public Builder AddApi(Api api, GoogleSignInOptions options) => this;
            public Builder AddScope(Scope scope) => this;
            public GoogleApiClient Build() => new GoogleApiClient();
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public interface IGoogleSignInApi
    {
        Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
    }

    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();

        public class Builder
        {
            public Builder(GoogleSignInOptions options) { }

            public Builder RequestEmail() => this;
            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        public bool IsSuccess => SignInAccount != null;
        public GoogleSignInAccount SignInAccount { get; internal set; }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        public string DisplayName { get; internal set; }
        public string Email { get; internal set; }
        public string Id { get; internal set; }
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        internal const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";

        public static readonly Common.Apis.Api GOOGLE_SIGN_IN_API = new Common.Apis.Api();
        public static readonly IGoogleSignInApi GoogleSignInApi = new SignInApi();

        // Google's sign-in screen: the phone's account ("Name <email>" or "email") signs in; none is a cancel
        internal static Result SignInScreen(out Intent data)
        {
            data = new Intent();
            var match = Regex.Match(AndroidDevice.GoogleAccount.Trim(), @"^(?:(.*?)\s*<)?([^<>\s]+@[^<>\s]+)>?$");
            if (!match.Success)
                return Result.Canceled;
            var email = match.Groups[2].Value;
            data.PutExtra("name", match.Groups[1].Value != "" ? match.Groups[1].Value : email.Split('@')[0]).PutExtra("email", email);
            return Result.Ok;
        }

        class SignInApi : IGoogleSignInApi
        {
            public Intent GetSignInIntent(GoogleApiClient client) => new Intent { Action = SignInAction };

            public GoogleSignInResult GetSignInResultFromIntent(Intent data)
            {
                if (data == null || !data.Extras.TryGetValue("email", out var email))
                    return new GoogleSignInResult();
                // a Google account id has 21 digits; this one comes from the e-mail, the same on every run
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()));
                var id = "1" + (new BigInteger(hash.AsSpan(0, 12), isUnsigned: true) % BigInteger.Pow(10, 20)).ToString("D20");
                var account = new GoogleSignInAccount { DisplayName = data.Extras["name"], Email = email, Id = id };
                return new GoogleSignInResult { SignInAccount = account };
            }
        }
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class GoogleMap : Java.Lang.Object
    {
        IInfoWindowAdapter adapter;
        internal readonly List<Marker> Markers = new List<Marker>();
        internal string InfoWindow; // the texts of the info window open, if one is

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => this.adapter = adapter;

        internal Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker { Position = options.Position, Title = options.Title, Snippet = options.Snippet };
            Markers.Add(marker);
            return marker;
        }

        internal void Clear()
        {
            Markers.Clear();
            InfoWindow = null;
        }

        // a tap on a marker opens its info window: the adapter's window, else its contents, else the marker's title and snippet
        internal void TapMarker(Marker marker)
        {
            var view = adapter?.GetInfoWindow(marker) ?? adapter?.GetInfoContents(marker);
            InfoWindow = string.Join(" | ", view?.Texts ?? new[] { marker.Title, marker.Snippet });
        }

        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }
    }

    public class MapView : View
    {
        readonly GoogleMap map = new GoogleMap();

        public void GetMapAsync(IOnMapReadyCallback callback) => AndroidDevice.Post(() => callback.OnMapReady(map));

        internal override string ScreenText => map.InfoWindow == null ? null : "\n[info window] " + map.InfoWindow;

        internal override bool ScreenCommand(string verb, string argument)
        {
            if (verb != "item" || !int.TryParse(argument, out var index) || index < 0 || index >= map.Markers.Count)
                return false;
            map.TapMarker(map.Markers[index]);
            return true;
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        internal readonly double Latitude, Longitude;

        public LatLng(double latitude, double longitude) => (Latitude, Longitude) = (latitude, longitude);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title, Snippet;

        public MarkerOptions SetPosition(LatLng latlng)
        {
            Position = latlng;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }
    }

    public class Marker : Java.Lang.Object
    {
        internal LatLng Position { get; set; }
        public string Title { get; internal set; }
        public string Snippet { get; internal set; }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token => AndroidDevice.FirebaseToken;
    }
}
