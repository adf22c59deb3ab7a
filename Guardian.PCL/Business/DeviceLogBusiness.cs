/*
 * Probes reachability of the API and sends or reads device logs. CheckNet is the only method here
 * that also sets HasNetConnection when an exception occurs, reporting that failure to
 * ManageGuardianHttpClient as BadGateway. Save posts without reading the response or touching the
 * flag, and GetByKey returns null on any failure.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class DeviceLogBusiness : BaseBusiness
    {
        public static async Task<bool> CheckNet()
        {
            try
            {
                // A GET on the token path serves as the connectivity probe, and its body is
                // ignored.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("token");
                HasNetConnection = response.IsSuccessStatusCode;
                if (!HasNetConnection)
                {
                    // The status is passed to ManageGuardianHttpClient, but its return value is
                    // ignored, so no retry happens here.
                    ManageGuardianHttpClient(response.StatusCode);
                }
            }
            catch (Exception)
            {
                // With no HTTP response to inspect, a thrown exception is reported as a
                // bad-gateway status.
                ManageGuardianHttpClient(HttpStatusCode.BadGateway);
                HasNetConnection = false;
            }

            return HasNetConnection;
        }

        public static async Task Save(DeviceLogModel model)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                // The response is not checked, so a failed post and an exception look the same to
                // the caller.
                await GuardianHttpClient.PostAsync("api/devicelog", content);
            }
            catch (Exception) { }
        }

        public static async Task<List<DeviceLogModel>> GetByKey(string key)
        {
            List<DeviceLogModel> model = null;
            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/devicelog/" + key);
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<List<DeviceLogModel>>(await response.Content.ReadAsStringAsync());
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetByKey(key);
                }
            }
            catch (Exception) { }
            return model;
        }
    }
}
