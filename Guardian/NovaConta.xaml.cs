/*
 * Drives the account screen, both for signing up and for updating an existing parent's data, and
 * for Facebook, Google and Apple sign-in. The constructor decides between new and update mode, and
 * LoadPage then fills the pickers and wires up the handlers on the main thread. Cadastro_Clicked
 * runs ValidateForm first, copies the form into the shared parent model, encrypts the sensitive
 * fields, saves it and then redirects. On iOS, ValidateForm also looks up a partner user, and
 * Cadastro_Clicked uses that result to attach a partner plan. The page shows different controls on
 * iOS and on other platforms, so most checks branch on Device.RuntimePlatform.
 */
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Business.Partner;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.PCL.Models.Partner;
using Guardian.Resources;
using Guardian.Shared;
using Plugin.FacebookClient;
using Plugin.FacebookClient.Abstractions;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Plugin.FacebookClient.CrossFacebookClient;

namespace Guardian
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NovaConta : ContentPage
    {
        /// <summary>
        /// Sends the user to the start page after a successful registration or social login.
        /// </summary>
        readonly Navigation _navigation = new Navigation();

        /// <summary>
        /// Partner user found by ValidateForm on iOS. Cadastro_Clicked reads its PartnerName and
        /// InternalUserId to build the plan.
        /// </summary>
        PartnerUserModel _partnerUser;
        /// <summary>
        /// The parent being created or edited. It is replaced by an empty model in LoadPage when no
        /// usable email was passed in, so later code can assign its fields.
        /// </summary>
        ParentModel _parentModel;
        
        /// <summary>
        /// True when the page is registering a new parent. It turns on the duplicate-email check
        /// before saving and skips the fill-from-model step in LoadPage.
        /// </summary>
        bool _isNewAccount;
        /// <summary>
        /// Set only by ValidateForm when the partner lookup returns an InternalUserId. Nothing in
        /// this class sets it back to false.
        /// </summary>
        bool _isPartnerUserValid;

        /// <summary>
        /// Passing null, or a model whose Email is blank, opens the page for a new account. A model
        /// with an email opens it in update mode.
        /// </summary>
        public NovaConta(ParentModel model = null)
        {
            InitializeComponent();

            _parentModel = model;

            // LoadPage is queued on the UI thread rather than called inline, so the constructor
            // returns before the country-code lookup is awaited.
            Device.BeginInvokeOnMainThread(LoadPage);

            AnalyticsService.TrackPage(PageCategory.NewAccount);
        }

        /// <summary>
        /// Runs as async void, so any failure is caught and logged here and never reaches the
        /// caller. The update-mode fill-in runs only after the platform-specific setup, because it
        /// sets SelectedItem on pickers whose ItemsSource must already be assigned.
        /// </summary>
        async void LoadPage()
        {
            try
            {
                // A null model and a blank email both count as a new account.
                if (string.IsNullOrWhiteSpace(_parentModel?.Email))
                {
                    _isNewAccount = true;

                    _parentModel = new ParentModel();
                }

                emailUsuario.Behaviors.Add(new ValidacaoEmail());

                birthDay.ItemsSource = StringArrays.StringDays();
                birthMonth.ItemsSource = StringArrays.StringMonths();
                birthYear.ItemsSource = StringArrays.StringYears(true);

                birthMonth.SelectedIndexChanged += BirthMonthOnSelectedIndexChanged;
                btnCadastro.Clicked += Cadastro_Clicked;
                btnFacebook.Clicked += BtnFacebookOnClicked;
                btnGoogle.Clicked += BtnGoogleOnClicked;
                btnApple.Clicked += BtnApple_Clicked;

                // Every platform except iOS gets the gender picker, the country-code picker and
                // phone entry, and no Apple button. iOS gets the partner section instead.
                if (Device.RuntimePlatform != "iOS")
                {
                    generoUsuario.ItemsSource = new[] { AppResources.NewAccountFeminine, AppResources.NewAccountMasculine };

                    btnApple.IsVisible = false;

                    var listCodesAndCountries = new List<string>();

                    // Builds entries such as "BRA 55" from each country's Alpha3 code and first
                    // calling code. Cadastro_Clicked later strips everything but the digits from
                    // that entry.
                    var sourceCodes = await PrefixesCodesBusiness.GetCountriesByCallingCodeAsync();

                    foreach (var m in sourceCodes)
                        listCodesAndCountries.Add(m.Alpha3Code + " " + m.CallingCodes.FirstOrDefault());

                    // Sorting the list alphabetically puts the countries in order of their
                    // three-letter code.
                    pickcode.ItemsSource = listCodesAndCountries.OrderBy(x => x).ToList();
                    // Preselects this entry; the match works only if the fetched list contains
                    // exactly this string.
                    pickcode.SelectedItem = "BRA 55";
                }
                else
                {
                    // On iOS the phone area is hidden. This is why Cadastro_Clicked and
                    // ValidateForm skip phone and birth-date handling there.
                    StkPhoneArea.IsVisible = btnGoogle.IsVisible = false;
                    btnApple.IsVisible = DependencyService.Get<IAppleSignIn>().IsAvailable;

                    ckb_Partner.IsVisible = true;
                    ckb_Partner.StateChanged += Ckb_Partner_StateChanged;
                    pickpartnersconta.SelectedIndexChanged += pickpartnersconta_SelectedIndexChanged;
                    switcCnpj.Toggled += switcCnpj_Toggled;
                }

                // The rest of the method only fills the form from an existing parent.
                if (_isNewAccount) return;

                Title = AppResources.NewAccountUpdateData;
                btnCadastro.Text = AppResources.NewAccountUpdate;

                btnFacebook.IsVisible = btnGoogle.IsVisible = false;

                // Update mode is reached only when Email is non-blank, so this expression is false
                // and the password field stays hidden. Cadastro_Clicked then keeps the stored
                // password.
                senhaUsuario.IsVisible =
                    string.IsNullOrWhiteSpace(_parentModel.Email) &&
                    string.IsNullOrWhiteSpace(_parentModel.Password);

                emailUsuario.Text = emailConfirmUsuario.Text = _parentModel.Email;
                // Name and Gender are stored encrypted and are decrypted for display.
                // Cadastro_Clicked encrypts them again on save.
                nomeUsuario.Text = _parentModel.Name.DecryptString();

                if (!string.IsNullOrWhiteSpace(_parentModel.Gender))
                    generoUsuario.SelectedItem = _parentModel.Gender.DecryptString();

                if (_parentModel.BirthDay != null)
                {
                    // Stored birthdays are one day later than the date the user picked (see
                    // Cadastro_Clicked), so one day is subtracted. A stored 16/03/1990 shows as
                    // 15, 03, 1990, taken from fixed positions in the dd/MM/yyyy string.
                    var date = _parentModel.BirthDay.Value.AddDays(-1).ToString("dd/MM/yyyy");

                    birthDay.SelectedItem = date.Substring(0, 2);
                    birthMonth.SelectedItem = date.Substring(3, 2);
                    birthYear.SelectedItem = date.Substring(6, 4);
                }
            }
            catch (Exception e)
            {
                SessionManager.CheckNetThenLog(e, $"{nameof(NovaConta)}.{nameof(LoadPage)}");
            }
        }

        /// <summary>
        /// Apple sign-in path. The loading overlay is cleared in finally, so it is hidden on every
        /// exit, including the network-check return.
        /// </summary>
        async void BtnApple_Clicked(object sender, EventArgs e)
        {
            try
            {
                Loading.IsVisible = true;

                if (!await SessionManager.CheckNetThenShowToast()) return;

                // A null result means the user denied or cancelled. The user sees an alert and
                // nothing is logged in.
                var parentModel = await DependencyService.Get<IAppleSignIn>().SignInAsync();

                if (parentModel == null)
                {
                    await Application.Current.MainPage.DisplayAlert(
                        AppResources.LoginApple,
                        AppResources.AcessNegationApple,
                        AppResources.AlertBtnOk);

                    Loading.IsVisible = false;

                    return;
                }

                // Apple returns the email only on some sign-ins. With an email, the shared
                // social-login validation is used; without one, the login is matched by the Apple
                // user id, which is carried in the FacebookId field.
                var response = !string.IsNullOrWhiteSpace(parentModel?.Email)
                ? await SessionManager.ValidateSocialLoginAndLogAccess(parentModel)
                : await LoginBusiness.ValidadeAppleLoginAndLogAccess(parentModel?.FacebookId);

                _navigation.RedirectToStartPage(response);

                Loading.IsVisible = false;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(NovaConta)}.{nameof(BtnApple_Clicked)}");
            }
            finally
            {
                Loading.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows the partner fields only when the checkbox is definitely checked; an indeterminate
        /// (null) state hides them.
        /// </summary>
        void Ckb_Partner_StateChanged(object sender, StateChangedEventArgs e)
        {
            stkPartner.IsVisible = e.IsChecked ?? false;
        }

        /// <summary>
        /// The Google login itself runs in the platform service. This handler only starts it.
        /// </summary>
        static void BtnGoogleOnClicked(object sender, EventArgs e)
        {
            DependencyService.Get<ILoginGoogle>().Login();
        }

        /// <summary>
        /// Rebuilds the day list whenever the month changes, so only valid days can be picked, and
        /// keeps the earlier day when it is still valid.
        /// </summary>
        void BirthMonthOnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var mes = birthMonth.SelectedItem;
                var day = birthDay.SelectedItem?.ToString();

                // The source is cleared before the list is replaced, so the picker rebinds to the
                // new list.
                birthDay.ItemsSource = null;

                var days = StringArrays.StringDays().ToList();

                // The month items are zero-padded strings, so the cases compare text. A month with
                // nothing selected falls into the default 30-day case.
                switch (mes as string)
                {
                    case "01":
                    case "03":
                    case "05":
                    case "07":
                    case "08":
                    case "10":
                    case "12":
                        birthDay.ItemsSource = days;
                        birthDay.SelectedItem = day;
                        break;
                    // February is treated as a leap month when no year is picked yet or the picked
                    // year is a leap year. For example, 2000 keeps day 29, while 1999 takes the
                    // next case and drops it.
                    case "02" when birthYear.SelectedItem == null || DateTime.IsLeapYear(Convert.ToInt32(birthYear.SelectedItem)):
                        days.Remove("30");
                        days.Remove("31");
                        birthDay.ItemsSource = days;

                        if (day is "31" or "30") birthDay.SelectedItem = "28";
                        else birthDay.SelectedItem = day;

                        break;
                    // In a non-leap February, a picked 29, 30 or 31 is moved to 28.
                    case "02":
                        days.Remove("29");
                        days.Remove("30");
                        days.Remove("31");
                        birthDay.ItemsSource = days;

                        if (day is "31" or "30" or "29") birthDay.SelectedItem = "28";
                        else birthDay.SelectedItem = day;
                        break;
                    // Any other month has 30 days, so only "31" is removed.
                    default:
                        days.Remove("31");
                        birthDay.ItemsSource = days;
                        birthDay.SelectedItem = day;
                        break;
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(NovaConta)}.{nameof(BirthMonthOnSelectedIndexChanged)}");
            }
        }

        /// <summary>
        /// Facebook sign-in. It stops with a toast when there is no network.
        /// </summary>
        async void BtnFacebookOnClicked(object sender, EventArgs e)
        {
            if (!await SessionManager.CheckNetThenShowToast())
                return;

            await LoginAsync();
        }

        /// <summary>
        /// Asks for email and public profile permissions, then reads the user's id, name and email
        /// from the returned JSON and hands them to the shared social-login validation before
        /// redirecting. Any status other than the three handled ones falls through with no message.
        /// </summary>
        async Task LoginAsync()
        {
            try
            {
                string[] permissions = { "email", "public_profile" };

                var response = await Current.LoginAsync(permissions);

                switch (response.Status)
                {
                    case FacebookActionStatus.Completed:

                        // Only id, name and email are read below, although more fields are
                        // requested.
                        var userdata = await Current.RequestUserDataAsync(new[] { "id", "name", "email", "picture", "cover", "friends" });
                        // Parses the raw profile JSON; indexing a missing key such as "email"
                        // gives null, and calling ToString on it throws, which the catch logs.
                        var data = Newtonsoft.Json.Linq.JObject.Parse(userdata.Data);

                        var parentModelToCreate = new ParentModel
                        {
                            FacebookId = data["id"].ToString(),
                            Name = data["name"].ToString(),
                            Email = data["email"].ToString()
                        };

                        // The returned model is what gets passed on to the start page, not the one
                        // built from the Facebook data.
                        var parentModel = await SessionManager.ValidateSocialLoginAndLogAccess(parentModelToCreate);

                        _navigation.RedirectToStartPage(parentModel);

                        AnalyticsService.TrackEvent(PageCategory.LoginFacebook, EventCategory.Login);
                        break;
                    // Unauthorized and Error both show Facebook's own message text in the alert.
                    case FacebookActionStatus.Unauthorized:
                        await Application.Current.MainPage.DisplayAlert(AppResources.NewAccountFacebookActionStatusUnauthorized, response.Message, AppResources.AlertBtnOk);
                        break;
                    case FacebookActionStatus.Error:
                        await Application.Current.MainPage.DisplayAlert(AppResources.NewAccountFacebookActionStatusError, response.Message, AppResources.AlertBtnOk);
                        break;
                }
            }
            catch (Exception e)
            {
                SessionManager.CheckNetThenLog(e, $"{nameof(NovaConta)}.{nameof(LoginAsync)}");
            }
        }

        /// <summary>
        /// Registers or updates the parent. It checks the network, validates the form, fills and
        /// encrypts the model, rejects an email that is already in use (new accounts only), saves,
        /// and on iOS may attach a partner plan before redirecting. A save that returns no _id ends
        /// with the email-exists alert.
        /// </summary>
        async void Cadastro_Clicked(object sender, EventArgs e)
        {
            try
            {
                Loading.IsVisible = true;

                // This early return still runs the finally block, which hides the overlay and
                // stamps LastCheckApp.
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                // ValidateForm shows its own alert listing the errors, so this just stops.
                if (!await ValidateForm()) return;

                var isRegistered = false;

                string senha;

                // Failures while building the password, gender or phone are swallowed, so the save
                // goes ahead without those fields.
                try
                {
                    // A visible password field means a new password: it is encrypted here.
                    // Otherwise the stored, already encrypted value is reused.
                    senha = senhaUsuario.IsVisible
                        ? CryptData.EncryptPwd(senhaUsuario.Text)
                        : _parentModel?.Password;

                    if (_parentModel != null)
                    {
                        _parentModel.Password = senha;
                        _parentModel.Gender = generoUsuario?.SelectedItem?.ToString().EncryptString();
                    }

                    // ItemsSource is set only on the platforms that show the phone area, so iOS
                    // skips this.
                    if (pickcode.ItemsSource != null)
                    {
                        // Keeps only the digits of the country entry and puts them in front of the
                        // local number. For example, "BRA 55" and "11987654321" give
                        // "5511987654321".
                        var phoneFull = string.Concat(Regex.Replace(pickcode.SelectedItem.ToString(), "[^\\d]", ""), txtTelephoneFull.Text);
                        _parentModel.PhoneNumber = phoneFull.EncryptString();
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                if (_parentModel != null)
                {
                    _parentModel.Name = nomeUsuario?.Text?.FormatFullName().EncryptString();
                    // The email is lowercased and trimmed before the duplicate check and the save.
                    // The confirmation field was already compared as typed.
                    _parentModel.Email = emailUsuario?.Text?.ToLower().Trim();
                    _parentModel.InsertDate = DateTime.Now;
                    _parentModel.Platform = Device.RuntimePlatform;
                    _parentModel.Origin = Origin.AlvaRo;
                    _parentModel.AppVersion = SessionManager.GetAppVersion();
                    _parentModel.DeviceDetail = SessionManager.GetDeviceDetail().EncryptString();

                    // Platforms other than Android store this fixed placeholder date.
                    var birthDay = new DateTime(1910, 1, 1);

                    // The picked date is stored one day later, and LoadPage subtracts the day
                    // again. For example, picking 15/03/1990 stores 16/03/1990.
                    if (Device.RuntimePlatform == "Android")
                    {
                        birthDay = new DateTime(
                            Convert.ToInt32(this.birthYear.SelectedItem),
                            Convert.ToInt32(this.birthMonth.SelectedItem),
                            Convert.ToInt32(this.birthDay.SelectedItem)).AddDays(1);
                    }

                    _parentModel.BirthDay = birthDay;

                    // Only new accounts are checked for an existing email. Returning here skips
                    // the later alert, so the user sees one message.
                    if (_isNewAccount && await ParentBusiness.GetByEmail(_parentModel?.Email) != null)
                    {
                        await DisplayAlert(
                            AppResources.EmailExistingOps,
                            AppResources.NewAccountEmailRegister,
                            AppResources.AlertBtnOk);

                        return;
                    }

                    _parentModel.RedirectToAccount = _parentModel.RedirectToLogin = false;

                    #region Notification Token

                    // Android reads the token from the session store; every other platform asks
                    // the iOS token service.
                    if (_parentModel.Platform == "Android")
                        _parentModel.NotificationToken = SessionManager.Get<string>(SessionKey.NotificationToken);
                    else
                        _parentModel.NotificationTokeniOS = DependencyService.Get<IGetiOSNotificationToken>().iOSNotificationToken();

                    #endregion Notification Token

                    // After a successful save the model should carry a server id. That id is the
                    // only sign of success checked below.
                    await ParentBusiness.Save(_parentModel);

                    // A missing _id leaves isRegistered false and ends in the email-exists alert.
                    if (!string.IsNullOrWhiteSpace(_parentModel?._id))
                    {
                        #region PartnerUser

                        // The partner plan is attached only on iOS, with the box checked and a
                        // partner user found by ValidateForm. The cast throws if the checkbox
                        // state is null.
                        if (Device.RuntimePlatform == "iOS" &&
                            (bool)ckb_Partner.IsChecked &&
                            _isPartnerUserValid)
                        {
                            var dateTimeNow = DateTime.Now;

                            // This one partner entry gets the unlimited premium plan with a device
                            // limit of 999. Every other partner gets the basic premium plan with a
                            // limit of 2. Neither plan has an expiration date.
                            if ((string)pickpartnersconta.SelectedItem == "Viva Bolivia")
                            {
                                _parentModel.Plan = new ParentPlanModel
                                {
                                    Type = PlanType.PremiumUnlimited,
                                    Name = AppResources.AppPaymentIntermediate,
                                    Status = PlanStatus.Active,
                                    PaymentType = PaymentType.Partner,
                                    PartnerName = _partnerUser.PartnerName,
                                    PartnerInternalUserId = _partnerUser.InternalUserId,
                                    DeviceLimit = 999,
                                    InsertDate = dateTimeNow,
                                    PurchaseDate = dateTimeNow,
                                    ExpirationDate = null
                                };
                            }
                            else
                            {
                                _parentModel.Plan = new ParentPlanModel
                                {
                                    Type = PlanType.Premium,
                                    Name = AppResources.AppPaymentBasicPlan,
                                    Status = PlanStatus.Active,
                                    PaymentType = PaymentType.Partner,
                                    PartnerName = _partnerUser.PartnerName,
                                    PartnerInternalUserId = _partnerUser.InternalUserId,
                                    DeviceLimit = 2,
                                    InsertDate = dateTimeNow,
                                    PurchaseDate = dateTimeNow,
                                    ExpirationDate = null
                                };
                            }

                            await ParentBusiness.UpdatePlan(_parentModel);
                        }

                        #endregion PartnerUser

                        isRegistered = true;

                        _navigation.RedirectToStartPage(_parentModel);

                        AppsFlyerService.TrackEvent(AppsFlyerEvent.NewParent);
                        AnalyticsService.TrackEvent(PageCategory.NewAccount, EventCategory.NewParent);
                    }
                }

                // Reached when the model is null or the save returned no id.
                if (!isRegistered)
                {
                    await DisplayAlert(
                        AppResources.EmailExistingOps,
                        AppResources.EmailExisting,
                        AppResources.AlertBtnOk);
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(NovaConta)}.{nameof(Cadastro_Clicked)}");
            }
            finally
            {
                Loading.IsVisible = false;

                // LastCheckApp is stamped after every attempt, including failed and cancelled
                // ones.
                SessionManager.Set(SessionKey.LastCheckApp, DateTime.Now);
            }
        }

        /// <summary>
        /// Runs every check and collects the messages in one list, so the user sees all problems in
        /// a single alert. It returns true only when no message was added. On iOS with the partner
        /// box checked, it also calls the partner lookup, which is remote, and stores the result in
        /// _partnerUser. Any exception counts as invalid.
        /// </summary>
        async Task<bool> ValidateForm()
        {
            try
            {
                var sb = new StringBuilder();

                if (string.IsNullOrWhiteSpace(nomeUsuario.Text))
                {
                    sb.AppendLine(AppResources.NewAccountValidateFormName);
                }
                else if (nomeUsuario.Text.Length < 3)
                {
                    sb.AppendLine(AppResources.NewAccountValidateFormCaracter);
                }

                // A red email text color is taken as the sign that the email failed validation.
                if (string.IsNullOrWhiteSpace(emailUsuario.Text) || emailUsuario.TextColor == Color.Red)
                {
                    sb.AppendLine(AppResources.NewAccountValidateFormEmail);
                }

                if (string.IsNullOrWhiteSpace(emailConfirmUsuario.Text))
                {
                    sb.AppendLine(AppResources.NewAccountValidateFormEmailConfirm);
                }

                // The two emails are compared exactly as typed, so a difference in case fails the
                // check.
                if (emailUsuario.Text != emailConfirmUsuario.Text)
                {
                    sb.AppendLine(AppResources.NewAccountValidateFormUserConfirm);
                }

                #region IOSPartner

                if (Device.RuntimePlatform == "iOS")
                {
                    if ((bool)ckb_Partner.IsChecked)
                    {
                        var IsValid = true;
                        // The named partner entry needs only a phone number; every other partner
                        // also needs an 11-digit CPF, or a 14-digit CNPJ when the switch is on.
                        string partner = (string)pickpartnersconta.SelectedItem;

                        // An empty document gives the "required" message; a short one gives the
                        // "invalid" message. The else branch runs only when Text is non-blank, so
                        // reading Length there is safe.
                        if (!switcCnpj.IsToggled && partner != "Viva Bolivia" && string.IsNullOrWhiteSpace(cpfUsuario.Text))
                        {
                            sb.AppendLine(AppResources.NewAccountValidateFormCPF);
                            IsValid = false;
                        }
                        else if(!switcCnpj.IsToggled && partner != "Viva Bolivia" && cpfUsuario.Text.Length < 11)
                        {
                            sb.AppendLine(AppResources.NewAccountValidateFormCPFValid);
                            IsValid = false;
                        }

                        // The same two checks for the CNPJ form, with a 14-character minimum to
                        // match the MaxLength set by switcCnpj_Toggled.
                        if (switcCnpj.IsToggled && partner != "Viva Bolivia" && string.IsNullOrWhiteSpace(cpfUsuario.Text))
                        {
                            sb.AppendLine(AppResources.NewAccountValidateFormCNPJ);
                            IsValid = false;
                        }
                        else if (switcCnpj.IsToggled && partner != "Viva Bolivia" && cpfUsuario.Text.Length < 14)
                        {
                            sb.AppendLine(AppResources.NewAccountValidateFormCNPJValid);
                            IsValid = false;
                        }

                        if (string.IsNullOrWhiteSpace(telefoneUsuario.Text))
                        {
                            sb.AppendLine(AppResources.NewAccountValidateFormPhone);
                            IsValid = false;
                        }

                        if (IsValid)
                        {   
                            // For the named partner, a user found by phone number is turned into a
                            // partner model keyed on that phone; no match leaves _partnerUser
                            // null.
                            if(partner == "Viva Bolivia")
                            {
                                var user =  await PartnerBusiness.GetFenneriaUser(telefoneUsuario.Text);
                                _partnerUser = user != null ? new PartnerUserModel { PartnerUserId = telefoneUsuario.Text ?? "", PartnerName = "Fenneria", InternalUserId = telefoneUsuario.Text ?? "" } : null;
                            }
                            else
                            {
                                // Other partners are looked up with the phone number prefixed by
                                // the Brazilian calling code 55, together with the document
                                // number.
                                var response = await PartnerBusiness.GetPartnerUser(new PartnerUserModel
                                {
                                    PartnerUserId = String.Concat("55", telefoneUsuario.Text),
                                    Document = cpfUsuario.Text,
                                    InternalUserId = String.Concat("55", telefoneUsuario.Text),
                                });

                                _partnerUser = response;
                            }
                        }
                        
                        // Even when the earlier field checks failed and no lookup ran, a
                        // _partnerUser left over from an earlier attempt can still pass this
                        // check.
                        if (!string.IsNullOrWhiteSpace(_partnerUser?.InternalUserId)) _isPartnerUserValid = true;
                        else sb.AppendLine(AppResources.NewAccountValidateFormPartner);
                    }
                }
                #endregion IOSPartner

                // Only checked for new passwords (see LoadPage). It needs at least 6 characters
                // with at least one ASCII letter and one digit. For example, "abc123" passes and
                // "abcdef" fails.
                if (senhaUsuario.IsVisible)
                {
                    if (string.IsNullOrWhiteSpace(senhaUsuario.Text))
                    {
                        sb.AppendLine(AppResources.NewAccountValidateFormPassword);
                    }

                    else if (senhaUsuario.Text.Length < 6)
                    {
                        sb.AppendLine(AppResources.NewAccountValidateFormPasswordCaracter);
                    }
                    else
                    {
                        var lettersValid = Regex.Match(senhaUsuario.Text, "[a-zA-Z]").Success;
                        var numbersValid = Regex.Match(senhaUsuario.Text, "[0-9]").Success;

                        if (!lettersValid || !numbersValid)
                        {
                            sb.AppendLine(AppResources.NewAccountValidateFormPasswordConfirm);
                        }
                    }
                }

                if (Device.RuntimePlatform != "iOS")
                {
                    if (string.IsNullOrWhiteSpace(txtTelephoneFull.Text))
                    {
                        sb.AppendLine(AppResources.NewAccountValidateTelephoneFull);
                    }
                    else if (txtTelephoneFull.Text.Length < 5)
                    {
                        sb.AppendLine(AppResources.NewAccountValidateTelephoneFullNumber);
                    }

                    // The phone, birth date, country code and gender are required only where
                    // LoadPage shows them, meaning on every platform except iOS.
                    if (string.IsNullOrWhiteSpace(this.birthDay.SelectedItem?.ToString())
                    || string.IsNullOrWhiteSpace(this.birthMonth.SelectedItem?.ToString())
                    || string.IsNullOrWhiteSpace(this.birthYear.SelectedItem?.ToString()))
                    {
                        sb.AppendLine(AppResources.NewAccountDateBirth);
                    }
                    else
                    {
                        try
                        {
                            // Builds the date only to validate it: an impossible day, such as 31
                            // in month 04, throws and adds the birth-date message.
                            var _ = new DateTime(
                            Convert.ToInt32(this.birthYear.SelectedItem),
                            Convert.ToInt32(this.birthMonth.SelectedItem),
                            Convert.ToInt32(this.birthDay.SelectedItem));
                        }
                        catch (Exception)
                        {
                            sb.AppendLine(AppResources.NewAccountDateBirth);
                        }
                    }

                    if (pickcode.SelectedItem == null)
                    {
                        sb.AppendLine(AppResources.NewAccountListCodeInforme);
                    }
                    else if (string.IsNullOrWhiteSpace(pickcode.SelectedItem.ToString()))
                    {
                        sb.AppendLine(AppResources.NewAccountListCodeSelecione);
                    }

                    if (generoUsuario.SelectedItem == null)
                    {
                        sb.AppendLine(AppResources.NewAccountSex);
                    }
                    else if (string.IsNullOrWhiteSpace(generoUsuario.SelectedItem.ToString()))
                    {
                        sb.AppendLine(AppResources.NewAccountSexSelecione);
                    }
                }

                // A null (indeterminate) terms checkbox is treated as not accepted.
                if (ckb_Terms.IsChecked == null || !(bool)ckb_Terms.IsChecked)
                {
                    sb.AppendLine(AppResources.NewAccounTerms);
                }

                var errorList = sb.ToString();

                // No collected messages means the form is valid.
                if (string.IsNullOrWhiteSpace(errorList)) return true;

                await DisplayAlert(AppResources.EmailExistingOps, errorList, AppResources.AlertBtnOk);

                return false;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(NovaConta)}.{nameof(ValidateForm)}");

                return false;
            }
        }

        /// <summary>
        /// Opens the terms-of-use PDF in the system handler after the network check.
        /// </summary>
        async void TermosDeUso(object sender, EventArgs e)
        {
            if (!await SessionManager.CheckNetThenShowToast())
                return;

            await Launcher.OpenAsync(new Uri("https://www.app-portal.example/" + "docs/TermoDeUso.pdf"));
        }

        /// <summary>
        /// Updates the password warning as the user types, using the same length and
        /// letter-and-digit rule as ValidateForm.
        /// </summary>
        void SenhaUsuario_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Fewer than 6 characters shows the length warning before the letter and digit
                // test runs.
                if (senhaUsuario.Text.Length < 6)
                {
                    lblWarnPwd.Text = string.Empty;
                    lblWarnPwd.IsVisible = true;
                    lblWarnPwd.Text = AppResources.NewAccountValidateFormPasswordCaracter;
                }
                else
                {
                    var lettersValid = Regex.Match(senhaUsuario.Text, "[a-zA-Z]").Success;
                    var numbersValid = Regex.Match(senhaUsuario.Text, "[0-9]").Success;

                    if (lettersValid && numbersValid)
                    {
                        lblWarnPwd.Text = string.Empty;
                        lblWarnPwd.IsVisible = false;
                    }
                    else
                    {
                        lblWarnPwd.Text = string.Empty;
                        lblWarnPwd.IsVisible = true;
                        lblWarnPwd.Text = AppResources.NewAccountLettersNumbers;
                    }
                }
            }
            catch (Exception e1)
            {
                SessionManager.CheckNetThenLog(e1, $"{nameof(NovaConta)}.{nameof(SenhaUsuario_OnTextChanged)}");
            }
        }

        /// <summary>
        /// Keeps the default back behaviour. A failure is logged instead of crashing the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(NovaConta)}.{nameof(OnBackButtonPressed)}");
                // Returning false leaves the back press unhandled, so the platform's default
                // navigation still happens.
                return false;
            }
        }

        /// <summary>
        /// Choosing a partner shows the phone entry. The named partner hides the document controls,
        /// since ValidateForm does not ask for a document for it.
        /// </summary>
        void pickpartnersconta_SelectedIndexChanged(object sender, EventArgs e)
        {
            telefoneUsuario.IsVisible = true;
            if ((string)pickpartnersconta.SelectedItem == "Viva Bolivia")
            {
                switcCnpj.IsVisible = lblcnpj.IsVisible =
                cpfUsuario.IsVisible = false;
            }
            else
                switcCnpj.IsVisible = lblcnpj.IsVisible =
                cpfUsuario.IsVisible = true;
        }

        /// <summary>
        /// Switches the document field between CNPJ (14 digits) and CPF (11 digits) and clears what
        /// was typed, so text longer than the new limit is not kept. ValidateForm uses the same
        /// lengths.
        /// </summary>
        void switcCnpj_Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                cpfUsuario.Placeholder = "CNPJ(Somente numeros)";
                cpfUsuario.MaxLength = 14;
                cpfUsuario.Text = "";
                lblcnpj.Text = "Mude aqui para CPF";

            }
            else
            {
                cpfUsuario.Placeholder = "CPF(Somente numeros)";
                cpfUsuario.MaxLength = 11;
                cpfUsuario.Text = "";
                lblcnpj.Text = "Mude aqui para CNPJ";
            }
        }
    }
}
