using System;
using System.Collections.Generic;
using System.Linq;
using Guardian.Helpers;
using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian
{
    // The parent's home: the children of the session's parent, and the pages of the chosen child
    public partial class NewHome : ContentPage
    {
        readonly Navigation _navigation = new Navigation();
        List<ChildModel> _childs = new List<ChildModel>();
        ChildModel _childModel;

        public NewHome()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadPage();
        }

        void LoadPage()
        {
            try
            {
                var parentModel = SessionManager.GetParentFromSession();
                if (string.IsNullOrWhiteSpace(parentModel?.Email))
                {
                    _navigation.RedirectToStartPage();
                    return;
                }

                lblParent.Text = parentModel.Name.DecryptString();
                _childs = parentModel.Childs.Where(c => c.DeleteDate == null).ToList();
                _childs.ForEach(c => c.Name = c.Name.DecryptString());
                lstChildren.ItemsSource = _childs;
                lblNoChild.IsVisible = !_childs.Any();
                stkChild.IsVisible = _childModel != null && _childs.Any(c => c._id == _childModel._id);
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "NewHome.LoadPage");
            }
        }

        void LstChildren_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            _childModel = (ChildModel)e.Item;
            lblChild.Text = _childModel.Name;
            stkChild.IsVisible = true;
        }

        async void BtnPremium_Clicked(object sender, EventArgs e) => await Navigation.PushModalAsync(new ChoosePayment());

        async void BtnLimiteOnboarding_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new LimiteOnboarding(_childModel._id));

        async void BtnEmergencyUnlock_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new EmergencyUnlock());

        async void BtnAppsUsage_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new AppsUsageDetail(_childModel._id));

        async void BtnInstalledApps_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new InstalledAppsHistory(_childModel._id));

        async void BtnLocation_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new Location(_childModel._id));

        async void BtnMinhaConta_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new MinhaConta());

        async void BtnConfigFilho_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ConfigFilho(_childModel._id));

        async void BtnConfigUso_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ConfigUso(_childModel._id));

        async void BtnBrowserHistory_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ConfigUso(_childModel._id, false, true));

        async void BtnQRCode_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new QRCode());

        async void BtnAlertHub_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new AlertHub(_childModel._id));

        async void BtnChat_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new MainChatPage(_childModel._id));

        async void BtnNotificationHub_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new NotificationHub());

        async void BtnYouTube_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new YouTube(_childModel._id));
    }
}
