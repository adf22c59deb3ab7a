/*
 * Saves and looks up author records under api/authorsos through GuardianHttpClient. Save sends the
 * model as JSON and copies the response body into its _id. The two lookups read one author by id
 * or a list by name. Each call sets HasNetConnection and hands a failed status to
 * ManageGuardianHttpClient; the lookups call themselves again when it returns true. Exceptions are
 * swallowed, so each method returns its starting value on failure.
 */
using Guardian.PCL.Models.SOSParent;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business.SOSParent
{
    public class AuthorSOSBusiness : BaseBusiness
    {
        /// <summary>
        /// The caller's model is changed in place: its _id receives the raw response body on
        /// success, and a failed status is passed to ManageGuardianHttpClient without repeating the
        /// post.
        /// </summary>
        public static async Task Save(AuthorSOSModel model)
        {
            try
            {
                StringContent jsonContent = new StringContent(
                   JsonConvert.SerializeObject(model),
                   Encoding.UTF8,
                   "application/json");

                HttpResponseMessage response = await GuardianHttpClient.PostAsync(
                    "api/authorsos/save", jsonContent);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model._id = await response.Content.ReadAsStringAsync();
                else
                    ManageGuardianHttpClient(response.StatusCode);
            }
            catch (Exception) { }
        }

        public static async Task<AuthorSOSModel> GetByAuthorById(string id)
        {
            // Failure gives an empty model, not null, so detecting it means checking a field
            // rather than testing for null.
            var model = new AuthorSOSModel();

            try
            {
                // The id goes into the query string without escaping, unlike the name in
                // GetByName.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync(
                   "api/authorsos/getauthor?id=" + id);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<AuthorSOSModel>(
                        await response.Content.ReadAsStringAsync());
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetByAuthorById(id);
            }
            catch (Exception) {}

            return model;
        }

        public static async Task<List<AuthorSOSModel>> GetByName(string name)
        {
            // Stays null on failure, unlike the empty model GetByAuthorById returns.
            List<AuthorSOSModel> model = null;

            try
            {
                // The name is escaped as a data string, e.g. "a b" becomes "a%20b"; a null name
                // makes EscapeDataString throw, and the catch turns that into a null result.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync(
                    "api/authorsos/name/" + Uri.EscapeDataString(name));

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<List<AuthorSOSModel>>(
                        await response.Content.ReadAsStringAsync());
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetByName(name);
            }
            catch (Exception) {}

            return model;
        }
    }
}
