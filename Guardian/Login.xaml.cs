/*
 * Runs the sign-in page, offering email and password login plus Facebook, Google and Apple
 * sign-in, and sends a validated parent to the start page. The constructor queues page setup on
 * the main thread, and that setup clears the session and wires every button to its handler. The
 * password entry's Completed event and the login button both go through InitiateLogin, which
 * checks the inputs and then calls ValidateLogin in a retry loop. ValidateLogin stores the
 * server's answer in _parentModel, and PerformLogin later reads it, so the two must run in that
 * order. Each handler catches its own exceptions and passes them to SessionManager.CheckNetThenLog
 * with a tag naming the method.
 */
using System;
using System.Threading.Tasks;
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.Resources;
using Newtonsoft.Json.Linq;
using Plugin.FacebookClient;
using Plugin.FacebookClient.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guardian.PCL.Enums;
using Guardian.Shared;
using Guardian.PCL.Models;

namespace Guardian
{
    public partial class Login : ContentPage
    {
        /// <summary>
        /// Page-level navigator shared by every login path; its RedirectToStartPage receives
        /// whichever ParentModel a path validated.
        /// </summary>
        private readonly Navigation _navigation = new Navigation();
        /// <summary>
        /// Starts as an empty model whose Email pre-fills the entry in LoadPage. ValidateLogin
        /// replaces it with each server response, and PerformLogin navigates with that response.
        /// </summary>
        private ParentModel _parentModel = new ParentModel ( );

        public Login ()
        {
            InitializeComponent ();
            // Setup is queued rather than run inline, so the handlers are wired after the
            // constructor has returned.
            Device.BeginInvokeOnMainThread ( LoadPage);
            AnalyticsService.TrackPage(PageCategory.Login);
        }

        private void LoadPage ( )
        {
            try
            {
                // Clears any previous session before the page is used, so a user returning to this
                // page starts signed out.
                SessionManager.CleanSession();
                NavigationPage.SetHasNavigationBar(this, false);
                emailUsuario.Text = _parentModel.Email;
                emailUsuario.Behaviors.Add ( new ValidacaoEmail() );
                btnForgotPwd.Clicked += EsqueceuSenha_Clicked;
                btnCadastro.Clicked += NovaConta_Clicked;
                btnLogin.Clicked += Login_Clicked;
                btnFacebook.Clicked += Login_Facebook_Clicked;
                senhaUsuario.Completed += SenhaUsuario_Completed;

                // Google sign-in is shown only on Android, but its Clicked handler is attached on
                // every platform.
                btnGoogle.IsVisible = Device.RuntimePlatform == "Android";
                btnGoogle.Clicked += Login_Google_Clicked;

                // Apple sign-in appears only on iOS when the platform service reports it is
                // available. The && keeps the service from being queried on other platforms.
                btnApple.IsVisible = Device.RuntimePlatform == "iOS" && DependencyService.Get<IAppleSignIn>().IsAvailable;
                btnApple.Clicked += BtnApple_Clicked;
                
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.LoadPage");
            }
        }

        private async void SenhaUsuario_Completed ( object sender, EventArgs e )
        {
            // Pressing Completed on the password entry follows the same path as the login button.
            await InitiateLogin();
        }
        private async void NovaConta_Clicked( object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new NovaConta(null));
                Guardian.Shared.AnalyticsService.TrackEvent(PageCategory.NewAccount, EventCategory.Clicked);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.NovaConta_Clicked");
            }
        }

        private async void EsqueceuSenha_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new EsqueceuSenha());
                Guardian.Shared.AnalyticsService.TrackEvent(PageCategory.ForgotPassword, EventCategory.Clicked);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.EsqueceuSenha_Clicked");
            }
        }

        private async void Login_Google_Clicked(object sender, EventArgs e)
        {
            try
            {
                // CheckNetThenShowToast returns false when the handler should stop, and no
                // tracking event is sent in that case.
                if (!await SessionManager.CheckNetThenShowToast())
                    return;
                // The platform Google service only starts the flow here, and this page does not
                // wait for or read its result.
                Xamarin.Forms.DependencyService.Get<ILoginGoogle>().Login();
                Guardian.Shared.AnalyticsService.TrackEvent(PageCategory.LoginGoogle, EventCategory.Clicked);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.Login_Google_Clicked");
            }
        }

        private async void BtnApple_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Each exit path below hides the loading overlay again, including the catch block.
                Loading.IsVisible = true;
                if (!await SessionManager.CheckNetThenShowToast())
                {
                    Loading.IsVisible = false;
                    return;
                }

                // A null result means Apple gave no user, so an Apple-specific refusal message is
                // shown.
                var parentModel = await DependencyService.Get<IAppleSignIn>().SignInAsync();
                if(parentModel == null)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.LoginApple, AppResources.AcessNegationApple, AppResources.AlertBtnOk);
                    Loading.IsVisible = false;
                    return;
                }
                // With an email the user is validated as a social login. Without one, validation
                // uses only the identifier the Apple service placed in FacebookId.
                var newParentModel = !string.IsNullOrWhiteSpace(parentModel?.Email)? await SessionManager.ValidateSocialLoginAndLogAccess(parentModel)
                                                                                   : await LoginBusiness.ValidadeAppleLoginAndLogAccess(parentModel?.FacebookId);
                if (newParentModel == null)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.LoginApple, AppResources.AcessNegationApple2, AppResources.AlertBtnOk);
                    Loading.IsVisible = false;
                    return;
                }
                _navigation.RedirectToStartPage(newParentModel);
                Loading.IsVisible = false;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.BtnApple_Clicked");
                Loading.IsVisible = false;
            }
        }

        private async void Login_Facebook_Clicked( object sender, EventArgs e)
        {
            try
            {
                if(!await SessionManager.CheckNetThenShowToast())
                return;
                // The tracking event below runs once LoginFacebookAsync returns, whatever the
                // outcome, because that method handles its own failures.
                await LoginFacebookAsync();
                AnalyticsService.TrackEvent(PageCategory.LoginFacebook, EventCategory.Clicked);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.Login_Facebook_Clicked");
            }
        }

        private async Task LoginFacebookAsync()
        {
            try
            {   var permissions = new string[] { "email", "public_profile" };
                var facebookResponse = await CrossFacebookClient.Current.LoginAsync(permissions);
                if(facebookResponse == null)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.LoginFace, AppResources.AcessNegationFace,AppResources.AlertBtnOk);
                    return;
                }
                // Only Completed continues to profile loading. Canceled and Error show the
                // provider's message, and Unauthorized returns with nothing shown.
                switch (facebookResponse.Status)
                {
                    case FacebookActionStatus.Completed:

                        var facebookProfile = await CrossFacebookClient.Current.RequestUserDataAsync( new string[] { "id","name", "email", "picture", "cover","friends" },new string[0]);
                        if(facebookProfile == null)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.LoginFace, AppResources.AcessNegationFace,AppResources.AlertBtnOk);
                            return;
                        }
                        // The profile data arrives as JSON text, and id, name and email are read
                        // by key. If a key is absent, the indexer yields null and ToString throws,
                        // which ends in the catch block's generic Facebook alert.
                        var parentData = JObject.Parse(facebookProfile.Data);
                            var newParentModel = await SessionManager.ValidateSocialLoginAndLogAccess(
                                new ParentModel
                                {
                                    FacebookId = parentData[ "id" ].ToString(),
                                    Name = parentData[ "name" ].ToString(),
                                    Email = parentData[ "email" ].ToString()

                                });
                        if(newParentModel == null)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.LoginFace, AppResources.AcessNegationFace,AppResources.AlertBtnOk);
                            return;
                        }
                        
                            _navigation.RedirectToStartPage(newParentModel);

                        AnalyticsService.TrackEvent(PageCategory.LoginFacebook, EventCategory.Login);

                        break;
                    case FacebookActionStatus.Canceled:
                        await Application.Current.MainPage.DisplayAlert(AppResources.AcessNegationFace, facebookResponse.Message, AppResources.AlertBtnOk);
                        break;
                    case FacebookActionStatus.Unauthorized:
                        break;
                    case FacebookActionStatus.Error:
                        await Application.Current.MainPage.DisplayAlert(AppResources.FaceReturnErro, facebookResponse.Message, AppResources.AlertBtnOk);
                        break;
                }
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.LoginFace, AppResources.AcessNegationFace, AppResources.AlertBtnOk);
            }
        }

        private async Task InitiateLogin()
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                var email = emailUsuario.Text;
                var senha = senhaUsuario.Text;
                
                // The email behavior added in LoadPage colours the entry red for an invalid
                // address, so the text colour is the validity check here.
                if(String.IsNullOrWhiteSpace(email) || emailUsuario.TextColor == Color.Red)
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.EmailisValid, AppResources.AlertBtnOk);
                }
                else if(String.IsNullOrWhiteSpace(senha) || senha.Length < 4)
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.PasswordisValid, AppResources.AlertBtnOk);
                }
                else
                {
                    // Waits two seconds before the first attempt.
                    await Task.Delay(2000);
                    // The address is trimmed and lower-cased before it is sent; the password is
                    // sent unchanged.
                    email = email.Trim().ToLower();
                    var hasError = await ValidateLogin(email,senha);
                    int i = 0;
                    // After the first call, the loop allows four more attempts with i = 0, 1, 2
                    // and 3, so up to five calls in all. It stops early when ValidateLogin returns
                    // false, which happens on success, on rejected credentials or on an exception.
                    while(hasError && i <= 3)
                    {
                        hasError = await ValidateLogin(email,senha);
                        i++;
                    }
                    // The generic login error appears only if the fifth attempt still reported
                    // IsError.
                    if(hasError)
                    {
                        await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.LoginErro, AppResources.AlertBtnOk);

                    }
                }
                Loading.IsVisible = false;
                email = null;
                senha = null;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.Login_Clicked");
            }
        }

        private async void Login_Clicked(object sender, EventArgs e)
        {
            try
            {
                await InitiateLogin();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.Login_Clicked");
            }
        }

        /// <summary>
        /// Returns true only when the response carries an email and has IsError set, which tells
        /// the caller to retry. A blank or missing email shows an invalid-credentials alert and
        /// returns false, a clean response logs the user in, and an exception also returns false.
        /// </summary>
        private async Task<bool> ValidateLogin(string email, string senha)
        {
            bool boolContinue = false;
            try
            {
                // Platform is sent with the credentials so the server knows which device type is
                // signing in.
                _parentModel = await LoginBusiness.ValidateAndLogAccess(new ParentModel { Email = email, Password = senha, Platform = Device.RuntimePlatform });

                if (string.IsNullOrWhiteSpace(_parentModel?.Email))
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.LoginPasswordInvalid, AppResources.AlertBtnOk);
                    Loading.IsVisible = false;
                }
                else if (_parentModel.IsError)
                {
                    boolContinue = true;
                }
                else
                {
                    // PerformLogin reads the _parentModel just assigned above, so it must run
                    // after that assignment.
                    PerformLogin();
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.ValidateLogin");
            }
            return boolContinue;
        }

        private void PerformLogin()
        {
            try
            {
                Loading.IsVisible = false;
                _navigation.RedirectToStartPage(_parentModel);
                AnalyticsService.TrackEvent(PageCategory.Login, EventCategory.Login);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.PerformLogin");
            }
        }
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The base behavior is kept. If it throws, the exception is logged and false is
                // returned.
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "Login.OnBackButtonPressed");
                return false;
            }
        }
    }
}
