// Stands in for Xamarin.Auth (the real library can't be had here): the OAuth 2.0 authorization-code flow.
// The presenter opens the authorize page in the browser (a line on the console screen); the redirect that
// comes back to the app (OnPageLoading) has its code exchanged at the access-token URL, and the token
// server's answer becomes the Account of the Completed event.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Auth
{
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class Account
    {
        internal Account(Dictionary<string, string> properties) => Properties = properties;

        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;

        public bool IsAuthenticated => Account != null;
        public Account Account { get; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        readonly string message;

        internal AuthenticatorErrorEventArgs(string message) => this.message = message;

        public override string ToString() => message;
    }

    public abstract class Authenticator
    {
        public bool AllowCancel { get; set; }
        public bool ShowErrors { get; set; }
        public bool ClearCookiesBeforeLogin { get; set; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal abstract Uri InitialUrl();

        public void OnCancelled() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));

        protected void OnSucceeded(Dictionary<string, string> properties) =>
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(new Account(properties)));

        protected void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
    }

    public class OAuth2Authenticator : Authenticator
    {
        static readonly HttpClient http = new HttpClient();

        readonly string clientId, clientSecret, scope, requestState = Guid.NewGuid().ToString("N");
        readonly Uri authorizeUrl, redirectUrl, accessTokenUrl;

        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            (this.clientId, this.clientSecret, this.scope) = (clientId, clientSecret, scope);
            (this.authorizeUrl, this.redirectUrl, this.accessTokenUrl) = (authorizeUrl, redirectUrl, accessTokenUrl);
        }

        internal override Uri InitialUrl() => new Uri(authorizeUrl.AbsoluteUri
            + "?client_id=" + Uri.EscapeDataString(clientId)
            + "&redirect_uri=" + Uri.EscapeDataString(redirectUrl.AbsoluteUri)
            + "&response_type=code"
            + "&scope=" + Uri.EscapeDataString(scope ?? "")
            + "&state=" + requestState);

        // The page the browser was sent to; only the redirect back to the app is acted on.
        public async void OnPageLoading(Uri url)
        {
            if (!string.Equals(url.GetLeftPart(UriPartial.Path), redirectUrl.GetLeftPart(UriPartial.Path), StringComparison.OrdinalIgnoreCase))
                return;
            var values = Decode(url.Query).Concat(Decode(url.Fragment)).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value);
            if (values.TryGetValue("state", out var state) && state != requestState)
                OnError("Invalid state from server. Possible forgery!");
            else if (values.TryGetValue("error", out var error))
                OnError(values.GetValueOrDefault("error_description") ?? error);
            else if (values.TryGetValue("code", out var code))
            {
                Dictionary<string, string> tokens;
                try { tokens = await RequestAccessTokenAsync(code); }
                catch (Exception ex) { OnError(ex.Message); return; }
                OnSucceeded(tokens);
            }
        }

        async Task<Dictionary<string, string>> RequestAccessTokenAsync(string code)
        {
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code", ["code"] = code,
                ["redirect_uri"] = redirectUrl.AbsoluteUri, ["client_id"] = clientId,
            };
            if (!string.IsNullOrEmpty(clientSecret))
                form["client_secret"] = clientSecret;
            using var response = await http.PostAsync(accessTokenUrl, new FormUrlEncodedContent(form));
            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            var data = json.RootElement.EnumerateObject().ToDictionary(p => p.Name,
                p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
            if (data.TryGetValue("error", out var error))
                throw new Exception(data.GetValueOrDefault("error_description") ?? error);
            if (!data.ContainsKey("access_token"))
                throw new Exception("Expected access_token in access token response, but did not receive one.");
            return data;
        }

        static IEnumerable<KeyValuePair<string, string>> Decode(string part) =>
            part.TrimStart('?', '#').Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).Select(kv =>
                KeyValuePair.Create(Unescape(kv[0]), kv.Length > 1 ? Unescape(kv[1]) : ""));

        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public void Login(Authenticator authenticator) => ConsoleScreen.Print($"[browser] {authenticator.InitialUrl().AbsoluteUri}");
    }
}
