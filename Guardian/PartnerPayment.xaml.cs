/*
 * Lets a signed-in parent activate a partner-paid plan. The user picks a partner, enters a phone
 * number and, for most partners, a CPF or CNPJ, then presses validate. BtnValidate_Clicked shows
 * the loading overlay, runs ValidateForm, and sends the input to one of two lookup methods
 * depending on the picked entry. On a match, a lookup loads the local parent model into
 * _parentModel, replaces its Plan with an active partner plan, saves it through
 * ParentBusiness.UpdatePlan and restarts navigation at the start page; otherwise it shows an
 * alert. The picker and switch handlers only reshape the form between its two input layouts.
 */
using Guardian.Helpers;
using Guardian.PCL.Business;
using Guardian.PCL.Business.Partner;
using Guardian.PCL.Enums;
using Guardian.PCL.Models;
using Guardian.PCL.Models.Partner;
using Guardian.Resources;
using Guardian.Shared;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartnerPayment : ContentPage
    {
        /// <summary>
        /// Overwritten by SessionManager.GetLocalParentModel on each successful lookup, so that
        /// loaded value is what UpdatePlan and RedirectToStartPage receive.
        /// </summary>
        private ParentModel _parentModel = new ParentModel();

        public PartnerPayment()
        {
            InitializeComponent();

            btnValidate.Clicked += BtnValidate_Clicked;
            // Toggling swaps txtCPF between CPF and CNPJ input and clears its text.
            switcCnpj.Toggled += switcCnpj_Toggled;
        }

        #region Actions

        private async void BtnValidate_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The overlay is hidden in finally, so it goes away on every exit path, including
                // a failed validation or an exception.
                Loading.IsVisible = true;

                if (!await ValidateForm())
                    return;

                // This is an exact, case-sensitive string match; any other selection, including
                // none, goes to ValidateNextelUser.
                if ((string)pickpartners.SelectedItem == "Viva")
                    await ValidateWilaenUser();
                else
                    await ValidateNextelUser();
            }
            catch (Exception ex)
            {
                // Catching here matters because an exception escaping an async void handler cannot
                // be observed by any caller.
                SessionManager.CheckNetThenLog(ex, $"{nameof(PartnerPayment)}.{nameof(BtnValidate_Clicked)}", true);
            }
            finally
            {
                Loading.IsVisible = false;
            }
        }

        private async Task ValidateNextelUser()
        {
            // The phone is sent with a fixed "55" prefix, so txtTelephone should hold only the
            // rest, e.g. "11987654321" becomes "5511987654321"; the document is sent as typed.
            var partnerUser = await PartnerBusiness.GetPartnerUser(new PartnerUserModel
            {
                PartnerUserId = "55" + txtTelephone.Text,
                Document = txtCPF.Text
            });

            // A user counts as found only if the response has a non-blank InternalUserId; a null
            // response also falls through to the not-registered alert.
            if(!string.IsNullOrWhiteSpace( partnerUser?.InternalUserId))
            {
                // The plan is written onto the locally stored parent rather than a new model, so
                // the parent's other fields are kept.
                _parentModel = await SessionManager.GetLocalParentModel();

                if (_parentModel != null)
                {
                    var now = DateTime.Now;
                    // Both dates get the same local timestamp, so insert and purchase time match
                    // exactly.
                    _parentModel.Plan = new ParentPlanModel
                    {
                        Type = PlanType.Premium,
                        Name = AppResources.Premium,
                        Status = PlanStatus.Active,
                        PaymentType = PaymentType.Partner,
                        PaymentOrigin = PaymentType.Partner,
                        PartnerName = partnerUser.PartnerName,
                        PartnerInternalUserId = partnerUser.InternalUserId,
                        DeviceLimit = 999,
                        InsertDate = now,
                        PurchaseDate = now,
                    };
                    await ParentBusiness.UpdatePlan(_parentModel);
                }
                else
                {
                    // Without a local parent the plan cannot be saved, so a generic error is shown
                    // and no redirect happens.
                    await DisplayAlert(AppResources.PartnerOps, AppResources.PartnerError, AppResources.AlertBtnOk);
                    return;
                }

                await DisplayAlert(AppResources.PartnerReady, AppResources.PartnerNow, AppResources.AlertBtnOk);
                // Runs only after UpdatePlan completes; forceReset restarts navigation with the
                // updated parent.
                new Navigation().RedirectToStartPage(_parentModel, forceReset: true);

            }
            else
            {
                await DisplayAlert(AppResources.PartnerOps, AppResources.PartnerRegister, AppResources.AlertBtnOk);
            }
        }

        private async Task ValidateWilaenUser()
        {
            // This lookup uses the raw phone text only, without the prefix added in
            // ValidateNextelUser and without the document field.
            var partnerUser = await PartnerBusiness.GetWilaenUser(txtTelephone.Text);

            // Here any non-null response counts as a match, and its Msisdn is stored as the
            // partner user id.
            if (partnerUser != null)
            {
                _parentModel = await SessionManager.GetLocalParentModel();

                if (_parentModel != null)
                {
                    var now = DateTime.Now;
                    // Differs from the other lookup only in plan type, display name and a fixed
                    // partner name; the save and redirect steps are the same.
                    _parentModel.Plan = new ParentPlanModel
                    {
                        Type = PlanType.PremiumUnlimited,
                        Name = AppResources.PlanIntermediate,
                        Status = PlanStatus.Active,
                        PaymentType = PaymentType.Partner,
                        PaymentOrigin = PaymentType.Partner,
                        PartnerName = "Wilaen",
                        PartnerInternalUserId = partnerUser.Msisdn,
                        DeviceLimit = 999,
                        InsertDate = now,
                        PurchaseDate = now,
                    };
                    await ParentBusiness.UpdatePlan(_parentModel);
                }
                else
                {
                    await DisplayAlert(AppResources.PartnerOps, AppResources.PartnerError, AppResources.AlertBtnOk);
                    return;
                }

                await DisplayAlert(AppResources.PartnerReady, AppResources.PartnerNow, AppResources.AlertBtnOk);
                new Navigation().RedirectToStartPage(_parentModel, forceReset: true);

            }
            else
            {
                await DisplayAlert(AppResources.PartnerOps, AppResources.PartnerRegister, AppResources.AlertBtnOk);
            }
        }

        /// <summary>
        /// Collects every problem into one message so that a single alert lists all of them;
        /// returns true only when nothing was appended.
        /// </summary>
        private async Task<bool> ValidateForm()
        {
            try
            {

                var partner = (string)pickpartners.SelectedItem;

                var alert = new StringBuilder();

                // For the entry matched here only the phone is required; the CPF and picker checks
                // run in the else branch, which also covers no selection.
                if(partner != null  && partner == "Viva") 
                {
                    if (string.IsNullOrEmpty(txtTelephone.Text))
                    {
                        alert.AppendLine(AppResources.NewAccountValidateFormPhone);
                    }
                }
                else
                {
                    // Only a minimum length of 11 is checked, and the same rule applies whether
                    // the switch is in CPF or CNPJ mode.
                    if (string.IsNullOrEmpty(txtCPF.Text))
                    {
                        alert.AppendLine(AppResources.NewAccountValidateFormCPF);
                    }
                    else if (txtCPF.Text.Length < 11)
                    {
                        alert.AppendLine(AppResources.NewAccountValidateFormCPFValid);
                    }

                    if (string.IsNullOrEmpty(txtTelephone.Text))
                    {
                        alert.AppendLine(AppResources.NewAccountValidateFormPhone);
                    }

                    // A null selection and a blank item produce different messages.
                    if (pickpartners.SelectedItem == null)
                    {
                        alert.AppendLine(AppResources.PartnerName);
                    }
                    else if (string.IsNullOrWhiteSpace(pickpartners.SelectedItem.ToString()))
                    {
                        alert.AppendLine(AppResources.PartnerNameSelecione);
                    }

                }

                if (!string.IsNullOrWhiteSpace(alert.ToString()))
                {
                    await DisplayAlert(AppResources.PartnerOps, alert.ToString(), AppResources.AlertBtnOk);
                    return false;
                }

                return true;

            }
            catch(Exception ex)
            {
                // An error during validation is logged and treated as invalid input, so
                // BtnValidate_Clicked returns without a lookup.
                SessionManager.CheckNetThenLog(ex, $"{nameof(PartnerPayment)}.{nameof(BtnValidate_Clicked)}", true);
                return false;
            }

        }

        #endregion

        #region Overrides

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Keeps the default back behaviour; if it throws, false is returned so the press
                // is not marked as handled.
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, $"{nameof(PartnerPayment)}.{nameof(OnBackButtonPressed)}", true);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Sets the field to CNPJ (14 characters) or CPF (11 characters) and clears it so text
        /// typed for one format isn't kept under the other; the label names the mode the user can
        /// switch to.
        /// </summary>
        private void switcCnpj_Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                txtCPF.Placeholder = "CNPJ ";
                txtCPF.MaxLength = 14;
                txtCPF.Text = "";
                lblcnpj.Text = "Mude aqui para CPF";
            }
            else
            {
                txtCPF.Placeholder = "CPF ";
                txtCPF.MaxLength = 11;
                txtCPF.Text = "";
                lblcnpj.Text = "Mude aqui para CNPJ";
            }
        }

        /// <summary>
        /// Shows the phone row once any partner is chosen; for the one entry compared here it also
        /// hides the document field, its switch and label, and the prefix view, and shows them
        /// again for any other choice.
        /// </summary>
        private void pickpartners_SelectedIndexChanged(object sender, EventArgs e)
        {
            StkPhone.IsVisible = true;

            if ((string)pickpartners.SelectedItem == "Viva")
                txtCPF.IsVisible = lblcnpj.IsVisible = switcCnpj.IsVisible = txtBrazilPrefix.IsVisible = false;
            else
                txtCPF.IsVisible = lblcnpj.IsVisible = switcCnpj.IsVisible = txtBrazilPrefix.IsVisible = true;
        }
    }
}
