/*
 * Feedback form that either saves a new rating and comment or updates a model passed in, then
 * thanks the user and closes the modal page. The rating control feeds _dblFeedback through
 * ratingFeedback_ValueChanged, and the button handler reads it.
 */
using System;
using Guardian.PCL.Business;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Syncfusion.SfRating.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Guardian
{
    public partial class FeatureFeedback : ContentPage
    {
        /// <summary>
        /// Starts at 4, so the saved rating is 4 when the user never touches the control.
        /// </summary>
        private double _dblFeedback = 4;
        private FeatureFeedbackModel _feed;
        private string _email;

        public FeatureFeedback(FeatureFeedbackModel model , string email = null)
        {
            InitializeComponent();
            _feed = model;
            _email = email;
            ratingFeedback.ValueChanged += ratingFeedback_ValueChanged;
            btnFeedback.Clicked += BtnFeedback_Clicked;
        }
        
        private async void BtnFeedback_Clicked(object sender, EventArgs e)
        {
            try
            {
                
                string appVer = DependencyService.Get<IAppVersion>().GetVersion();

                // A rating of 0 is rejected along with blank text. Fractional ratings were already
                // truncated in ratingFeedback_ValueChanged.
                if (string.IsNullOrWhiteSpace(EntryFeedback.Text) || _dblFeedback == 0)
                {
                    await DisplayAlert(AppResources.AlertTitleAdvise, AppResources.FillData, AppResources.AlertBtnOk);
                    return;
                }
                
                // With no model given, a new one carrying the constructor's e-mail is saved. An
                // existing model keeps its own e-mail and gets only new text, rating and app
                // version before the update call.
                if (_feed == null)
                {
                    _feed = new FeatureFeedbackModel
                    {
                        Feedback = EntryFeedback.Text,
                        Rating = (int)_dblFeedback,
                        Email = _email,
                        AppVersion = appVer
                    };

                    await FeatureFeedbackBusiness.Save(_feed);
                }
                else
                {
                    _feed.Feedback = EntryFeedback.Text;
                    _feed.Rating = (int)_dblFeedback;
                    _feed.AppVersion = appVer;
                    await FeatureFeedbackBusiness.UpdateFeedBack(_feed);
                }

                DependencyService.Get<IToastMessage>().longAlert(AppResources.ThanksRating);

                await Navigation.PopModalAsync();
            }
            catch (Exception exception)
            {
                SessionManager.CheckNetThenLog(exception, $"{nameof(FeatureFeedback)}.{nameof(BtnFeedback_Clicked)}", true);
            }
        }

        private void ratingFeedback_ValueChanged(object sender, ValueEventArgs e)
        {
            try
            {
                // The cast truncates, so 3.5 is stored as 3.
                _dblFeedback = (int)e.Value;
            }
            catch (Exception ) { }
        }
    }
}
