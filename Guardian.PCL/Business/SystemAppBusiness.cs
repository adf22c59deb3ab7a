/*
 * Looks up a system app record by package name at api/systemapp/package. Each non-null result is
 * cached in the MonkeyCache barrel for 60 minutes under a key for that package. An unexpired entry
 * is returned without a request. An exception or a null result falls back to the cached entry, and
 * a failed status can repeat the call through ManageGuardianHttpClient.
 */
using Guardian.PCL.Models;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class SystemAppBusiness : BaseBusiness
    {
        public static async Task<SystemAppModel> GetByPackageName(string packageName)
        {
            // E.g. package "a.b" gives "GetByPackageName-a.b"; the same key is used for the check,
            // the store and all fallbacks.
            var key = $"GetByPackageName-{packageName}";

            if (!Barrel.Current.IsExpired(key))
                return Barrel.Current.Get<SystemAppModel>(key);

            SystemAppModel model = null;

            try
            {
                // packageName is appended without escaping, so it must be a valid path segment.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync(
                    "api/systemapp/package/" + packageName);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<SystemAppModel>(
                        await response.Content.ReadAsStringAsync());
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetByPackageName(packageName);
            }
            catch (Exception)
            {
                return Barrel.Current.Get<SystemAppModel>(key);
            }

            if (model != null)
                Barrel.Current.Add(key, model, TimeSpan.FromMinutes(60));
            else
                return Barrel.Current.Get<SystemAppModel>(key);

            return model;
        }
    }
}
