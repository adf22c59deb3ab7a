/*
 * Shows the subscription plans with their store prices and runs the in-app purchase for the plan
 * the user taps. The constructor queues LoadPage on the main thread. LoadPage fetches product info
 * and writes each price and product ID into a plan button. Buy_Clicked reads that ID back from the
 * button's CommandParameter, so a purchase can only start after LoadPage has filled the button.
 * The page also opens the terms-of-use PDF and, on Android, shows a close button that pops this
 * modal page.
 */
using System;
using Guardian.Helpers;
using Guardian.Resources;
using Guardian.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Guardian.PCL.Models;
using Guardian.PCL.Enums;

namespace Guardian
{
    public partial class AppPayment : ContentPage
    {
        /// <summary>
        /// Used to send the user back to the start page with a refreshed session, both after a
        /// successful purchase and when the plan is already owned.
        /// </summary>
        private readonly Navigation _navigation = new Navigation();

        public bool GoToYouTube { get; set; }

        public AppPayment()
        {
            InitializeComponent();

            // The returned task is not awaited, so the constructor returns before prices arrive.
            // Until then the buttons carry no product ID, and Buy_Clicked answers with a "still
            // connecting" toast.
            Device.InvokeOnMainThreadAsync(LoadPage);
        }

        async Task LoadPage()
        {
            try
            {
                // The close handler is attached only on Android. On other platforms the button
                // keeps whatever visibility the XAML gives it.
                if (Device.RuntimePlatform == "Android")
                {
                    BtnClose.Clicked += BtnClose_Clicked;
                    BtnClose.IsVisible = true;
                }

                // The free-trial labels are shown only on iOS and hidden on every other platform.
                Lbl7DaysFree.IsVisible = Lbl7DaysFree2.IsVisible = Lbl7DaysFree3.IsVisible = Device.RuntimePlatform == "iOS";

                // All three plan spinners run during the store query. The finally block turns them
                // off on every exit path, including the early return when products is null.
                LoadingBasic.IsRunning = LoadingBasic.IsVisible =
                LoadingMedium.IsRunning = LoadingMedium.IsVisible =
                LoadingComplete.IsRunning = LoadingComplete.IsVisible = true;

                var products = await InAppPurchase.GetProductsInfo();

                bool IsiOS = Device.RuntimePlatform == "iOS";
                // A null product list is treated as no connection to the store. The message names
                // Apple on iOS and Google otherwise, and the buttons are left without prices or
                // IDs.
                if (products == null)
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentNoConnectionToPaymentService + " " + (IsiOS ? AppResources.AppPaymentNoConnectionToApple : AppResources.AppPaymentNoConnectionToGoogle) + ", " + AppResources.AlertTextPleaseDoItAgainLater + ".", AppResources.AlertBtnOk);
                    return;
                }

                // Each known product ID fills exactly one button: monthly or annual for the basic,
                // medium or complete tier. Unknown IDs are ignored. For example, premium2devices
                // with LocalizedPrice "$4.99" sets BtnMonthlyPriceBasic to "$4.99/" followed by
                // the month text.
                foreach (var o in products)
                {
                    switch (o.ProductID)
                    {
                        case "alvaro.prd.premium2devices":
                        {
                            BtnMonthlyPriceBasic.Text = o.LocalizedPrice + "/" + AppResources.NewAccountInputMonth;
                            BtnMonthlyPriceBasic.CommandParameter = o.ProductID; break;
                        }
                        case "alvaro.prd.premium2devices.anual":
                        {
                            BtnAnnualPriceBasic.Text = o.LocalizedPrice + "/" + AppResources.NewAccountInputYear;
                            BtnAnnualPriceBasic.CommandParameter = o.ProductID; break;
                        }
                        case "alvaro.prd.premiumunlimited":
                        {
                            BtnMonthlyPriceMedium.Text = o.LocalizedPrice + "/" + AppResources.NewAccountInputMonth;
                            BtnMonthlyPriceMedium.CommandParameter = o.ProductID; break;
                        }
                        case "alvaro.prd.premiumunlimited.anual":
                        {
                            BtnAnnualPriceMedium.Text = o.LocalizedPrice + "/" + AppResources.NewAccountInputYear;
                            BtnAnnualPriceMedium.CommandParameter = o.ProductID; break;
                        }
                        case "alvaro.prd.premiumunlimited.browser":
                        {
                            BtnMonthlyPriceComplete.Text = o.LocalizedPrice + "/" + AppResources.NewAccountInputMonth;
                            BtnMonthlyPriceComplete.CommandParameter = o.ProductID; break;
                        }
                        case "alvaro.prd.premiumunlimited.browser.anual":
                        {
                            BtnAnnualPriceComplete.Text = o.LocalizedPrice + "/" + AppResources.NewAccountInputYear;
                            BtnAnnualPriceComplete.CommandParameter = o.ProductID; break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppPayment.LoadPage", true);
            }
            finally
            {
                LoadingBasic.IsRunning = LoadingBasic.IsVisible =
                LoadingMedium.IsRunning = LoadingMedium.IsVisible =
                LoadingComplete.IsRunning = LoadingComplete.IsVisible = false;
            }
        }

        private async void Buy_Clicked(object sender, EventArgs e)
        {
            // This placeholder keeps the finally block from touching a null indicator when an
            // exception happens before a plan spinner is chosen.
            ActivityIndicator mgLoading = new ActivityIndicator();

            try
            {
                var button = (Button)sender;
                var productId = button.CommandParameter?.ToString();

                // An empty ID means LoadPage has not yet set this button's CommandParameter,
                // either because it is still loading or because the store query failed.
                if (string.IsNullOrEmpty(productId))
                {
                    DependencyService.Get<IToastMessage>().longAlert(AppResources.AppPaymentStillConnecting + " " + (Device.RuntimePlatform == "Android" ? AppResources.AppPaymentTheGoogle : AppResources.AppPaymentTheApple) + ". " + AppResources.AppPaymentWaitAbitMore);
                    return;
                }

                // Picks the spinner that belongs to the tapped plan. The default branch covers the
                // browser products and any other ID.
                switch (productId)
                {
                    case "alvaro.prd.premium2devices":
                    case "alvaro.prd.premium2devices.anual":
                        mgLoading = LoadingBasic;
                        break;
                    case "alvaro.prd.premiumunlimited":
                    case "alvaro.prd.premiumunlimited.anual":
                        mgLoading = LoadingMedium;
                        break;
                    default:
                        mgLoading = LoadingComplete;
                        break;
                }

                mgLoading.IsRunning = mgLoading.IsVisible = true;

                // A plan that is already owned is not bought again. The user is told and sent to
                // the start page.
                if (await InAppPurchase.CheckPurchase(productId))
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentUserAlreadyHavePlan, AppResources.AlertBtnOk);
                    _navigation.RedirectToStartPageUpdatingSession(false);
                    return;
                }

                string MakePurchase = await InAppPurchase.MakePurchase(productId);
                // MakePurchase reports its outcome as a string. Only "Bought" records the
                // AppsFlyer and analytics events and redirects. A string that matches none of the
                // four branches shows no message.
                if (MakePurchase.Equals("Bought"))
                {
                    AppsFlyerService.TrackEvent(AppsFlyerEvent.NewPlan);
                    AnalyticsService.TrackEvent(PageCategory.Payment, EventCategory.NewPlan);

                    await DisplayAlert(AppResources.AlertTitleCongratulations, AppResources.AppPaymentUserBought, AppResources.AlertBtnOk);
                    _navigation.RedirectToStartPageUpdatingSession(false);

                    return;
                }
                else if (MakePurchase.Equals("NotConnected"))
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentUnableToConnect, AppResources.AlertBtnOk);
                    return;
                }
                else if (MakePurchase.Equals("Cancelled"))
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentOperationCanceled, AppResources.AlertBtnOk);
                    return;
                }
                else if (MakePurchase.Equals("Null"))
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentPaymentError, AppResources.AlertBtnOk);
                }
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppPayment.Buy_Clicked", true);
            }
            finally
            {
                // Only the chosen spinner is hidden. For an empty ID, this is the unused
                // placeholder.
                mgLoading.IsVisible = false;
                mgLoading.IsRunning = false;
            }
        }

        private async void TermsOfUse_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The method stops here when the network check returns false.
                if (!await SessionManager.CheckNetThenShowToast(true))
                    return;

                // The document path is appended straight onto SessionManager.URL, so that base URL
                // must end with a slash.
                await Launcher.OpenAsync(new Uri(SessionManager.URL + @"docs/TermoDeUso.pdf"));
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppPayment.Handle_Tapped", true);
            }
        }

        /// <summary>
        /// PopModalAsync assumes this page was pushed as a modal.
        /// </summary>
        private async void BtnClose_Clicked(object sender, EventArgs e) => await Navigation.PopModalAsync();
    }
}
