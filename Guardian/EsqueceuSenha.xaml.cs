/*
 * Forgotten-password page. It checks connectivity and the e-mail field, asks
 * ParentBusiness.SendNewPassword to send a new password, and maps the returned string to one of
 * three alerts. On success it replaces the whole app root with a fresh login navigation page.
 */
using Guardian.PCL.Business;
using Guardian.Resources;
using Guardian.Shared;
using System;
using Guardian.PCL.Models;
using Guardian.PCL.Enums;
using Xamarin.Forms;

namespace Guardian
{
    public partial class EsqueceuSenha : ContentPage
    {
        public EsqueceuSenha()
        {
            InitializeComponent();

            emailUsuario.Behaviors.Add(new ValidacaoEmail());

            btnSendPassword.Clicked += BtnSendPassword_Clicked;

            AnalyticsService.TrackPage(PageCategory.ForgotPassword);
        }
        private async void BtnSendPassword_Clicked(object sender, EventArgs e)
        {
            try
            {
                // When CheckNetThenShowToast returns false, the click ends here and this page
                // shows no alert of its own.
                if (!await SessionManager.CheckNetThenShowToast(true)) return;

                var eMail = emailUsuario.Text;

                // A red text color counts as invalid input, just like blank text.
                if (string.IsNullOrWhiteSpace(eMail) || emailUsuario.TextColor == Color.Red)
                {
                    await DisplayAlert(AppResources.AlertTitleAdvise, AppResources.ForgotPwdAlertUseValidEmail, AppResources.AlertBtnOk);
                    return;
                }

                eMail = eMail.Trim();

                //Send eMail
                var emailSendResult = await ParentBusiness.SendNewPassword(eMail);
                
                // Success means the service returned the trimmed address itself, compared with
                // exact, case-sensitive string equality. The EmailNotFound enum name is the one
                // recognized failure string, and anything else, null included, shows the generic
                // error.
                if (emailSendResult == eMail)
                {
                    await DisplayAlert(AppResources.AlertTitleGreat, AppResources.ForgotPwdAlertNewPwdSended, AppResources.AlertBtnOk);
                    // Assigning MainPage discards the current navigation stack, so back cannot
                    // return to this page.
                    App.Current.MainPage = new NavigationPage(new Login()) { BarTextColor = Color.White };
                }

                else if(emailSendResult == Errors.EmailNotFound.ToString())
                {
                    await DisplayAlert(AppResources.AlertTitleAdvise, AppResources.ForgotPwdAlertEmailNotFound, AppResources.AlertBtnOk);
                }

                else
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.ForgotPwdAlertEmailSentError, AppResources.AlertBtnOk);
                }

            }
            catch (Exception exception)
            {
                SessionManager.CheckNetThenLog(exception, $"{nameof(BtnSendPassword_Clicked)}", true);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception exception)
            {
                SessionManager.CheckNetThenLog(exception, $"{nameof(EsqueceuSenha)}.{nameof(OnBackButtonPressed)}", true);
                return false;
            }
        }
    }
}
