/*
 * Posts one uninstall log entry as JSON to api/child/uninstallchildlog. It returns the id the
 * server sends back and also writes it into the model's _id. An empty string means a failed status
 * without a repeat, or an exception. When ManageGuardianHttpClient returns true for a failed
 * status, the post is repeated and that call's id is returned.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class UninstallChildLogBusiness : BaseBusiness
    {
        public static async Task<string> Save(UninstallChildLogModel model)
        {
            var id = string.Empty;

            try
            {
                StringContent jsonContent = new StringContent(
                   JsonConvert.SerializeObject(model),
                   Encoding.UTF8,
                   "application/json");

                HttpResponseMessage response = await GuardianHttpClient.PostAsync(
                    "api/child/uninstallchildlog", jsonContent);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model._id = id = await response.Content.ReadAsStringAsync();
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await Save(model);
            }
            catch (Exception){}

            return id;
        }
    }
}
