/*
 * Looks up calling-code records. The full list comes through GuardianHttpClient and one record by
 * three-letter alpha code comes through a separate, short-lived HttpClient. Both methods swallow
 * exceptions and set HasNetConnection from the response status.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class PrefixesCodesBusiness : BaseBusiness
    {    
        public static async Task<List<PrefixesCodesModel>> GetCountriesByCallingCodeAsync()
        {
            // Stays null unless the call succeeds, so callers get null on a failed status that is
            // not retried or on any exception.
            List<PrefixesCodesModel> model = null;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync(GetCallingCodeUrl());

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<List<PrefixesCodesModel>>(
                        await response.Content.ReadAsStringAsync());
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetCountriesByCallingCodeAsync();
            }
            catch (Exception) {}

            return model;
        }

        public static async Task<PrefixesCodesModel> GetAlphaCode(string Alpha3Code)
        {
            // Starts as an empty model, so a failed request gives callers an empty instance rather
            // than null.
            PrefixesCodesModel model = new PrefixesCodesModel();

            try
            {
                using HttpClient client = new HttpClient();

                // This request bypasses GuardianHttpClient, so ManageGuardianHttpClient is never
                // consulted and a failed status is not retried; the client is disposed when the
                // try block ends.
                HttpResponseMessage response = await client.GetAsync(GetAlphaCodeUrl(Alpha3Code));

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<PrefixesCodesModel>(
                        await response.Content.ReadAsStringAsync());
            }
            catch (Exception) {}

            return model;
        }
    }
}
