/*
 * Saves feature feedback, checks whether an email address is eligible, and updates feedback. Every
 * method uses GuardianHttpClient with the shared HasNetConnection flag and retries recursively
 * whenever ManageGuardianHttpClient returns true for a failed status. Both write methods return
 * the raw response body as a string and return an empty string on failure. Unlike the other Save
 * methods, they leave the model's own id unchanged, and exceptions are swallowed.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class FeatureFeedbackBusiness : BaseBusiness
    {
        public static async Task<string> Save(FeatureFeedbackModel model)
        {
            string id = string.Empty;

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/featurefeedback", content);
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    // The body is returned as the id but is not copied into the model.
                    id = await response.Content.ReadAsStringAsync();
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await Save(model);
                }
            }
            catch (Exception) { }

            return id;
        }

        public static async Task<FeatureFeedbackModel> IsEligible(string email)
        {
            // Starts as an empty model, so a failed status or an exception yields a non-null
            // object with default values.
            FeatureFeedbackModel model = new FeatureFeedbackModel();

            try
            {
                // The email is percent-escaped as one path segment, so a+b@c becomes a%2Bb%40c. A
                // null email throws inside the try and yields the empty model.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/featurefeedback/iselegible/" + Uri.EscapeDataString(email));
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<FeatureFeedbackModel>(await response.Content.ReadAsStringAsync());
                }
                else if(ManageGuardianHttpClient(response.StatusCode))
                {
                    return await IsEligible(email);
                }

            }
            catch (Exception) { }

            return model;
        }

        public static async Task<string> UpdateFeedBack(FeatureFeedbackModel model)
        {
            string id = string.Empty;

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                // The update is sent as a POST to its own path rather than as a PUT, and it
                // returns the raw response body.
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/featurefeedback/updatefeedback", content);
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    id = await response.Content.ReadAsStringAsync();
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await UpdateFeedBack(model);
                }
            }
            catch (Exception) { }

            return id;
        }
    }
}
