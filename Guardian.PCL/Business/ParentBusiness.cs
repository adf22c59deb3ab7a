/*
 * Calls the server's parent-account endpoints and puts a MonkeyCache Barrel layer in front of the
 * lookups by email and by id. On a miss or expiry these lookups fetch from the server and store
 * the result, for one minute by email and ten minutes by id. If the fetch throws or yields null,
 * they return whatever the barrel holds. Save and UpdatePlan call ExpireCache after a success so
 * the next lookup refetches. Every call sets HasNetConnection and repeats itself when
 * ManageGuardianHttpClient returns true for a failed status.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Guardian.PCL.Models;
using MonkeyCache.FileStore;
using MvvmHelpers;
using Newtonsoft.Json;

namespace Guardian.PCL.Business
{
    public class ParentBusiness : BaseBusiness
    {

        /// <summary>
        /// Returns the raw response body as text, or an empty string when the call fails or throws;
        /// the email is sent as a JSON string literal.
        /// </summary>
        public static async Task<string> SendNewPassword(string email)
        {
            var id = string.Empty;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(email), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync( "api/parent/newpassword", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    id = await httpResponse.Content.ReadAsStringAsync();
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await SendNewPassword(email);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return id;
        }

        /// <summary>
        /// Same shape as SendNewPassword: the code goes out as a JSON string and the raw body comes
        /// back, empty on failure.
        /// </summary>
        public static async Task<string> ValidatePreParent(string code)
        {
            var id = string.Empty;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(code), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync( "api/parent/validatepreparent", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    id = await httpResponse.Content.ReadAsStringAsync();
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await ValidatePreParent(code);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return id;
        }

        /// <summary>
        /// Only reports success; this call does not touch the cache.
        /// </summary>
        public static async Task<bool> SavePreParent(ParentModel model)
        {
            var ret = false;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/parent/savepreparent", httpContent);
                ret = HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (!HasNetConnection)
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await SavePreParent(model);
                    } 
                }
            }
            catch (Exception e)
            {
            }
            return ret;
        }

        public static async Task<string> Save(ParentModel model)
        {
            var id = string.Empty;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync( "api/parent", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    // The body is taken verbatim as the new id and written into the model before
                    // ExpireCache, so the removed id key matches the id just returned.
                    id = model._id = await httpResponse.Content.ReadAsStringAsync();
                    ExpireCache(model);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await Save(model);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return id;
        }

        /// <summary>
        /// Returns null on failure. Unlike Save and UpdatePlan it leaves both cache entries in
        /// place, so a cached lookup can still return the older model until it expires.
        /// </summary>
        public static async Task<ParentModel> UpdateAndGetParentById(ParentFilterModel model)
        {
            ParentModel modelRet = null;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync( "api/parent/updateandget", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var result = await httpResponse.Content.ReadAsStringAsync();
                    modelRet = JsonConvert.DeserializeObject<ParentModel>(result);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                       return await UpdateAndGetParentById(model);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return modelRet;
        }

        public static async Task<string> UpdatePlan(ParentModel model)
        {
            var id = string.Empty;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync( "api/parent/updateplan", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    id = await httpResponse.Content.ReadAsStringAsync();
                    // Expiry uses the model as sent, so its Email and _id must already be set for
                    // the matching cache keys to be cleared.
                    ExpireCache(model);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await UpdatePlan(model);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return id;
        }

        /// <summary>
        /// Not cached; null is returned on failure.
        /// </summary>
        public static async Task<List<ParentModel>> GetByName(string name)
        {
            List<ParentModel> model = null;
            try
            {
                var httpResponse = await GuardianHttpClient.GetAsync( $"api/parent/name/{name}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    model = JsonConvert.DeserializeObject<List<ParentModel>>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                       return await GetByName(name);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return model;
        }

        public static async Task<ParentModel> GetByEmail(string email)
        {
            // The key must match the one built in ExpireCache, or saves will not clear this entry.
            var key = $"GetParentByEmail-{email}";
            // An unexpired entry skips the network entirely for up to one minute after it was
            // stored.
            if (!Barrel.Current.IsExpired(key))
                return Barrel.Current.Get<ParentModel>(key);

            var model = new ParentModel();
            try
            {
                var httpResponse = await GuardianHttpClient.GetAsync( $"api/parent/email/{email}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    model = JsonConvert.DeserializeObject<ParentModel>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await GetByEmail(email);
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception the method falls back to whatever the barrel holds under the
                // key, not the empty model.
                return Barrel.Current.Get<ParentModel>(key);
            }
            // A failed status that is not repeated leaves the empty ParentModel from above, which
            // is non-null and so is cached for a minute like a real result.
            if(model != null)
                Barrel.Current.Add(key, model, TimeSpan.FromMinutes(1));
            else
                return Barrel.Current.Get<ParentModel>(key);

            return model;
        }

        /// <summary>
        /// Skips the cache read but still writes the fetched model into the cache, because GetById
        /// adds the result whatever useCache is.
        /// </summary>
        public static async Task<ParentModel> GetByIdNoCache(string id, string platform = null, bool log = false)
        {
            return await GetById(id, platform, log, false);
        }

        public static async Task<ParentModel> GetById(string id, string platform = null, bool log = false, bool useCache = true)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }
            var key = $"GetParentById-{id}";
            // The cache is read only when useCache is true and log is false, so a logged fetch
            // always goes to the server.
            if (useCache && !log && !Barrel.Current.IsExpired(key))
                return Barrel.Current.Get<ParentModel>(key);

            var model = new ParentModel();
            try
            {
                var url = log ? "api/parent/log" : "api/parent";
                // Example: id "a1", platform "ios" and log true give "api/parent/log/a1/ios"; id
                // "a1" with no platform and log false gives "api/parent/a1".
                url = !string.IsNullOrWhiteSpace(platform)
                                           ? $"{url}/{id}/{platform}"
                                           : $"{url}/{id}";

                var httpResponse = await GuardianHttpClient.GetAsync(url);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    model = JsonConvert.DeserializeObject<ParentModel>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                       // The repeat keeps every flag, so a logged fetch stays logged.
                       return await GetById(id, platform, log, useCache);
                    }   
                }
            }
            catch (Exception e)
            {
                return Barrel.Current.Get<ParentModel>(key);
            }
            // As in GetByEmail, a non-null result is stored, here for ten minutes, and a null one
            // falls back to the barrel.
            if (model != null)
                Barrel.Current.Add(key, model, TimeSpan.FromMinutes(10));
            else
                return Barrel.Current.Get<ParentModel>(key);

            return model;
        }

        /// <summary>
        /// Removes both lookup entries for this parent so the next GetByEmail or GetById refetches;
        /// the key formats must stay identical to those built there.
        /// </summary>
        private static void ExpireCache(ParentModel model)
        {
            if(model == null)
                return;

            var key = $"GetParentByEmail-{model.Email}";
            var key2 = $"GetParentById-{model._id}";
            Barrel.Current.Empty(key, key2);
        }
    }
}
