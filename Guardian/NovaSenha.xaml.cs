/*
 * Xamarin.Forms page where the signed-in parent sets a new password. The constructor loads the
 * parent from the session, and a forced change hides the current-password field. Typing in the
 * new-password field refreshes a live warning label. The confirm button checks connectivity, then
 * runs ValidateForm, then writes the new password through CryptData.Crypt and clears the
 * forced-change flag before saving via ParentBusiness. After the save it replaces the main page
 * with NewHome whether or not the save succeeded.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guardian.PCL.Models;
using Guardian.Shared;
using Application = Xamarin.Forms.Application;
using System.Security.Cryptography;

namespace Guardian
{
    public partial class NovaSenha : ContentPage
    {
        /// <summary>
        /// Set once in LoadPage and shared by the other steps: ValidateForm reads its stored
        /// Password, and the confirm handler changes it and saves it.
        /// </summary>
        private ParentModel _parentModel;

        public NovaSenha()
        {
            InitializeComponent();

            novaSenha.TextChanged += NovaSenha_OnTextChanged;
            btnConfirmar.Clicked += BtnConfirmarOnClicked;
            LoadPage();
        }

        private void LoadPage()
        {
            try
            {
                _parentModel = SessionManager.GetParentFromSession();

                // Hiding senhaAtual turns off both the required-field check and the
                // current-password check in ValidateForm, because both test IsVisible.
                if (_parentModel.MustChangePwd)
                {
                    DependencyService.Get<IToastMessage>().longAlert(Resources.AppResources.NewPwdToastCreateNewPwd);
                    senhaAtual.IsVisible = false;
                }

                AnalyticsService.TrackPage(PageCategory.NewPassword);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NovaSenha.LoadPage", true);
            }
        }

        private async void BtnConfirmarOnClicked(object sender, EventArgs e)
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast(true))
                    return;

                if (!await ValidateForm())
                    return;

                // Password is replaced only after validation, since ValidateForm compares against
                // the old stored value.
                _parentModel.Password = CryptData.Crypt(novaSenha.Text);
                _parentModel.MustChangePwd = false;

                _parentModel.Platform = Device.RuntimePlatform;

                var response = await ParentBusiness.Save(_parentModel);
                // A non-blank response counts as success, and only then is the session updated.
                // Both branches still navigate to NewHome.
                if (!string.IsNullOrWhiteSpace(response))
                {
                    SessionManager.UpdateParentInSession(_parentModel, true);
                    await DisplayAlert(Resources.AppResources.AlertTitleGreat, Resources.AppResources.NewPwdAltered, Resources.AppResources.AlertBtnOk);
                    Application.Current.MainPage = new NavigationPage(new NewHome());
                }
                else
                {
                    await DisplayAlert(Resources.AppResources.AlertTitleErrorOops, Resources.AppResources.NewPwdAlteredError, Resources.AppResources.AlertBtnOk);
                    Application.Current.MainPage = new NavigationPage(new NewHome());
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NovaSenha.BtnConfirmarOnClicked", true);
            }
        }

        private async Task<bool> ValidateForm()
        {
            try
            {
                var warnings = new System.Text.StringBuilder();

                // && binds tighter than ||, so the current password is required only while its
                // field is visible, and the other two fields are always required. If any required
                // field is blank, only the fill-all warning is added and every other rule is
                // skipped.
                if (senhaAtual.IsVisible && string.IsNullOrWhiteSpace(senhaAtual.Text) ||
                    string.IsNullOrWhiteSpace(novaSenha.Text) ||
                    string.IsNullOrWhiteSpace(confirmarSenha.Text))
                    warnings.AppendLine(Resources.AppResources.QrCodeInvalidToastFillAll);
                else
                {
                    // For example, "abc12" has 5 characters and gets the length warning. "abc123"
                    // passes the length rule and both regex checks.
                    if (novaSenha.Text.Length < 6)
                        warnings.AppendLine(Resources.AppResources.NewPwdMustHave6chars);

                    var hasAlpha = Regex.Match(novaSenha.Text, "[a-zA-Z]").Success;
                    var hasNum = Regex.Match(novaSenha.Text, "[0-9]").Success;
                    if (!hasAlpha || !hasNum)
                        warnings.AppendLine(Resources.AppResources.NewPwdMustHaveLettersAndNumbers);

                    // The first check is plain equality with the stored value. When the field is
                    // hidden, the check passes outright.
                    var isPwdOk = !senhaAtual.IsVisible || _parentModel.Password == senhaAtual.Text;

                    // Novo sistema de senhas é utilizado na hora de alterar a senha, aqui a senha é checada nos dois sistemas
                    try
                    {
                        if (!isPwdOk)
                        {
                            isPwdOk = true;

                            // The stored value is read as Base64 of a 16-byte salt followed by a
                            // 20-byte hash, 36 bytes in all. A value that isn't Base64 or is
                            // shorter than this throws, and the catch below marks the password
                            // wrong.
                            byte[] hashBytes = Convert.FromBase64String(_parentModel.Password);
                            byte[] salt = new byte[16];
                            Array.Copy(hashBytes, 0, salt, 0, 16);

                            // Rfc2898DeriveBytes is PBKDF2, run here with 10000 iterations over
                            // the typed text and the stored salt to give 20 bytes for comparison.
                            byte[] hash = new Rfc2898DeriveBytes(senhaAtual.Text, salt, 10000).GetBytes(20);

                            // Compares all 20 bytes with no early exit, and any single mismatch
                            // rejects the password.
                            for (int i = 0; i < 20; i++)
                                if (hashBytes[i + 16] != hash[i])
                                    isPwdOk = false;
                        }
                    }
                    catch (Exception)
                    {
                        isPwdOk = false;
                    }

                    if (!isPwdOk)
                        warnings.AppendLine(Resources.AppResources.NewPwdActualPwdWrong);

                    if (senhaAtual.Text == novaSenha.Text)
                        warnings.AppendLine(Resources.AppResources.NewPwdNewPwdMustBeDifferent);

                    if (novaSenha.Text != confirmarSenha.Text)
                        warnings.AppendLine(Resources.AppResources.NewPwdNewPwdMustEquals);
                }

                var msg = warnings.ToString();

                if (!string.IsNullOrWhiteSpace(msg))
                    await DisplayAlert(Resources.AppResources.AlertTitleErrorOops, msg, Resources.AppResources.AlertBtnOk);

                // All warnings are gathered and shown in one alert. The method returns true only
                // when none were added.
                return string.IsNullOrWhiteSpace(msg);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NovaSenha.ValidateForm", true);
                // On an exception, returning false keeps the confirm handler from saving.
                return false;
            }
        }

        private void NovaSenha_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Applies the same length and letter-plus-digit rules as ValidateForm but shows
                // only one message at a time, with length checked first. The label is hidden only
                // when both rules pass.
                if (novaSenha.Text.Length < 6)
                {
                    lblWarnPwd.Text = string.Empty;
                    lblWarnPwd.IsVisible = true;
                    lblWarnPwd.Text = Resources.AppResources.NewPwdMustHave6chars;
                }
                else
                {
                    var hasAlpha = Regex.Match(novaSenha.Text, "[a-zA-Z]").Success;
                    var hasNum = Regex.Match(novaSenha.Text, "[0-9]").Success;
                    if (hasAlpha && hasNum)
                    {
                        lblWarnPwd.Text = string.Empty;
                        lblWarnPwd.IsVisible = false;
                    }
                    else
                    {
                        lblWarnPwd.Text = string.Empty;
                        lblWarnPwd.IsVisible = true;
                        lblWarnPwd.Text = Resources.AppResources.NewPwdMustHaveLettersAndNumbers;
                    }
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NovaSenha.NovaSenha_OnTextChanged", true);
            }
        }

        /// <summary>
        /// Defers to the default back behaviour. If that throws, returning false leaves back
        /// handling to the platform.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NovaSenha.OnBackButtonPressed", true);
                return false;
            }
        }
    }
}
