/*
 * Hosts the subscription web checkout in a WebView. The constructor builds the page URL from the
 * session parent's id and the plan arguments. After each completed navigation, two JavaScript
 * calls ask the loaded page whether a new plan was bought and whether the session should be
 * cleared. A new plan sends a tracking event; a clear request restarts the app with a refreshed
 * session, and otherwise the browser is revealed and the overlay hidden.
 */
using System;
using Guardian.Helpers;
using Guardian.Shared;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.Resources;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text;

namespace Guardian
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Payment : ContentPage
    {
        /// <summary>
        /// Kept as a field so WebView_OnNavigated can use it for the session-refreshing redirect.
        /// </summary>
        private readonly Navigation _navigation = new Navigation();

        public Payment(bool changePlan = false, string planId = null, string planInterval = null, string cupom = null)
        {
            InitializeComponent();
            try
            {


                // The overlay stays up until WebView_OnNavigated finishes its script checks.
                Loading.IsVisible = true;
                var parent = SessionManager.GetParentFromSession();

                var url = new StringBuilder("https://www.subscriptions-portal.example/");

                // With a coupon the payment path is used and the coupon appended. For example, id
                // "a1", planId "p2" and interval "month" with no coupon give
                // Subscription?id=a1&planid=p2&showonlyone=true&interval=month&porigin=<origin>.
                if (!string.IsNullOrWhiteSpace(cupom))
                {
                    url.Append("Subscription/Payment?id=" + parent._id + "&cupom=" + cupom);
                }
                else
                {
                    url.Append("Subscription?id=" + parent._id);
                }

                url.Append("&planid=" + planId + "&showonlyone=true");
                url.Append("&interval=" + planInterval);
                url.Append("&porigin=" + SessionManager.GetPlatformPaymentOrigin());

                // The change flag is added only if the caller asked for a change and the parent's
                // CanChangePlan allows it.
                if (changePlan && parent.CanChangePlan) url.Append("&change=true");

                browser.Source = url.ToString();
            }
            catch (Exception ex)
            {
                // On any failure, such as no parent in session, the page stays with the overlay
                // shown and no source set.
                SessionManager.CheckNetThenLog(ex, nameof(Payment), true);
            }
        }

        private async void ToolbarItemHome_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }


        private void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
        }

        private async void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                // Only a script result that bool.TryParse reads as true, such as "true" or "True",
                // triggers the event; null or other text is ignored.
                var setNewPlan = await browser.EvaluateJavaScriptAsync("NewPlan();");
                if (setNewPlan != null)
                {
                    var isNewPlan = false;

                    bool.TryParse(setNewPlan, out isNewPlan);

                    if (isNewPlan)
                        AppsFlyerService.TrackEvent(AppsFlyerEvent.NewPlan);
                }

                // This check runs after tracking, so a purchase is still tracked when the page
                // then redirects.
                var success = await browser.EvaluateJavaScriptAsync("TryClearSession();");
                if (success != null)
                {
                    var clearSession = false;
                    bool.TryParse(success, out clearSession);

                    if (clearSession)
                    {
                        // The early return leaves the browser hidden and the overlay shown while
                        // the redirect takes over.
                        _navigation.RedirectToStartPageUpdatingSession();
                        return;
                    }
                }

                browser.IsVisible = true;
                Loading.IsVisible = false;

            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(Payment)}.{nameof(WebView_OnNavigated)}", true);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(Payment)}.{nameof(OnBackButtonPressed)}", true);
                return false;
            }
        }
    }
}
