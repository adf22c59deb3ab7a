/*
 * Posts a device location as JSON to api/devicelocation and returns the id from the response body,
 * also storing it in the model's _id. It returns an empty string on a failed status or an
 * exception, and it repeats the request when ManageGuardianHttpClient returns true for the failed
 * status.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class DeviceLocationBusiness : BaseBusiness
    {
        public static async Task<string> Save(DeviceLocationModel model)
        {
            string id = string.Empty;

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/devicelocation", content);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    id = model._id = await response.Content.ReadAsStringAsync();
                }
                else if(ManageGuardianHttpClient(response.StatusCode))
                {
                    return await Save(model);
                }
            }
            catch (Exception) { }

            return id;
        }
    }
}
