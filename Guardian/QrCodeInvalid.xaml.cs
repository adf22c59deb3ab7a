/*
 * Collects a code typed into six entry fields, joins the fields and looks up a device by that
 * string through DeviceBusiness.GetDeviceByIMEICode. If a device is found, the page pushes
 * NovoPerfil with the device and the child id given to the constructor. As the user types, focus
 * moves forward when a field gains text and back when it is cleared, so the fields behave like one
 * segmented input. ValidateForm must pass before any lookup runs. Exceptions go to
 * SessionManager.CheckNetThenLog instead of propagating.
 */
using System;
using Guardian.Shared;
using Guardian.Resources;
using Xamarin.Forms;
using Guardian.PCL.Business;

namespace Guardian
{
    public partial class QrCodeInvalid : ContentPage
    {
        /// <summary>
        /// Resolved once when the page is built and used only by ValidateForm to show its toast.
        /// </summary>
        IToastMessage _toast = DependencyService.Get<IToastMessage>();
        /// <summary>
        /// Kept only so it can be forwarded to NovoPerfil after a successful lookup.
        /// </summary>
        string _childId;        

        public QrCodeInvalid(string childId)
        {
            InitializeComponent();

            _childId = childId;

            // All six fields share one handler, which picks the next field from each entry's
            // ReturnCommandParameter.
            edCode1.Completed += EdCode_Completed;
            edCode2.Completed += EdCode_Completed;
            edCode3.Completed += EdCode_Completed;
            edCode4.Completed += EdCode_Completed;
            edCode5.Completed += EdCode_Completed;
            edCode6.Completed += EdCode_Completed;

            // Each field gets its own handler because each one has different neighbours to move
            // focus between.
            edCode1.TextChanged += EdCode1_TextChanged;
            edCode2.TextChanged += EdCode2_TextChanged;
            edCode3.TextChanged += EdCode3_TextChanged;
            edCode4.TextChanged += EdCode4_TextChanged;
            edCode5.TextChanged += EdCode5_TextChanged;
            edCode6.TextChanged += EdCode6_TextChanged;

            btnValidar.Clicked += BtnValidar_Clicked;
        }

        async void BtnValidar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ValidateForm())
                {
                    // The fields are joined in order, so "A","B","C","D","E","F" becomes "ABCDEF".
                    var deviceModel = await DeviceBusiness.GetDeviceByIMEICode(edCode1.Text + edCode2.Text + edCode3.Text + edCode4.Text + edCode5.Text + edCode6.Text);

                    // A null result means no match, so the user stays on this page to correct the
                    // code.
                    if (deviceModel == null)
                    {
                        await DisplayAlert(AppResources.AlertTitleErrorOops, AppResources.QrCodeInvalidDeviceNotFound, AppResources.AlertBtnOk);
                        return;
                    }

                    await Navigation.PushAsync(new NovoPerfil(deviceModel, _childId));
                }
            }
            catch (Exception ex)
            {
                // Catching here matters because the handler is async void, so an escaping
                // exception would not reach any caller.
                SessionManager.CheckNetThenLog(ex, "QrCodeInvalid.BtnValidar_Clicked", true);
            }
        }       

        private void EdCode1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The first field has no earlier field, so clearing it leaves focus where it is.
            if (!string.IsNullOrEmpty(e.NewTextValue))
                edCode2.Focus();
        }

        private void EdCode2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing this field steps focus back and typing steps it forward, so backspacing
            // walks through the fields.
            if (string.IsNullOrEmpty(e.NewTextValue))
                edCode1.Focus();
            else
                edCode3.Focus();
        }

        private void EdCode3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
                edCode2.Focus();
            else
                edCode4.Focus();
        }

        private void EdCode4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
                edCode3.Focus();
            else
                edCode5.Focus();
        }

        private void EdCode5_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
                edCode4.Focus();
            else
                edCode6.Focus();
        }

        private void EdCode6_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The last field has no later field, so typing here does not move focus.
            if (string.IsNullOrEmpty(e.NewTextValue))
                edCode5.Focus();
        }

        void EdCode_Completed(object sender, EventArgs e)
        {
            var parameter = (sender as Entry).ReturnCommandParameter as string;
            // A parameter that is null or matches no case leaves focus unchanged.
            if(parameter != null)
                switch(parameter)
                {
                    case "code2":
                        edCode2.Focus();
                        break;
                    
                    case "code3":
                        edCode3.Focus();
                        break;

                    case "code4":
                        edCode4.Focus();
                        break;

                    case "code5":
                        edCode5.Focus();
                        break;

                    case "code6":
                        edCode6.Focus();
                        break;
                }
        }

        bool ValidateForm()
        {
            // A whitespace-only field fails this check, although the TextChanged handlers still
            // advance focus for it because they test only for empty text.
            if (string.IsNullOrWhiteSpace(edCode1.Text) || string.IsNullOrWhiteSpace(edCode2.Text) || string.IsNullOrWhiteSpace(edCode3.Text)
                || string.IsNullOrWhiteSpace(edCode4.Text) || string.IsNullOrWhiteSpace(edCode5.Text) || string.IsNullOrWhiteSpace(edCode6.Text))
            {
                _toast.shortAlert(AppResources.QrCodeInvalidToastFillAll);
                return false;
            }
            else
                return true;
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "QrCodeInvalid.OnBackButtonPressed", true);
                // Returning false tells the platform the page did not handle the press.
                return false;
            }
        }
    }
}
