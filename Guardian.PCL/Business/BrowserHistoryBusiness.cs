using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Guardian.PCL.Business
{
    public class BrowserHistoryBusiness : BaseBusiness
    {
        public static async Task<List<BrowserHistoryModel>> GetAllByChildId(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            var model = new List<BrowserHistoryModel>();

            try
            {
                var httpResponse = await GuardianHttpClient.GetAsync($"api/browserhistory/{id}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (!HasNetConnection)
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await GetAllByChildId(id);
                    }
                    return model;
                }
                var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                model = JsonConvert.DeserializeObject<List<BrowserHistoryModel>>(stringResponse);
            }
            catch (Exception e)
            {
            }

            return model;
        }
    }
}
