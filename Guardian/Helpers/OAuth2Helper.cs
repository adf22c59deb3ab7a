/*
 * Builds a Xamarin.Auth OAuth2 authenticator from YoutubeAuthConfig and keeps the most recent one
 * in a static property.
 */
using Xamarin.Auth;

namespace Guardian.Helpers
{
public class OAuth2Helper
{
	public static OAuth2Authenticator AuthenticationState { get; private set; }

	public static OAuth2Authenticator CreateAuth()
	{
		var clientId = YoutubeAuthConfig.ClientId;
		var scope = YoutubeAuthConfig.Scope;
		var authorizeUrl = YoutubeAuthConfig.AuthorizeUrl;
		var redirectUrl = YoutubeAuthConfig.RedirectUrl;
        var isUsingNativeUI = YoutubeAuthConfig.IsUsingNativeUI;

        // The authenticator is given no client secret and no username callback.
        var auth = new OAuth2Authenticator(
            clientId,
            null,
            scope,
            authorizeUrl,
            redirectUrl,
            YoutubeAuthConfig.AcessTokenUrl, null, isUsingNativeUI);

		auth.AllowCancel = true;
		auth.ShowErrors = false;
        auth.ClearCookiesBeforeLogin = true;

        // Each call replaces the previously stored authenticator.
        AuthenticationState = auth;
        return auth;
    }
}
}
