/*
 * Sends app-usage chart reports for a device to api/device/report and reads them back by device
 * id. Both methods set the shared HasNetConnection flag and repeat themselves recursively when
 * ManageGuardianHttpClient returns true for a failed status. Exceptions are swallowed, leaving the
 * default result.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class DeviceAppReportBusiness : BaseBusiness
    {
        public static async Task<string> Save(AppUsageDetailChartModel model)
        {
            // A null report returns an empty id before any request, so HasNetConnection keeps its
            // previous value.
            if (model is null)
                return string.Empty;

            string id = string.Empty;

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/device/report", content);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    // The response body becomes the report id and is also written into the
                    // caller's model.
                    id = model._id = await response.Content.ReadAsStringAsync();
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await Save(model);
                }
            }
            catch (Exception) { }

            return id;
        }

        public static async Task<AppUsageDetailChartModel> GetByDeviceId(string deviceId)
        {
            // Starts as an empty report rather than null, so callers get a non-null object after a
            // failed status or an exception. A body that deserializes as null still yields null.
            AppUsageDetailChartModel model = new AppUsageDetailChartModel();

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/device/report/" + deviceId);
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<AppUsageDetailChartModel>(await response.Content.ReadAsStringAsync());
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetByDeviceId(deviceId);
                }
            }
            catch (Exception) { }
            return model;
        }
    }
}
