/*
 * Posts one session log entry as JSON to api/log/sessionlog, ignores the response body and
 * swallows exceptions.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class SessionLogBusiness : BaseBusiness
    {
        public static async Task Save(SessionLogModel model)
        {
            // A null model is ignored and nothing is sent.
            if (model == null)
                return;

            try
            {
                StringContent jsonContent = new StringContent(
                   JsonConvert.SerializeObject(model),
                   Encoding.UTF8,
                   "application/json");

                HttpResponseMessage response = await GuardianHttpClient.PostAsync(
                    "api/log/sessionlog", jsonContent);

                HasNetConnection = response.IsSuccessStatusCode;

                // ManageGuardianHttpClient is consulted on every status, success included, and a
                // true answer posts the same model again.
                if (ManageGuardianHttpClient(response.StatusCode))
                    await Save(model);
            }
            catch (Exception) { }
        }
    }
}
