using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian
{
    // The plans and the ways to pay for one; opened as a modal by the pages that a plan gates
    public partial class ChoosePayment : ContentPage
    {
        readonly List<string> _intervals = new List<string> { PaymentInterval.Monthly, PaymentInterval.Annual };
        PlanModel _plan;

        public ChoosePayment()
        {
            InitializeComponent();
            pickInterval.ItemsSource = new List<string> { "Mensal", "Anual" };
            pickInterval.SelectedIndex = 0;
            Device.BeginInvokeOnMainThread(LoadPage);
        }

        async void LoadPage()
        {
            try
            {
                lstPlans.ItemsSource = (await PlanBusiness.GetAll())?.OrderBy(p => p.Price).ToList();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "ChoosePayment.LoadPage");
            }
            Loading.IsVisible = false;
        }

        void LstPlans_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            _plan = (PlanModel)e.Item;
            lblPlan.Text = _plan.Name;
            stkPay.IsVisible = true;
        }

        async void BtnCard_Clicked(object sender, EventArgs e) =>
            await CloseAndOpen(new Payment(false, _plan._id, _intervals[Math.Max(pickInterval.SelectedIndex, 0)], txtCupom.Text?.Trim()));

        async void BtnStore_Clicked(object sender, EventArgs e) => await CloseAndOpen(new AppPayment(), true);

        async void BtnPartner_Clicked(object sender, EventArgs e) => await CloseAndOpen(new AppPayment2());

        async void BtnClose_Clicked(object sender, EventArgs e) => await Navigation.PopModalAsync();

        // AppPayment closes itself with PopModalAsync on Android: it opens as a modal
        async Task CloseAndOpen(Page page, bool modal = false)
        {
            try
            {
                await Navigation.PopModalAsync();
                var navigation = Application.Current.MainPage.Navigation;
                await (modal ? navigation.PushModalAsync(page) : navigation.PushAsync(page));
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "ChoosePayment.CloseAndOpen");
            }
        }
    }
}
