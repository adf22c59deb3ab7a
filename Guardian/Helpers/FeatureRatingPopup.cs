using System;
using Guardian.PCL.Business;
using Guardian.PCL.Models;
using Guardian.Resources;
using Guardian.Shared;
using Xamarin.Forms;

namespace Guardian.Helpers
{
    // After a parent uses a feature: when the API has chosen the parent to rate it (a feedback not rated yet), asks for it
    public class FeatureRatingPopup
    {
        public async void CreateAndShow(string feature, ParentModel parent, INavigation navigation)
        {
            try
            {
                var feedback = await FeatureFeedbackBusiness.IsEligible(parent?.Email);
                if (string.IsNullOrWhiteSpace(feedback?._id) || feedback.Rating > 0)
                    return;

                feedback.Function = feature;
                if (await Application.Current.MainPage.DisplayAlert(AppResources.FeatureRatingTitle, AppResources.FeatureRatingQuestion, AppResources.AlertBtnYes, AppResources.AlertBtnNo))
                    await navigation.PushModalAsync(new FeatureFeedback(feedback, parent.Email));
            }
            catch (Exception ex)
            {
                SessionManager.CheckNetThenLog(ex, "FeatureRatingPopup.CreateAndShow");
            }
        }
    }
}
