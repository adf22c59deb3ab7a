using System;
using Guardian.PCL.Business;

namespace Guardian.Helpers
{
    // Google's OAuth settings for linking the parent's YouTube account; the GUARDIAN_API_URL setting points them at this machine
    public static class YoutubeAuthConfig
    {
        public static string ClientId => "guardian-parental.apps.googleusercontent.com";
        public static string Scope => "https://www.googleapis.com/auth/youtube.readonly";
        public static Uri AuthorizeUrl => new Uri(BaseBusiness.ApiUrl, "oauth/authorize");
        public static Uri AcessTokenUrl => new Uri(BaseBusiness.ApiUrl, "oauth/token");
        public static Uri RedirectUrl => new Uri("com.googleusercontent.apps.guardian-parental:/oauth2redirect");
        public static bool IsUsingNativeUI => true;
    }
}
