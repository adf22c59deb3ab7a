/*
 * Creates, updates, reads and deletes time-limit records under api/timelimit through
 * GuardianHttpClient. Save and UpdateTimeLimits send JSON, the two getters deserialize lists for
 * one child id, and the two deletes report success as a bool. Each method sets HasNetConnection
 * from the response. It calls itself again when ManageGuardianHttpClient returns true for the
 * status. Exceptions are swallowed and the method's starting value is returned.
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
    public class TimeLimitBusiness : BaseBusiness
    {
        public static async Task<string> Save(TimeLimitModel model)
        {
            // Stays empty on a failed status without a repeat or on an exception, so an empty
            // string tells the caller the save failed.
            var id = string.Empty;

            try
            {
                StringContent jsonContent = new StringContent(
                   JsonConvert.SerializeObject(model),
                   Encoding.UTF8,
                   "application/json");

                HttpResponseMessage response = await GuardianHttpClient.PostAsync(
                    "api/timelimit", jsonContent);

                HasNetConnection = response.IsSuccessStatusCode;

                // The response body is both written into the model's _id and returned, so the
                // caller gets the new id either way.
                if (HasNetConnection)
                    model._id = id = await response.Content.ReadAsStringAsync();
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await Save(model);
            }
            catch (Exception) {}

            return id;
        }

        /// <summary>
        /// The whole list is sent in a single PUT rather than one request per item.
        /// </summary>
        public static async Task<bool> UpdateTimeLimits(List<TimeLimitModel> timeLimits)
        {
            var result = false;

            try
            {
                StringContent jsonContent = new StringContent(
                   JsonConvert.SerializeObject(timeLimits),
                   Encoding.UTF8,
                   "application/json");

                HttpResponseMessage response = await GuardianHttpClient.PutAsync(
                        "api/timelimit/update", jsonContent);

                // The result is true only for a success status; it is set before
                // ManageGuardianHttpClient is asked.
                result = HasNetConnection = response.IsSuccessStatusCode;

                // ManageGuardianHttpClient is consulted even after a success, and a true answer
                // repeats the whole PUT, whose result replaces this one.
                if (ManageGuardianHttpClient(response.StatusCode))
                    return await UpdateTimeLimits(timeLimits);
            }
            catch (Exception) {}

            return result;
        }

        public static async Task<List<TimeLimitModel>> GetByChildId(string id)
        {
            // Stays null on a failed status without a repeat or on an exception.
            List<TimeLimitModel> model = null;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/timelimit/child/" + id);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<List<TimeLimitModel>>(
                        await response.Content.ReadAsStringAsync());
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetByChildId(id);
            }
            catch (Exception) {}

            return model;
        }

        public static async Task<List<TimeLimitModel>> GetOnLyActiveByChildId(string id)
        {
            List<TimeLimitModel> model = null;

            try
            {
                // No filtering happens here; the list is whatever the onlyactive path returns for
                // the id, or null on failure.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync(
                    "api/timelimit/onlyactive/" + id);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<List<TimeLimitModel>>(
                        await response.Content.ReadAsStringAsync());

                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetOnLyActiveByChildId(id);
            }
            catch (Exception) {}

            return model;
        }

        public static async Task<bool> DeleteById(string id)
        {
            var retorno = false;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.DeleteAsync(
                    "api/timelimit/" + id);

                // The success test sets both the return value and HasNetConnection in one
                // assignment.
                retorno = HasNetConnection = response.IsSuccessStatusCode;

                // ManageGuardianHttpClient is asked only after a failed status, so a successful
                // delete is never repeated.
                if (!HasNetConnection && ManageGuardianHttpClient(response.StatusCode))
                    return await DeleteById(id);
            }
            catch (Exception) {}

            return retorno;
        }

        public static async Task<bool> DeleteUsageLimitGteZeroByChildId(string id)
        {
            var retorno = false;

            try
            {
                // Deletes through the usagelimit path for the given id; the result is true only
                // for a success status and false on an exception.
                HttpResponseMessage response = await GuardianHttpClient.DeleteAsync(
                    "api/timelimit/usagelimit/" + id);

                retorno = HasNetConnection = response.IsSuccessStatusCode;

                if (!HasNetConnection && ManageGuardianHttpClient(response.StatusCode))
                    return await DeleteUsageLimitGteZeroByChildId(id);
            }
            catch (Exception) {}

            return retorno;
        }

    }
}
