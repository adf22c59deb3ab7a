using System;
using Guardian.PCL.Business;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian
{
    // Asks for the cancellation of a plan the app can't cancel itself (MinhaConta): the reason goes to the cancel log for the team
    public partial class CancelPlan : ContentPage
    {
        public CancelPlan()
        {
            InitializeComponent();
        }

        async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!await SessionManager.CheckNetThenShowToast())
                    return;

                if (pickReason.SelectedItem == null)
                {
                    await DisplayAlert(AppResources.AlertTitleAdvise, AppResources.CancelAlertChooseReason, AppResources.AlertBtnOk);
                    return;
                }

                Loading.IsVisible = true;
                await PaymentBusiness.SaveCancelLog(new PaymentCancelLogModel { ParentId = SessionManager.GetParentFromSession()?._id, Reason = pickReason.SelectedItem.ToString(), OtherText = txtOther.Text });
                Loading.IsVisible = false;

                if (!PaymentBusiness.HasNetConnection)
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.AlertTextAnErrorOcurred + " " + AppResources.AlertTextPleaseDoItAgain, AppResources.AlertBtnOk);
                    return;
                }

                await DisplayAlert(AppResources.AlertTitleDone, AppResources.CancelPlanAlertRequestSent, AppResources.AlertBtnOk);
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Loading.IsVisible = false;
                SessionManager.CheckNetThenLog(ex, nameof(CancelPlan) + "." + nameof(BtnConfirm_Clicked));
            }
        }

        async void BtnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
