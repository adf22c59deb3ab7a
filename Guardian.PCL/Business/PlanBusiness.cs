/*
 * Reads plan records from the api/plan endpoints through GuardianHttpClient and keeps each good
 * result in the MonkeyCache barrel for 60 minutes. Both methods answer from the cache while the
 * entry is unexpired and only call the server otherwise. On an exception or an empty answer they
 * fall back to the cached entry under the same key. A failed status goes to
 * ManageGuardianHttpClient, and when that returns true the method calls itself again.
 * HasNetConnection is set from each response's success status.
 */
using Guardian.PCL.Models;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class PlanBusiness : BaseBusiness
    {
        public static async Task<List<PlanModel>> GetAll()
        {
            // The key "GetAllPlan" is shared by the expiry check, the store and every fallback, so
            // changing it in one place alone would break the caching.
            if (!Barrel.Current.IsExpired("GetAllPlan"))
                return Barrel.Current.Get<List<PlanModel>>("GetAllPlan");

            List<PlanModel> model = new List<PlanModel>();

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync(
                    "api/plan");

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<List<PlanModel>>(
                        await response.Content.ReadAsStringAsync());
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetAll();
            }
            catch (Exception)
            {
                return Barrel.Current.Get<List<PlanModel>>("GetAllPlan");
            }

            // An empty list is not cached, so an empty server answer never replaces an earlier
            // list; the caller gets the cached entry instead.
            if (model.Any())
                Barrel.Current.Add("GetAllPlan", model, TimeSpan.FromMinutes(60));
            else
                return Barrel.Current.Get<List<PlanModel>>("GetAllPlan");

            return model;
        }

        public static async Task<PlanModel> GetById(string id)
        {
            // Each id gets its own cache entry, e.g. id "42" gives the key "GetPlanById-42".
            var key = $"GetPlanById-{id}";

            if (!Barrel.Current.IsExpired(key))
                return Barrel.Current.Get<PlanModel>(key);

            PlanModel model = null;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync(
                    "api/plan/" + id);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<PlanModel>(
                        await response.Content.ReadAsStringAsync());
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetById(id);
            }
            catch (Exception)
            {
                return Barrel.Current.Get<PlanModel>(key);
            }

            // A null result, from a failed status that is not retried or a body that deserializes
            // to null, is not cached, and the cached entry is returned instead.
            if (model != null)
                Barrel.Current.Add(key, model, TimeSpan.FromMinutes(60));
            else
                return Barrel.Current.Get<PlanModel>(key);

            return model;
        }
    }
}
