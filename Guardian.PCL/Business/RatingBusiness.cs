/*
 * Posts and reads rating records at api/rating through GuardianHttpClient. Save copies the
 * server's response body into the model's _id, so the caller's object carries the new id after the
 * await. GetRating fetches the ratings for one parent id. Both methods swallow exceptions.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class RatingBusiness : BaseBusiness
    {
        public static async Task Save(RatingModel model)
        {
            // A null model is ignored and no request is sent.
            if (model == null)
                return;

            try
            {
                StringContent jsonContent = new StringContent(
                   JsonConvert.SerializeObject(model),
                   Encoding.UTF8,
                   "application/json");

                HttpResponseMessage response = await GuardianHttpClient.PostAsync(
                    "api/rating", jsonContent);

                HasNetConnection = response.IsSuccessStatusCode;

                // The body text is stored as the id unchanged; a failed status is passed to
                // ManageGuardianHttpClient, but Save does not repeat the post whatever it returns.
                if (HasNetConnection)
                    model._id = await response.Content.ReadAsStringAsync();
                else
                    ManageGuardianHttpClient(response.StatusCode);
            }
            catch (Exception) {}
        }

        public static async Task<List<RatingModel>> GetRating(string parentId)
        {
            // A null parent id gives null without a request, while a failed request returns the
            // empty list below, so callers can tell the two cases apart.
            if (parentId == null)
                return null;

            List<RatingModel> model = new List<RatingModel>();

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync(
                   "api/rating/getrating/" + parentId);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<List<RatingModel>>(
                        await response.Content.ReadAsStringAsync());
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetRating(parentId);
            }
            catch (Exception){}

            return model;
        }

    }
}
