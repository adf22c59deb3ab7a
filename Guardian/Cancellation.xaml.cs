using System;
using Guardian.PCL.Business;
using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian
{
    // Cancels in the app a plan that can be canceled (MinhaConta): the reason, the carnet's boletos, then the plan; back to a fresh MinhaConta
    public partial class Cancellation : ContentPage
    {
        public Cancellation()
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
                var parent = SessionManager.GetParentFromSession();
                var canceled = (parent.Plan.PaymentType != PaymentType.Carnet || await PaymentBusiness.TestCancelCarnet(parent.Plan.CarnetId))
                    && await PaymentBusiness.Cancel(new PaymentCancelLogModel { ParentId = parent._id, Reason = pickReason.SelectedItem.ToString(), OtherText = txtOther.Text });
                Loading.IsVisible = false;

                if (!canceled)
                {
                    await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.MyCancelSolnotoError, AppResources.AlertBtnOk);
                    return;
                }

                SessionManager.UpdateParentInSession(await ParentBusiness.GetByIdNoCache(parent._id) ?? parent);
                await DisplayAlert(AppResources.AlertTitleDone, AppResources.MyCancelSolnoto, AppResources.AlertBtnOk);

                await Navigation.PopModalAsync();
                var navigation = Application.Current.MainPage.Navigation;
                await navigation.PopAsync();
                await navigation.PushAsync(new MinhaConta());
            }
            catch (Exception ex)
            {
                Loading.IsVisible = false;
                SessionManager.CheckNetThenLog(ex, nameof(Cancellation) + "." + nameof(BtnConfirm_Clicked));
            }
        }

        async void BtnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
