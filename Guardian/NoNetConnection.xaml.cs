/*
 * A page with no navigation bar that lets the user retry the connection. When the check passes, it
 * replaces the app's main page with a new navigation stack rooted at the home page.
 */
using System;
using Guardian.PCL.Business;
using Guardian.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoNetConnection
    {
        public NoNetConnection()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            btn_Retry_Connection.Clicked += BtnRetryConnectionClicked;
        }

        async void BtnRetryConnectionClicked(object sender, EventArgs e)
        {
            if (await DeviceLogBusiness.CheckNet())
            {
                // Replacing MainPage drops this page instead of pushing over it, so the back
                // button cannot return here.
                Application.Current.MainPage = new NavigationPage(new NewHome());
            }
        }

        /// <summary>
        /// An exception from the base handling is logged, and false reports the press as not
        /// handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception e)
            {
                SessionManager.CheckNetThenLog(e, "NoNetConnection.OnBackButtonPressed");
                return false;
            }
        }
    }
}
