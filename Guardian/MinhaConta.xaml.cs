/*
 * Drives the account page: the constructor schedules LoadPage on the main thread, which reads the
 * parent record from the session, wires the button handlers and fills the labels with the
 * decrypted name and phone, the plan details and, when the plan has a carnet, a generated card for
 * each of its charges. An edit mode toggled by SwitchPageToEdit lets the user change name, email,
 * phone, gender and birth date; BtnEditGravar_Clicked validates these, encrypts them back into
 * _parentModel, saves through ParentBusiness and updates the session. Plan buttons lead to
 * payment, cancellation or external help pages according to the plan's payment type, and
 * ChangePicture uploads a new profile image and saves its name. Most handlers check connectivity
 * first and pass exceptions to SessionManager.CheckNetThenLog.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Business.Partner;
using Guardian.PCL.Enums;
using Guardian.PCL.Helpers;
using Guardian.Shared;
using Guardian.Shared.Helpers;
using Guardian.Shared.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Guardian.PCL.Models.Payment;

namespace Guardian
{
    public partial class MinhaConta
    {
        /// <summary>
        /// Page's working copy of the session parent. LoadPage sets it, and the plan and edit
        /// handlers read it. BtnEditGravar_Clicked changes it in place before saving it.
        /// </summary>
        private PCL.Models.ParentModel _parentModel;

        public MinhaConta()
        {
            InitializeComponent();
            // LoadPage runs later on the main thread, not inside the constructor, so the page is
            // already built when its controls are filled. Analytics is tracked whether or not that
            // load succeeds.
            Device.BeginInvokeOnMainThread(LoadPage);

            AnalyticsService.TrackPage(PageCategory.MyAccount);
        }

        /// <summary>
        /// async void, so its exceptions can't reach a caller; the catch block logs them. When no
        /// parent is in the session it returns before any handler is attached, so the buttons then
        /// do nothing.
        /// </summary>
        private async void LoadPage()
        {
            try
            {
                _parentModel = SessionManager.GetParentFromSession();

                if (_parentModel == null)
                    return;

                // Handlers are attached here, after the parent is known, because each of them
                // reads _parentModel.
                btnCancelarPlano.Clicked += BtnCancelarPlanoClicked;
                btnAlterarPlano.Clicked += BtnAlterarPlanoClicked;
                btnEdit.Clicked += BtnEditClicked;
                btnEditCancelar.Clicked += BtnEditCancelarClicked;
                btnEditGravar.Clicked += BtnEditGravar_Clicked;
                btnBePremium.Clicked += BtnBePremiumOnClicked;

                // Name and phone are stored encrypted and decrypted for display. The same value
                // also fills the edit field so both views agree.
                editName.Text = lblNome.Text = _parentModel.Name.DecryptString();

                // With no stored phone the label is hidden and the edit field is left empty, so
                // saving later needs a phone to be typed in.
                if (string.IsNullOrEmpty(_parentModel.PhoneNumber))
                    lbltelefone.IsVisible = false;
                else
                    txtTelephoneFulledit.Text = lbltelefone.Text = _parentModel.PhoneNumber.DecryptString();

                lblEmail.Text = _parentModel.Email;

                // The stored birthday is one day later than the date shown. BtnEditGravar_Clicked
                // adds that day when saving. For example, a stored 06/03/1990 is shown as
                // 05/03/1990.
                if (_parentModel.BirthDay != null)
                    lblBirthDate.Text = _parentModel.BirthDay.Value.AddDays(-1).ToString("dd/MM/yyyy");

                parentPicture.GestureRecognizers.Add(
                    new TapGestureRecognizer
                    {
                        Command = new Command(ChangePicture)
                    });

                // The default avatar image is swapped for an add-photo image, which invites a tap
                // on the picture to run ChangePicture.
                parentPicture.Source = _parentModel.ProfilePictureUrl == "ic_avatar.png" ? "ic_add_photo.png" : _parentModel.ProfilePictureUrl;

                lblPlanName.Text = TranslateModelsTexts.PlanName(_parentModel.IsPremium, _parentModel.IsPremiumWaitingPayment, _parentModel.IsFree, _parentModel.Plan?.Type);

                // The next-recurrence line shows only for a premium plan that is not "Cancelado",
                // has no expiration date and is not paid by a partner. Any null Plan values
                // compare as not equal to "Cancelado" and as equal to null.
                lblNextRecurrency.IsVisible = _parentModel.Plan?.Status != "Cancelado" && _parentModel.IsPremium && _parentModel.Plan?.ExpirationDate == null && !_parentModel.IsPartnerPayment;
                lblNextRecurrencyText.Text = _parentModel.NextRecurrencyDate;

                // Sets the plan buttons' visibility; the bool it returns is not used here.
                CanChangePlanandIsInAppPurchase();

                btnBePremium.IsVisible = _parentModel.ShowBePremium;
                btnBePremium.Text = TranslateModelsTexts.BePremiumText(_parentModel.IsPremium, _parentModel.WasPremium);

                lblPlanExpiresDate.Text = TranslateModelsTexts.TranslateExpireTextShort(_parentModel);
                // The expiry label and its caption show only when the translated expiry text has
                // content.
                lblPlanExpiresDate.IsVisible = lblExpiresIn.IsVisible = !string.IsNullOrWhiteSpace(lblPlanExpiresDate.Text);

                lblStatusText.Text = _parentModel.Plan?.Status;
                // The status row is hidden for free users, when the status is empty, and when it
                // just repeats the plan name already shown.
                lblStatus.IsVisible = lblStatusText.IsVisible = !_parentModel.IsFree && !string.IsNullOrWhiteSpace(lblStatusText.Text) && lblStatusText.Text != lblPlanName.Text;

                lblIntervalText.Text = TranslateModelsTexts.PaymentIntervalText(_parentModel.IsPremium, _parentModel.Plan?.PaymentInterval);
                // The interval row follows the same rule: it is shown only when
                // PaymentIntervalText gives non-blank text.
                lblInterval.IsVisible = lblIntervalText.IsVisible = !string.IsNullOrWhiteSpace(lblIntervalText.Text);

                // BIND CARNET DETAILS

                var carnet = await PaymentBusiness.GetCarnet(_parentModel.Plan?.CarnetId);
                // The carnet is requested with Plan?.CarnetId, which is null when there is no
                // plan. When no carnet comes back, the charge cards are not built.
                if (carnet != null)
                {
                    LoadCarnetsLayout(carnet);
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, nameof(MinhaConta) + "." + nameof(LoadPage));
            }
        }

        /// <summary>
        /// For each charge, appends a colored status header and a bordered 6-row by 2-column grid
        /// to stkCarnet, then adds one button that opens the carnet PDF. stkCarnet is made visible
        /// only after all of these are added.
        /// </summary>
        private void LoadCarnetsLayout(CarnetModel carnet)
        {
            try
            {
                if (carnet == null)
                    return;

                var statusCarnet = carnet.Status;
                var urlPdfDownload = carnet.Pdf;
                var listCharges = carnet.Charges;

                // With no charges it returns before anything is added, so stkCarnet keeps its
                // current visibility and the PDF button is not created.
                if (listCharges == null || listCharges.Count == 0)
                    return;

                #region style



                // Captions use the Small named font size and values use Medium, so card text
                // follows the platform's Label sizes.
                var fonttitle = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                var fonttxt = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

                Color txtColor = Color.FromHex("#707070");
                // Right margin for values that are right-aligned through aling =
                // TextAlignment.End.
                var margin = new Thickness(0F, 0, 10F, 0);
                var aling = TextAlignment.End;
                // The same thickness is used for every border line and divider in the card.
                var linesizew = 2;
                Color linMatrizColor = Color.FromHex("#707070");
                var starth = LayoutOptions.Start;
                var startw = LayoutOptions.Start;
                var endh = LayoutOptions.End;
                var endw = LayoutOptions.End;


                #endregion

                foreach (var t in listCharges)
                {
                    // Header color and label depend on the charge's status string. "paid" and
                    // "settled" share one case, and any string not listed falls to the default
                    // branch with "STATUS DESCONHECIDO".
                    var fsColor = Color.FromHex("#ee0077");
                    var status = "";
                    switch (t.Status)
                    {
                        case "paid":
                        case "settled":
                            fsColor = Color.FromHex("#2e7d32");
                            status = "PAGO";
                            break;
                        case "waiting":
                            fsColor = Color.FromHex("#0277bd");
                            status = "AGUARDANDO";
                            break;
                        case "unpaid":
                            fsColor = Color.FromHex("#c62828");
                            status = "NAO PAGO";
                            break;
                        case "expired":
                            fsColor = Color.FromHex("#c62828");
                            status = "VENCIDO";
                            break;
                        case "refunded":
                            fsColor = Color.FromHex("#1565c0");
                            status = "DEVOLVIDO";
                            break;
                        case "contested":
                            fsColor = Color.FromHex("#c62828");
                            status = "CONTESTADO";
                            break;
                            
                        case "canceled":
                            fsColor = Color.FromHex("#c62828");
                            status = "CANCELADO";
                            break;
                        default:
                            fsColor = Color.FromHex("#c62828");
                            status = "STATUS DESCONHECIDO";
                            break;
                    }



                    // The negative bottom margin pulls the content frame up under the header, and
                    // the extra bottom padding keeps the status text clear of that overlap. The
                    // header then looks like a tab on top of the card.
                    var frameheader = new Frame
                    {
                        CornerRadius = 8,
                        BackgroundColor = fsColor,
                        HasShadow = false,
                        Padding = new Thickness(5F, 5F, 5F, 15F),
                        Margin = new Thickness(0F, 0F, 0F, -20F)
                    };
                    var stkframeheader = new Label
                    {
                        Text = status,
                        TextColor = Color.White,
                        FontSize = 20F,
                        HorizontalTextAlignment = TextAlignment.Center,
                    };
                    frameheader.Content = stkframeheader;

                    var framecontent = new Frame
                    {
                        CornerRadius = 8,
                        Padding = 8,
                        HasShadow = false
                    };

                    // Six Auto rows take the caption/value pairs and the barcode; the two Star
                    // columns split the width evenly.
                    var carnetGrid = new Grid
                    {
                        RowSpacing = 0,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        }
                    };
                    var lblParcela = new Label
                    {
                        Text = "Parcela",
                        TextColor = txtColor,
                        FontSize = fonttitle,
                        Margin = new Thickness(10F, 0, 0, 0)
                    };
                    var lblParcelValue = new Label
                    {
                        Text = t.Parcel,
                        TextColor = txtColor,
                        FontSize = fonttxt,
                        Margin = margin,
                        HorizontalTextAlignment = aling
                    };
                    var lblvencimento = new Label
                    {
                        Text = "Vecimento",
                        TextColor = txtColor,
                        FontSize = fonttitle
                    };
                    var lblvalue = new Label
                    {
                        Text = t.ExpireAt,
                        TextColor = txtColor,
                        FontSize = fonttxt,
                        Margin = margin,
                        HorizontalTextAlignment = aling
                    };
                    var lblvalor = new Label
                    {
                        Text = "Valor",
                        TextColor = txtColor,
                        FontSize = fonttitle
                    };
                    // Value is formatted by putting a dot before its last two digits, as whole
                    // cents. For example, 4990 becomes "R$49.90".
                    var value = t.Value.ToString();
                    var lblvalorValue = new Label
                    {
                        Text = "R$" + value.Substring(0, value.Length - 2) + "." + value.Substring(value.Length - 2, 2),
                        TextColor = txtColor,
                        FontSize = fonttxt,
                        Margin = margin,
                        HorizontalTextAlignment = aling
                    };
                    var lblcode = new Label
                    {
                        Text = "Codigo de barras",
                        TextColor = txtColor,
                        FontSize = fonttitle
                    };
                    var lblcodeValue = new Label
                    {
                        Text = t.BarCode,
                        TextColor = txtColor,
                        FontSize = fonttxt,
                        Margin = margin,
                        HorizontalTextAlignment = aling
                    };

                    // Command(Action<object>) passes CommandParameter to Gesture_Tapped, so
                    // tapping the barcode hands its own text to the clipboard handler.
                    lblcodeValue.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(Gesture_Tapped),
                        CommandParameter = t.BarCode
                    });


                    // Children.Add(view, left, top) takes the column first. Parcela and its value
                    // fill column 0, rows 0–1. Due date, amount and the barcode caption fill
                    // column 1, rows 0–4. The barcode value sits in row 5 and spans both columns.
                    carnetGrid.Children.Add(lblParcela);
                    carnetGrid.Children.Add(lblParcelValue, 0, 1);
                    carnetGrid.Children.Add(lblvencimento, 1, 0);
                    carnetGrid.Children.Add(lblvalue, 1, 1);
                    carnetGrid.Children.Add(lblvalor, 1, 2);
                    carnetGrid.Children.Add(lblvalorValue, 1, 3);
                    carnetGrid.Children.Add(lblcode, 1, 4);
                    carnetGrid.Children.Add(lblcodeValue, 0, 5);
                    Grid.SetColumnSpan(lblcodeValue, 2);

                    // These four lines form the outer border: a thin vertical bar at the left of
                    // column 0 over all 6 rows, a horizontal bar along the top, a vertical bar at
                    // the right of column 1, and a horizontal bar along the bottom of row 5.
                    var linematrizh = new BoxView
                    {
                        WidthRequest = linesizew,
                        BackgroundColor = linMatrizColor,
                        HorizontalOptions = startw
                    };
                    var linematrizv = new BoxView
                    {
                        HeightRequest = linesizew,
                        BackgroundColor = linMatrizColor,
                        VerticalOptions = starth
                    };
                    var linematrizvl = new BoxView
                    {
                        WidthRequest = linesizew,
                        BackgroundColor = linMatrizColor,
                        HorizontalOptions = endw
                    };
                    var linematrizhe = new BoxView
                    {
                        HeightRequest = linesizew,
                        BackgroundColor = linMatrizColor,
                        VerticalOptions = endh
                    };

                    carnetGrid.Children.Add(linematrizh, 0, 0);
                    Grid.SetRowSpan(linematrizh, 6);
                    carnetGrid.Children.Add(linematrizv, 0, 0);
                    Grid.SetColumnSpan(linematrizv, 2);
                    carnetGrid.Children.Add(linematrizvl, 1, 0);
                    Grid.SetRowSpan(linematrizvl, 6);
                    carnetGrid.Children.Add(linematrizhe, 0, 5);
                    Grid.SetColumnSpan(linematrizhe, 2);


                    // Inner dividers: a vertical bar at the right edge of column 0 spanning rows
                    // 0–1, and full-width horizontal bars at the top of rows 2 and 4.
                    var linematrizr = new BoxView
                    {
                        WidthRequest = linesizew,
                        BackgroundColor = linMatrizColor,
                        HorizontalOptions = endw
                    };
                    var linematrizr1 = new BoxView
                    {
                        HeightRequest = linesizew,
                        BackgroundColor = linMatrizColor,
                        VerticalOptions = starth
                    };
                    var linematrizr2 = new BoxView
                    {
                        HeightRequest = linesizew,
                        BackgroundColor = linMatrizColor,
                        VerticalOptions = starth
                    };

                    carnetGrid.Children.Add(linematrizr, 0, 0);
                    Grid.SetRowSpan(linematrizr, 2);
                    carnetGrid.Children.Add(linematrizr1, 0, 2);
                    Grid.SetColumnSpan(linematrizr1, 2);
                    carnetGrid.Children.Add(linematrizr2, 0, 4);
                    Grid.SetColumnSpan(linematrizr2, 2);

                    framecontent.Content = carnetGrid;
                    // Header and content frames are added as separate siblings, so their order in
                    // stkCarnet pairs each header with its card.
                    stkCarnet.Children.Add(frameheader);
                    stkCarnet.Children.Add(framecontent);
                }


                var btn = new Button
                {
                    Text = "Visualizar boletos em pdf",
                    TextColor = Color.FromHex("#707070"),
                    CornerRadius = 8,
                    BorderColor = Color.FromHex("#707070"),
                    BorderWidth = 2.0,
                    BackgroundColor = Color.Transparent
                };
                // The PDF URL travels in CommandParameter and is read back by
                // BtnSeeCarnet_Clicked.
                btn.CommandParameter = carnet.Pdf;
                btn.Clicked += BtnSeeCarnet_Clicked;
                stkCarnet.Children.Add(btn);


                stkCarnet.IsVisible = true;
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, nameof(MinhaConta) + "." + nameof(LoadPage));
            }
        }

        /// <summary>
        /// Builds a Uri from the button's CommandParameter text and hands it to the system
        /// launcher. A malformed URL throws in the Uri constructor and is logged.
        /// </summary>
        private void BtnSeeCarnet_Clicked(object sender, EventArgs e)
        {
            try
            {
                var bt = (Button)sender;
                Launcher.OpenAsync(new Uri($"{bt.CommandParameter}"));
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, nameof(MinhaConta) + "." + nameof(BtnSeeCarnet_Clicked));
            }


        }
        /// <summary>
        /// sender is the barcode string from CommandParameter; a null becomes an empty string
        /// before it is copied. The toast confirms the copy.
        /// </summary>
        private async void Gesture_Tapped(object sender)
        {
            try
            {
                await Clipboard.SetTextAsync($"{((string)sender) ?? ""}");
                DependencyService.Get<IToastMessage>().shortAlert("Código copiado");
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, nameof(MinhaConta) + "." + nameof(Gesture_Tapped));
            }


        }

        private async void BtnBePremiumOnClicked(object sender, EventArgs e)
        {
            // Android users get a modal ChoosePayment page; other platforms push AppPayment onto
            // the navigation stack.
            if (Device.RuntimePlatform == "Android")
            {
                await Navigation.PushModalAsync(new ChoosePayment());
            }
            else
            {
                await Navigation.PushAsync(new AppPayment());
            }
        }



        private void BtnEditCancelarClicked(object sender, EventArgs e)
        {
            SwitchPageToEdit(false);
        }

        private void BtnEditClicked(object sender, EventArgs e)
        {
            SwitchPageToEdit();
        }

        /// <summary>
        /// After a connectivity check, PaymentType.Google plans open AppPayment and all others open
        /// Payment with true and three nulls. The analytics event fires only after the modal push
        /// completes.
        /// </summary>
        private async void BtnAlterarPlanoClicked(object sender, EventArgs e)
        {
            if (!await SessionManager.CheckNetThenShowToast())
                return;

            if (_parentModel.Plan?.PaymentType == PaymentType.Google)
            {
                await Navigation.PushModalAsync(new AppPayment());
            }
            else
            {
                await Navigation.PushModalAsync(new Payment(true, null, null, null));
            }

            AnalyticsService.TrackEvent(PageCategory.MyAccount, EventCategory.AlterPlanClicked);
        }

        /// <summary>
        /// Cancellation asks for confirmation first. The branches are then tried in order:
        /// PaymentType.Google, then Apple, then Carnet, then IsFenneriaPayment, then
        /// ShowAutoCancelPlan, and CancelPlan otherwise. Plan is read without a null check here.
        /// </summary>
        private async void BtnCancelarPlanoClicked(object sender, EventArgs e)
        {
            if (!await SessionManager.CheckNetThenShowToast())
                return;

            AnalyticsService.TrackEvent(PageCategory.MyAccount, EventCategory.CancelClicked);

            if (!await DisplayAlert(Resources.AppResources.AlertTitleCancelation, Resources.AppResources.MyAccountAlertTextCancelation, Resources.AppResources.AlertBtnYes, Resources.AppResources.AlertBtnNo))
                return;

            // Store-billed plans can't be cancelled in the app, so the browser opens the store's
            // own subscription help page.
            if (_parentModel.Plan.PaymentType == PaymentType.Google)
            {
                await Browser.OpenAsync(
                    "https://support.google.com/googleplay/answer/7018481?co=GENIE.Platform%3DAndroid&hl=pt-BR");
            }
            else if (_parentModel.Plan.PaymentType == PaymentType.Apple)
            {
                await Browser.OpenAsync(
                    "https://support.apple.com/pt-br/HT202039");
            }
            else if (_parentModel.Plan.PaymentType == PaymentType.Carnet)
            {
                await CancelCarnet();
            }
            else if (_parentModel.IsFenneriaPayment)
            {
                await CancelFenneriaUser();
            }
            else if (_parentModel.ShowAutoCancelPlan)
            {
                await Navigation.PushModalAsync(new Cancellation());
            }
            else
                await Navigation.PushModalAsync(new CancelPlan());
        }

        /// <summary>
        /// Carnet plans that allow cancelling go to the Cancellation page; the rest go to
        /// CancelPlan.
        /// </summary>
        private async Task CancelCarnet()
        {
            if (_parentModel.Plan.CanCancel)
            {
                await Navigation.PushModalAsync(new Cancellation());
            }
            else
                await Navigation.PushModalAsync(new CancelPlan());
        }

        /// <summary>
        /// Asks PartnerBusiness to cancel the partner user by Plan.PartnerInternalUserId. There are
        /// three alerts: success, a false result, and an exception, each with its own message.
        /// </summary>
        private async Task CancelFenneriaUser()
        {
            var sucess = false;

            try
            {
                sucess = await PartnerBusiness.CancelFenneriaUser(_parentModel.Plan.PartnerInternalUserId);

                if (sucess)
                {

                    await DisplayAlert(Resources.AppResources.AlertTitleDone, Resources.AppResources.MyCancelSolnoto, Resources.AppResources.AlertBtnOk);
                }
                else
                {
                    await DisplayAlert(Resources.AppResources.AlertTitleErrorOops, Resources.AppResources.MyCancelSolnotoError, Resources.AppResources.AlertBtnOk);
                }
            }
            catch (Exception)
            {
                await DisplayAlert(Resources.AppResources.AlertTitleErrorOops,  Resources.AppResources.MyCancelSolnotoErrorCancel, Resources.AppResources.AlertBtnOk);
            }
        }

        /// <summary>
        /// Toggles between the read-only stack and the edit stack. Entering edit mode needs a
        /// connection and refills every editor from _parentModel, so unsaved edits from an earlier
        /// visit are dropped.
        /// </summary>
        private async void SwitchPageToEdit(bool isEdit = true)
        {
            try
            {
                if (isEdit && !await SessionManager.CheckNetThenShowToast())
                    return;

                if (isEdit)
                {
                    editName.Text = _parentModel.Name.DecryptString();
                    editGen.SelectedItem = _parentModel.Gender.DecryptString();
                    emailUsuario.Text = _parentModel.Email;
                    // Pickers get their item lists before SelectedItem is set below; a selection
                    // can only match an item that is already in the list.
                    birthDay.ItemsSource = StringArrays.StringDays();
                    birthMonth.ItemsSource = StringArrays.StringMonths();
                    birthYear.ItemsSource = StringArrays.StringYears();

                    stkEdit.IsVisible = true;
                    stkDefault.IsVisible = false;

                    // Birth date is read back from the label's "dd/MM/yyyy" text, not from the
                    // model. For example, "05/03/1990" selects "05", "03" and "1990".
                    var birthDateFull = lblBirthDate.Text;
                    // When the text is shorter than 10 characters, the pickers stay unselected
                    // while the edit stack is already shown. For null text the comparison is false
                    // and the ?. calls leave the selections null.
                    if (birthDateFull?.Length < 10)
                        return;

                    birthDay.SelectedItem = birthDateFull?.Substring(0, 2);
                    birthMonth.SelectedItem = birthDateFull?.Substring(3, 2);
                    birthYear.SelectedItem =  birthDateFull?.Substring(6, 4);
                }
                else
                {
                    stkEdit.IsVisible = false;
                    stkDefault.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, nameof(MinhaConta) + "." + nameof(SwitchPageToEdit));
            }
        }

        /// <summary>
        /// Saves the edit form. It checks connectivity, makes sure a parent is loaded, validates
        /// the phone length and birth date, writes the encrypted fields into _parentModel, and
        /// saves. A non-blank result from ParentBusiness.Save counts as success.
        /// </summary>
        private async void BtnEditGravar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                Loading.IsVisible = true;
                if (_parentModel == null)
                    _parentModel = SessionManager.GetParentFromSession();

                if (_parentModel == null)
                    return;

                // Phone must have at least 5 characters; a null field counts as length 0.
                if ((txtTelephoneFulledit.Text?.Length ?? 0) < 5)
                {
                    await DisplayAlert(Resources.AppResources.AlertTitleAdvise,
                        Resources.AppResources.NewAccountValidateTelephoneFullNumber, Resources.AppResources.AlertBtnOk);
                    Loading.IsVisible = false;
                    return;
                }

                // The exact "dd/MM/yyyy" parse rejects impossible dates such as 31/02/2000 and any
                // empty picker, before Convert.ToInt32 below could fail on them.
                if (!DateTime.TryParseExact($"{birthDay.SelectedItem}/{birthMonth.SelectedItem}/{birthYear.SelectedItem}", "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    await DisplayAlert(Resources.AppResources.AlertTitleAdvise,
                        Resources.AppResources.NewAccountDateBirth, Resources.AppResources.AlertBtnOk);
                    Loading.IsVisible = false;
                    return;
                }

                lblNome.Text = editName.Text;
                // Name, phone and gender are encrypted before they are stored, to match the
                // DecryptString calls in LoadPage and SwitchPageToEdit.
                _parentModel.Name = editName.Text.EncryptString();
                lblEmail.Text = _parentModel.Email = emailUsuario.Text;
                lbltelefone.Text = txtTelephoneFulledit.Text;
                _parentModel.PhoneNumber = txtTelephoneFulledit.Text.EncryptString();
                _parentModel.Gender = editGen.SelectedItem?.ToString().EncryptString();
                _parentModel.Platform = Device.RuntimePlatform;
                _parentModel.Origin = Origin.AlvaRo;
                // One day is added before storing, and the label shows the date minus that day.
                // Picking 05/03/1990 stores 06/03/1990 and still shows 05/03/1990.
                var dataNascimento = new DateTime(Convert.ToInt32(birthYear.SelectedItem),
                    Convert.ToInt32(birthMonth.SelectedItem), Convert.ToInt32(birthDay.SelectedItem)).AddDays(1);
                _parentModel.BirthDay = dataNascimento;
                lblBirthDate.Text = dataNascimento.AddDays(-1).ToString("dd/MM/yyyy");
                
                if (!string.IsNullOrWhiteSpace(await ParentBusiness.Save(_parentModel)))
                {
                    // The session copy is replaced only after a successful save, so other pages
                    // read the new data only on success.
                    SessionManager.UpdateParentInSession(_parentModel);
                    SwitchPageToEdit(false);
                    Loading.IsVisible = false;
                    await DisplayAlert(Resources.AppResources.AlertTitleGreat, Resources.AppResources.AlertTextDataAltered,
                        Resources.AppResources.AlertBtnOk);
                    AnalyticsService.TrackEvent(PageCategory.MyAccount, EventCategory.Updated);
                }
                else
                {
                    Loading.IsVisible = false;
                    await DisplayAlert(Resources.AppResources.AlertTitleErrorOops,
                        Resources.AppResources.AlertTextAnErrorOcurred + " " + Resources.AppResources.AlertTextPleaseDoItAgain,
                        Resources.AppResources.AlertBtnOk);
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, nameof(MinhaConta) + "." + nameof(BtnEditGravar_Clicked));
            }

        }

        /// <summary>
        /// Picks an image, uploads it under a new GUID-based ".png" name, sets that name on a fresh
        /// session parent and saves it. The picture's source comes from that parent's
        /// ProfilePictureUrl.
        /// </summary>
        private async void ChangePicture()
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                // Photo permission is requested when it is not already granted; the picker is
                // opened either way.
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos) !=
                    PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                }

                var newFile = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
                LoadingImage.IsVisible = true;
                // A null stream means nothing was picked. The finally block still hides the
                // loading indicator this method just showed.
                if (newFile == null)
                    return;

                // A fresh session copy is used here, not _parentModel, so unsaved edits held in
                // _parentModel are not sent with the picture change.
                var parent = SessionManager.GetParentFromSession();
                var imageName = Guid.NewGuid() + ".png";

                await ImageManager.UploadImage(newFile, imageName);

                parent.ProfilePictureName = imageName;

                if (!string.IsNullOrWhiteSpace(await ParentBusiness.Save(parent)))
                {
                    SessionManager.UpdateParentInSession(parent);

                    parentPicture.Source = parent.ProfilePictureUrl;

                    await DisplayAlert(Resources.AppResources.AlertTitleDone, Resources.AppResources.AlertTextImageAltered, Resources.AppResources.AlertBtnOk);
                }
                else
                    await DisplayAlert(Resources.AppResources.AlertTitleErrorOops,
                        Resources.AppResources.AlertTextAnErrorOcurred + " " + Resources.AppResources.AlertTextPleaseDoItAgain, Resources.AppResources.AlertBtnOk);

            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, nameof(MinhaConta) + "." + nameof(ChangePicture));
            }
            finally
            {
                LoadingImage.IsVisible = false;
            }
        }

        /// <summary>
        /// Returns to the root page of the navigation stack.
        /// </summary>
        private async void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Needs a connection, then pushes the password page and records the click under the
        /// ForgotPassword category.
        /// </summary>
        private async void AlterarSenha_OnTapped(object sender, EventArgs e)
        {
            if (!await SessionManager.CheckNetThenShowToast())
                return;

            await Navigation.PushAsync(new NovaSenha());
            AnalyticsService.TrackEvent(PageCategory.ForgotPassword, EventCategory.Clicked);
        }

        /// <summary>
        /// Wraps the default back handling; on an exception it logs and returns false, so the back
        /// press is not marked as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, nameof(MinhaConta) + "." + nameof(OnBackButtonPressed));
                return false;
            }
        }

        /// <summary>
        /// Sets the change and cancel buttons' visibility from the plan and always returns true.
        /// The checks run in order: a canceled status hides both buttons; Google, Apple and Carnet
        /// plans show cancel and leave the change button untouched; Partner plans hide both; any
        /// other plan shows both only when CanChangePlan is true.
        /// </summary>
        public bool CanChangePlanandIsInAppPurchase()
        {
            if (_parentModel.Plan?.Status == PCL.Enums.PlanStatus.Canceled)
            {
                btnAlterarPlano.IsVisible = btnCancelarPlano.IsVisible = false;
                return true;
            }
            else if (_parentModel.Plan?.PaymentType == PaymentType.Google || _parentModel.Plan?.PaymentType == PaymentType.Apple || _parentModel.Plan?.PaymentType == PaymentType.Carnet)
            {
                btnCancelarPlano.IsVisible = true;
                return true;
            }
            else if (_parentModel.Plan?.PaymentType == PaymentType.Partner)
            {
                btnAlterarPlano.IsVisible = btnCancelarPlano.IsVisible = false;
                return true;
            }


            btnAlterarPlano.IsVisible = btnCancelarPlano.IsVisible = _parentModel.CanChangePlan;

            return true;
        }

        /// <summary>
        /// Needs a connection, then opens the terms-of-use PDF through the system launcher.
        /// </summary>
        private async void tapTerms_Tapped(object sender, EventArgs e)
        {
            if (!await SessionManager.CheckNetThenShowToast())
                return;

            await Launcher.OpenAsync(
                new Uri("https://www.portal.example/" + "docs/TermoDeUso.pdf"));
        }

        /// <summary>
        /// Same as tapTerms_Tapped, for the terms link shown in edit mode.
        /// </summary>
        private async void tapTermsEdit_Tapped(object sender, EventArgs e)
        {
            if (!await SessionManager.CheckNetThenShowToast())
                return;

            await Launcher.OpenAsync(
                new Uri("https://www.portal.example/" + "docs/TermoDeUso.pdf"));
        }
    }
}
