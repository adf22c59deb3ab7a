/*
 * Switches the page between a device-and-slogan view and a message panel, opens the matching app
 * store page from that panel, and restores the first view when the hardware back button is
 * pressed.
 */
using System;
using Guardian.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScreenParent : ContentPage
	{
		public ScreenParent ()
		{
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent ();

			btnChildStore.Clicked += btnChildStore_Clicked;
		}

		private async void btnLoginAcess_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new Login());
		}

		private void btnChildStore_Clicked(object sender, EventArgs e)
		{
			// The chained assignment hides both the device list and the slogan at once, leaving
			// only the message panel visible.
			stkDevices.IsVisible = imgslogan.IsVisible = false;
			stkMensagem.IsVisible = true;
		
		}

		private async void btnDownloadChild_Clicked(object sender, EventArgs e)
		{
			// Launch the specified URL in the system browser.
			if (Device.RuntimePlatform == "Android")
			{
				await Xamarin.Essentials.Browser.OpenAsync("https://play.google.com/store/apps/details?id=APP_PACKAGE_ID");
			}
			else
			{
				// Any platform other than Android reaches this branch, not only iOS.
				await Xamarin.Essentials.Browser.OpenAsync("https://apps.apple.com/app/APP_STORE_ID");

			}
		}

        protected override bool OnBackButtonPressed()
        {
			try
			{
				imgslogan.IsVisible = stkDevices.IsVisible = true;
				stkMensagem.IsVisible = false;

				// Returning true consumes the back press, so the page stays open; after an
				// exception, false lets the default back navigation run.
				return true;

			}
			catch (Exception ex)
			{
				SessionManager.CheckNetThenLog(ex, "ScreenParent.OnBackButtonPressed", true);
				return false;
			}
		}
	}
}
