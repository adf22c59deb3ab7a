/*
 * Guides adding a child device by scanning a QR code. The page animates a progress bar and wires
 * its buttons, and the next button checks connectivity and camera permission before pushing a
 * ZXing scanner. Each scan result is handled on the main thread. Text that fails to deserialize as
 * a DeviceModel counts as a failed read in _count, and after the third failure the scanner closes
 * and the invalid-code page opens. Any other result closes the scanner and opens NovoPerfil with
 * the raw JSON and the optional child id.
 */
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Guardian
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRCode : ContentPage
    {
        /// <summary>
        /// Null when the parameterless constructor is used; passed unchanged to QrCodeInvalid and
        /// NovoPerfil.
        /// </summary>
        private readonly string _childID;
        /// <summary>
        /// Counts failed reads for the page's lifetime; it is never reset, so failures from earlier
        /// scanner sessions carry over.
        /// </summary>
        private int _count;

        public QRCode()
        {
            InitializeComponent();
            LoadPage();
        }

        public QRCode(string childID)
        {
            InitializeComponent();
            _childID = childID;
            LoadPage();
        }

        private void AnimateProgress()
        {
            // Grows the step-two bar from width 80 to 160 when the page loads.
            new Animation(d => progress02.WidthRequest = d, 80, 160)
                .Commit(this, "step01", easing: Easing.CubicIn);
        }

        private void LoadPage()
        {
            btnNext.Clicked += BtnNext_Clicked;
            BtnShareAndroid.Clicked += BtnShareAndroid_Clicked;
            BtnShareiOS.Clicked += BtnShareiOS_Clicked;
            btnCantRead.Clicked += BtnCantRead_Clicked;

            AnimateProgress();

            AnalyticsService.TrackPage(PageCategory.QrCode);
        }

        private async void BtnCantRead_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new QrCodeInvalid(_childID));
        }

        private void BtnShareiOS_Clicked(object sender, EventArgs e)
        {
            // Shares fixed text plus the iOS store link; the Android button does the same with its
            // own store link.
            CrossShare.Current.Share(new ShareMessage
            {
                Text = $"{AppResources.QRCodeShareLinkText}\n {"https://apps.apple.com/app/id0000000000"}"
            });
        }

        private void BtnShareAndroid_Clicked(object sender, EventArgs e)
        {
            CrossShare.Current.Share(new ShareMessage
            {
                Text = $"{AppResources.QRCodeShareLinkText}\n {"https://play.google.com/store/apps/details?id=com.example.child"}"
            });
        }

        private void BtnSteps_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            // The step comes from the button's CommandParameter, e.g. "StepTwo"; an unknown value
            // just hides both step panels.
            ManageLayout(button.CommandParameter.ToString());
        }

        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            try
            {

                // Stops here when CheckNetThenShowToast reports no connection.
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) != PermissionStatus.Granted)
                {
                    // The alert comes before the first request so the user sees why the system
                    // prompt appears.
                    await DisplayAlert(AppResources.AlertTitleAdvise, AppResources.QRCodeCameraPermission,
                        AppResources.QRCodeCameraPermissionActvateNow);

                    var count = 0;
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

                    // Asks again while the result lacks a granted camera entry, at most three more
                    // times (four requests in all); the scanner opens afterwards whatever the
                    // final status.
                    while (count < 3 && (!results.ContainsKey(Permission.Camera) || results[Permission.Camera] != PermissionStatus.Granted))
                    {
                        results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                        count += 1;
                    }

                }

                var scan = new ZXingScannerPage();
                await Navigation.PushAsync(scan);

                // The handler is attached after the scanner is pushed and can fire repeatedly
                // while scanning continues, so each call is moved to the main thread for UI and
                // navigation work.
                scan.OnScanResult += result => {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var jsonDevice = result?.ToString();

                        if (!string.IsNullOrWhiteSpace(jsonDevice))
                        {
                            var message = AppResources.QRCodeInvalid;

                            try
                            {
                                // Only whether the text parses matters here; NovoPerfil later
                                // receives the raw JSON string, not this model.
                                var deviceModel = JsonConvert.DeserializeObject<DeviceModel>(jsonDevice);

                                if (deviceModel == null)
                                {
                                    // Starting from 0, the first and second bad reads return and
                                    // scanning continues; the third makes _count 3, which is over
                                    // 2, so the scanner stops.
                                    _count += 1;

                                    if (_count > 2)
                                    {
                                        await DisplayAlert(AppResources.AlertTitleErrorOops, message,
                                            AppResources.AlertBtnOk);

                                        scan.IsScanning = false;
                                        // The scanner is popped first so QrCodeInvalid takes its
                                        // place on the stack.
                                        await Navigation.PopAsync();
                                        await Navigation.PushAsync(new QrCodeInvalid(_childID));
                                    }

                                    return;

                                }
                            }
                            catch (Exception)
                            {
                                // Malformed JSON throws instead of returning null and is counted
                                // the same way.
                                _count += 1;

                                if (_count > 2)
                                {
                                    await DisplayAlert(AppResources.AlertTitleErrorOops, message,
                                        AppResources.AlertBtnOk);

                                    scan.IsScanning = false;
                                    await Navigation.PopAsync();
                                    await Navigation.PushAsync(new QrCodeInvalid(_childID));
                                }

                                return;

                            }

                        }

                        // Also reached by a null or blank result, which skips parsing entirely.
                        scan.IsScanning = false;
                        await Navigation.PopAsync();
                        Loading.IsVisible = true;
                        await Navigation.PushAsync(new NovoPerfil(jsonDevice, _childID));

                        AnalyticsService.TrackEvent(PageCategory.QrCode, EventCategory.AddedDevice);
                        Loading.IsVisible = false;
                    });
                };
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(QRCode)}.{nameof(BtnNext_Clicked)}",true);
            }
        }

        /// <summary>
        /// Looks up a child by the device IMEI. A match without a DeleteDate shows an alert, resets
        /// the app to the home page and returns true; lookup errors are logged and return false.
        /// </summary>
        private async Task<bool> CheckDeviceAlreadyAdded(DeviceModel deviceModel)
        {
            try
            {
                var child = await ChildBusiness.GetByImei(deviceModel.IMEI);

                if (child != null && child.DeleteDate == null)
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.QRCodeDeviceAlreadyAdded,
                        AppResources.AlertBtnOk);

                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new NewHome());

                    return true;
                }

                return false;

            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(QRCode)}.{nameof(CheckDeviceAlreadyAdded)}",true);
                return false;
            }


        }

        private void DoItLater_OnTapped(object sender, EventArgs e)
        {
            // Replaces the whole main page, dropping the current navigation stack, then records
            // the skip event.
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new NewHome());
            AnalyticsService.TrackEvent(PageCategory.QrCode, EventCategory.DoLater);
        }

        void ManageLayout(string step)
        {
            // Both panels are hidden first so that only the one for a known step name is shown.
            stkStep02.IsVisible = stkStep03.IsVisible = false;

            if (step == "StepTwo")
            {
                stkStep02.IsVisible = true;
                // Step two shrinks progress02 from 240 back to 160; step three grows progress03
                // from 160 to 240.
                new Animation(d => progress02.WidthRequest = d, 240, 160)
                    .Commit(this, "step02", easing: Easing.CubicIn);

            }
            else if (step == "StepThree")
            {
                stkStep03.IsVisible = true;

                new Animation(d => progress03.WidthRequest = d, 160, 240)
                    .Commit(this, "step03", easing: Easing.CubicIn);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Keeps the default back behaviour; on an exception, false leaves the press
                // unhandled.
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(QRCode)}.{nameof(OnBackButtonPressed)}", true);
                return false;
            }
        }
    }
}
