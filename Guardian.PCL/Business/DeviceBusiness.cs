/*
 * Manages device records on the web API. It saves devices, updates their model and app-origin
 * fields, looks them up by id, IMEI and IMEI code, deletes them, uploads daily usage and merges
 * the app list across a child's devices. Every call goes through GuardianHttpClient, overwrites
 * the shared HasNetConnection flag and may repeat itself when ManageGuardianHttpClient returns
 * true for a failed status. GetByImei adds a 10-second Barrel cache per IMEI, so repeated lookups
 * in quick succession reuse one response. Failed lookups return null or an empty DeviceModel
 * depending on the method, and exceptions are swallowed.
 */
using Guardian.PCL.Models;
using Guardian.PCL.Models.AppUsage;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class DeviceBusiness : BaseBusiness
    {
        public static async Task<string> Save(DeviceModel model)
        {
            if (model == null)
                return string.Empty;

            string id = string.Empty;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/device", content);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    // The response body becomes the device id and is written into the caller's
                    // model as well.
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

        public static async Task<bool> UpdateModelById(DeviceModel model)
        {
            bool retorno = false;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                // Only the success status matters for this PUT; the body is not read.
                // UpdateModelById and UpdateAppOrigin both send the whole serialized model and
                // differ only in the endpoint path.
                HttpResponseMessage response = await GuardianHttpClient.PutAsync("api/device/model", content);
                retorno = HasNetConnection = response.IsSuccessStatusCode;

                if (!HasNetConnection && ManageGuardianHttpClient(response.StatusCode))
                {
                    return await UpdateModelById(model);
                }
            }
            catch (Exception) { }

            return retorno;
        }

        public static async Task<bool> UpdateAppOrigin(DeviceModel model)
        {
            bool retorno = false;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PutAsync("api/device/apporigin", content);
                retorno = HasNetConnection = response.IsSuccessStatusCode;

                if (!HasNetConnection && ManageGuardianHttpClient(response.StatusCode))
                {
                    return await UpdateAppOrigin(model);
                }
            }
            catch (Exception) { }

            return retorno;
        }

        public static async Task<DeviceModel> GetById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return null;

            DeviceModel model = null;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/device/" + id);
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<DeviceModel>(await response.Content.ReadAsStringAsync());
                }
                else if(ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetById(id);
                }
            }
            catch (Exception) { }
            return model;
        }

        public static async Task<DeviceModel> GetByImei(string imei)
        {
            if (string.IsNullOrWhiteSpace(imei))
                return null;

            // The cache key embeds the IMEI, so IMEI 123 is stored under GetDeviceByImei-123,
            // separately from every other device.
            string key = $"GetDeviceByImei-{imei}";

            // While the entry is within its 10-second lifetime, the cached device is returned
            // without a request and HasNetConnection is left untouched.
            if (!Barrel.Current.IsExpired(key))
            {
                return Barrel.Current.Get<DeviceModel>(key);
            }

            DeviceModel model = null;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/device/imei/" + imei);
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<DeviceModel>(await response.Content.ReadAsStringAsync());
                }
                else if(ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetByImei(imei);
                }
            }
            catch (Exception)
            {
                // On an exception the method returns whatever Barrel holds for this IMEI's key.
                return Barrel.Current.Get<DeviceModel>(key);
            }

            // A null result is not cached, so after a failed lookup the next call sends a new
            // request rather than reusing the failure for 10 seconds.
            if (model != null)
            {
                Barrel.Current.Add(key, model, TimeSpan.FromSeconds(10));
            }
            
            return model;
        }

        public static async Task<List<AppModel>> GetAppsFromAllDevices(ChildModel model, bool? usage = false)
        {
            List<AppModel> returnModel = new List<AppModel>();

            try
            {
                string guids = string.Empty;

                bool first = true;
                // Device ids are joined with semicolons, so devices with ids a, b and c give the
                // path segment a;b;c.
                foreach (DeviceModel item in model.Devices)
                {
                    if (first)
                    {
                        guids = item._id;
                        first = false;
                    }
                    else
                    {
                        guids += ";" + item._id;
                    }
                }

                // A child with no devices leaves guids empty and gets an empty list without any
                // request.
                if(string.IsNullOrWhiteSpace(guids))
                {
                    return new List<AppModel>();
                }

                // usage.Value renders as True or False, as in api/device/listapps/a;b;c/False. A
                // null usage, model or Devices throws inside the try, and the method then returns
                // an empty list.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync($"api/device/listapps/{guids}/{usage.Value}");
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    returnModel = JsonConvert.DeserializeObject<List<AppModel>>(await response.Content.ReadAsStringAsync());
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetAppsFromAllDevices(model, usage);
                }

                if(returnModel != null && returnModel.Any())
                {
                    // After sorting by Name, the entry with PackageName com.android.vending is
                    // swapped with the first entry rather than moved. For sorted [Alpha, Beta,
                    // Store] the result is [Store, Beta, Alpha], so only the displaced first item
                    // leaves alphabetical order.
                    returnModel = returnModel.OrderBy(x => x.Name).ToList();
                    int indexOf = returnModel.FindIndex(f => f.PackageName == "com.android.vending");
                    // If no entry has that package name, the sorted list is returned as is.
                    if (indexOf < 0)
                    {
                        return returnModel;
                    }
                    AppModel store = returnModel[indexOf];
                    returnModel[indexOf] = returnModel[0];
                    returnModel[0] = store;
                }


            }
            catch (Exception) { }

            // A body that deserializes to null is replaced by an empty list, so this method never
            // returns null.
            return returnModel ?? new List<AppModel>();
        }

        public static async Task<bool> Delete(DeviceModel model)
        {
            bool ret = false;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                // A DELETE with a JSON body needs an explicit HttpRequestMessage sent through
                // SendAsync.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, "https://api.service.example/" + "api/device");
                request.Content = content;
                HttpResponseMessage response = await GuardianHttpClient.SendAsync(request);
                ret = HasNetConnection = response.IsSuccessStatusCode;
                if (!HasNetConnection && ManageGuardianHttpClient(response.StatusCode))
                {
                    return await Delete(model);
                }
            }
            catch (Exception) { }

            return ret;
        }

        public static async Task<DeviceModel> GetDeviceByIMEICode(string code)
        {
            // Unlike GetByImei, a failed lookup here returns an empty DeviceModel instead of null,
            // and the code is appended to the path without escaping.
            DeviceModel model = new DeviceModel();
            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/device/imeicode/" + code);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<DeviceModel>(await response.Content.ReadAsStringAsync());
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetDeviceByIMEICode(code);
                }
            }
            catch (Exception) { }
            return model;
        }

        public static async Task<bool> SaveDailyUsage(UsageDailyModel model)
        {
            bool ret = false;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/device/savedailyusage", content);
                ret = HasNetConnection = response.IsSuccessStatusCode;

                if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await SaveDailyUsage(model);
                }
            }
            catch (Exception) { }

            return ret;
        }
    }
}
