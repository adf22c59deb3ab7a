/*
 * Shows the in-app purchase plans and runs their purchase flow. On construction the page asks
 * InAppPurchase for product info, writes each known product's localized price onto its monthly or
 * annual buy button, and stores the product ID in that button's CommandParameter. All buy buttons
 * share BtnBuy_Clicked, which reads that ID back, so it depends on LoadPage having filled it. The
 * handler shows a loading indicator, checks whether the plan is already owned, and otherwise
 * purchases it and reacts to the returned status string.
 */
using System;
using Xamarin.Essentials;
using Guardian.Helpers;
using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Guardian
{
    public partial class AppPayment2 : ContentPage
    {
        /// <summary>
        /// Helper for returning to the start page after a purchase. It is separate from the page's
        /// inherited Navigation property, which BtnPartner_Clicked uses to push a page.
        /// </summary>
        private readonly Navigation _navigation = new Navigation();

        public AppPayment2()
        {
            InitializeComponent();

            // LoadPage is async void, so the constructor returns before prices arrive and the page
            // first shows the buttons' markup text.
            LoadPage();
        }

        private async void LoadPage()
        {
            try
            {
                // On iOS frmNoShowiOS is hidden and lblInformation keeps its markup text. Other
                // platforms get the Android-specific payment information text instead.
                bool isIosDevice = Device.RuntimePlatform == Device.iOS;

                if (isIosDevice) frmNoShowiOS.IsVisible = false;
                else lblInformation.Text = AppResources.AppPaymentAdditionalPaymentInformationAndroid;

                var productsInfo = await InAppPurchase.GetProductsInfo();

                // A null product list means the store could not be reached. The alert names the
                // platform's store, and every button keeps its markup text and CommandParameter.
                if (productsInfo == null)
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentNoConnectionToPaymentService + " " + (isIosDevice ? AppResources.AppPaymentNoConnectionToApple : AppResources.AppPaymentNoConnectionToGoogle) + ", " + AppResources.AlertTextPleaseDoItAgainLater + ".", AppResources.AlertBtnOk);
                    return;
                }

                // IDs not matched by the switch are ignored. Only the three monthly products set a
                // name label, and only on iOS, with a null name shown as empty text. Button text
                // is the price plus a plan suffix, e.g. a price of "4.99" followed by
                // AppPaymentPlanMonth.
                foreach (var product in productsInfo)
                {
                    switch (product.ProductID)
                    {
                        case "alvaro.prd.premiumunlimited.browser":
                            if (isIosDevice) lblUnlimitedBrowser.Text = product.Name == null ? "" : product.Name;

                            btnBuyUnlimitedBrowserMonth.CommandParameter = "alvaro.prd.premiumunlimited.browser";
                            btnBuyUnlimitedBrowserMonth.Text = product.LocalizedPrice + AppResources.AppPaymentPlanMonth;
                            break;

                        case "alvaro.prd.premiumunlimited.browser.anual":
                                btnBuyUnlimitedBrowserYear.CommandParameter = "alvaro.prd.premiumunlimited.browser.anual";
                                btnBuyUnlimitedBrowserYear.Text = product.LocalizedPrice + AppResources.AppPaymentPlanAnual;
                                break;

                        case "alvaro.prd.premiumunlimited":
                            if (isIosDevice) lblUnlimited.Text = product.Name == null ? "" : product.Name;

                            btnBuyUnlimitedMonth.CommandParameter = "alvaro.prd.premiumunlimited";
                            btnBuyUnlimitedMonth.Text = product.LocalizedPrice + AppResources.AppPaymentPlanMonth;
                            break;

                        case "alvaro.prd.premiumunlimited.anual":
                            btnBuyUnlimitedYear.CommandParameter = "alvaro.prd.premiumunlimited.anual";
                            btnBuyUnlimitedYear.Text = product.LocalizedPrice + AppResources.AppPaymentPlanAnual;
                            break;

                        case "alvaro.prd.premium2devices":
                            if (isIosDevice) lbl2Devices.Text = product.Name == null ? "" : product.Name;

                            btnBuy2DevicesMonth.CommandParameter = "alvaro.prd.premium2devices";
                            btnBuy2DevicesMonth.Text = product.LocalizedPrice + AppResources.AppPaymentPlanMonth;
                            break;

                        case "alvaro.prd.premium2devices.anual":
                            btnBuy2DevicesYear.CommandParameter = "alvaro.prd.premium2devices.anual";
                            btnBuy2DevicesYear.Text = product.LocalizedPrice + AppResources.AppPaymentPlanAnual;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Load failures are only logged, with no alert, so the page stays with whatever
                // text was set before the exception.
                SessionManager.CheckNetThenLog(ex, "AppPayment.LoadPage");
            }
        }

        private async void BtnPartner_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new PartnerPayment());
            }
            catch (Exception ex)
            {
                // The alert is not awaited (discard), so logging runs without waiting for the user
                // to dismiss it.
                _ = DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AlertTextAnErrorOcurred + ", " + AppResources.AlertTextPleaseDoItAgainLater, AppResources.AlertBtnOk);
                SessionManager.CheckNetThenLog(ex, "AppPayment.BtnPartner_Clicked");
            }
        }

        /// <summary>
        /// Shared by every buy button. The product ID comes from the clicked button's
        /// CommandParameter, as set in LoadPage.
        /// </summary>
        private async void BtnBuy_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                string productId = button.CommandParameter.ToString();

                // Picks the loading indicator for the plan group. The default case covers the
                // two-device IDs and any other value.
                switch (productId)
                {
                    case "alvaro.prd.premiumunlimited.browser":
                    case "alvaro.prd.premiumunlimited.browser.anual":
                        loadingPremiumBrowser.IsVisible = true;
                        break;

                    case "alvaro.prd.premiumunlimited":
                    case "alvaro.prd.premiumunlimited.anual":
                        loadingPremium.IsVisible = true;
                        break;

                    default:
                        loading2Devices.IsVisible = true;
                        break;
                }

                // If CheckPurchase reports the product as already bought, it is not bought again.
                // The user is told and sent back to the start page.
                var planBought = await InAppPurchase.CheckPurchase(productId);

                if (planBought)
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentUserAlreadyHavePlan, AppResources.AlertBtnOk);
                    _navigation.RedirectToStartPageUpdatingSession(false);
                }
                else
                {
					// compra de app
					string purchaseResult = await InAppPurchase.MakePurchase(productId);

					// MakePurchase reports its outcome as a status string. Only "Bought" tracks
					// the new-plan events and redirects. The other listed statuses each show their
					// own alert, and any unlisted status shows nothing.
					if (purchaseResult.Equals("Bought"))
					{
						AppsFlyerService.TrackEvent(AppsFlyerEvent.NewPlan);
						AnalyticsService.TrackEvent(PageCategory.Payment, EventCategory.NewPlan);

						await DisplayAlert(AppResources.AlertTitleCongratulations, AppResources.AppPaymentUserBought, AppResources.AlertBtnOk);
						_navigation.RedirectToStartPageUpdatingSession(false);
					}
					else
					{
						if (purchaseResult.Equals("NotConnected"))
							await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentUnableToConnect, AppResources.AlertBtnOk);

						else if (purchaseResult.Equals("Cancelled"))
							await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentOperationCanceled, AppResources.AlertBtnOk);

						else if (purchaseResult.Equals("Null"))
							await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentPaymentError, AppResources.AlertBtnOk);
					}
				}
            }
            catch (Exception ex)
            {
                // Exceptions, including a null CommandParameter or a failed purchase call, end in
                // a generic payment error alert and a log entry.
                await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AppPaymentPaymentError2, AppResources.AlertBtnOk);
                SessionManager.CheckNetThenLog(ex, "AppPayment.BtnBuy_Clicked");
            }
            finally
            {
                // Runs on every path and hides all three indicators through chained assignment,
                // whichever one was shown.
                loadingPremiumBrowser.IsVisible = loadingPremium.IsVisible = loading2Devices.IsVisible = false;
            }
        }

        private async void TermsOfUse_Tapped(object sender, EventArgs e)
        {
            // Stops when the network check fails; any toast is left to CheckNetThenShowToast.
            if (await SessionManager.CheckNetThenShowToast() == false)
                return;

            // Opens the terms-of-use document through the platform's default handler for the URI.
            await Launcher.OpenAsync(new System.Uri("https://www.parentalshield.example/docs/TermoDeUso.pdf"));
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Delegates to the base behaviour. If that throws, the exception is logged and
                // false is returned, the value meaning the press was not handled here.
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "AppPayment.OnBackButtonPressed");

                return false;
            }
        }
    }
}
