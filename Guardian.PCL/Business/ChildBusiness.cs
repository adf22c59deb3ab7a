/*
 * Wraps the child endpoints of the web API. Each static method serializes or builds a request and
 * sends it through the shared GuardianHttpClient. It records success in the shared
 * HasNetConnection flag, and on a non-success status it asks ManageGuardianHttpClient whether to
 * repeat the same call recursively. Exceptions are swallowed, so callers see only a default
 * result: an empty id, a null model or false. Save writes the id the server returns back into the
 * model it was given.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class ChildBusiness : BaseBusiness
    {
        /// <summary>
        /// The optional time span is passed unchanged to the BaseBusiness constructor; in this
        /// class only Delete needs an instance.
        /// </summary>
        public ChildBusiness(TimeSpan? time = null) : base(time)
        {
        }

        public static async Task<string> Save(ChildModel model)
        {
            string id = string.Empty;

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/child", content);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    // The raw response body is taken as the new id and assigned to both the
                    // caller's model and the return value, so after a successful save the
                    // passed-in object carries its server id.
                    id = model._id = await response.Content.ReadAsStringAsync();
                }
                else if(ManageGuardianHttpClient(response.StatusCode))
                {
                    // When ManageGuardianHttpClient returns true for the failed status, the whole
                    // request is rebuilt and resent, and the result of that call replaces this
                    // one.
                    return await Save(model);
                }
            }
            catch (Exception) { }

            return id;
        }

        public static async Task<ChildModel> GetByImei(string imei)
        {
            // A null, empty or whitespace IMEI returns null without a request, leaving
            // HasNetConnection at its previous value.
            if (string.IsNullOrWhiteSpace(imei))
                return null;

            ChildModel model = null;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/child/imei/" + imei);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<ChildModel>(await response.Content.ReadAsStringAsync());
                }
                else if(ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetByImei(imei);
                }
            }
            catch (Exception) { }

            return model;
        }

        public static async Task<ChildModel> GetById(string id)
        {
            ChildModel model = null;

            try
            {
                // Unlike GetByImei there is no blank check, so a null id produces the path
                // api/child/ and the result depends on the server's answer.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/child/" + id);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<ChildModel>(await response.Content.ReadAsStringAsync());
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetById(id);
                }
            }
            catch (Exception) { }

            return model;
        }

        public static async Task<AppLockModel> GetAppLockByChildId(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return null;

            AppLockModel model = null;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/child/applock/" + id);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<AppLockModel>(await response.Content.ReadAsStringAsync());
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetAppLockByChildId(id);
                }
            }
            catch (Exception) { }

            return model;
        }

        public async Task<bool> Delete(ChildModel model)
        {
            bool retorno = false;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                // The DELETE carries the serialized child as its body, which DeleteAsync has no
                // overload for, so an explicit HttpRequestMessage with an absolute URI is built
                // and passed to SendAsync.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, "https://api.service.example/" + "api/child");
                request.Content = content;
                HttpResponseMessage response = await GuardianHttpClient.SendAsync(request);
                // The success status serves as both the return value and the shared connectivity
                // flag.
                retorno = HasNetConnection = response.IsSuccessStatusCode;
                if (!HasNetConnection && ManageGuardianHttpClient(response.StatusCode))
                {
                    return await Delete(model);
                }
            }
            catch (Exception) { }

            return retorno;
        }
    }
}
