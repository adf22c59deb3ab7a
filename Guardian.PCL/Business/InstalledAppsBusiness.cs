/*
 * Sends and fetches a child device's installed-app list as JSON through the shared
 * GuardianHttpClient. Each call stores the response's success in the shared HasNetConnection flag.
 * On a failed status it asks ManageGuardianHttpClient whether to repeat the same call. Exceptions
 * are caught and leave the default result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Guardian.PCL.Models;
using MvvmHelpers;
using Newtonsoft.Json;

namespace Guardian.PCL.Business
{
    public class InstalledAppsBusiness : BaseBusiness
    {
        public static async Task Save(List<InstalledAppsModel> model)
        {
            // A null list sends nothing, but an empty list is still posted as a JSON array.
            if (model == null)
            {
                return ;
            }
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/installedapps", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;

                if (!HasNetConnection)
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        // The repeat reuses the same list, so the loop ends only when a call
                        // succeeds or ManageGuardianHttpClient returns false.
                        await Save(model);
                    }
                }
            }
            catch (Exception e)
            {
            }

        }

        public static async Task<List<InstalledAppsModel>> GetAllAppsByChildId(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            var model = new List<InstalledAppsModel>();

            try
            {
                var httpResponse = await GuardianHttpClient.GetAsync($"api/installedapps/{id}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (!HasNetConnection)
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                       return await GetAllAppsByChildId(id);
                    }
                    // A failed status that is not repeated yields the empty list created above
                    // rather than null, so callers see no apps.
                    return model;
                }
                var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                model = JsonConvert.DeserializeObject<List<InstalledAppsModel>>(stringResponse);
            }
            catch (Exception e)
            {
            }

            return model;
        }

    }
}
