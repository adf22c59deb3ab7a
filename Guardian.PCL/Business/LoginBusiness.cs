/*
 * Validates parent logins against the server and returns the resulting ParentModel, either for a
 * submitted model or for an Apple sign-in id. On success the result is replaced by the server's
 * deserialized model. A failed status is repeated when ManageGuardianHttpClient allows it. Errors
 * are reported through IsError rather than as exceptions.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Guardian.PCL.Models;
using MvvmHelpers;
using Newtonsoft.Json;

namespace Guardian.PCL.Business
{
    public class LoginBusiness : BaseBusiness
    {
        public static async Task<ParentModel> ValidateAndLogAccess(ParentModel model)
        {
            // The result starts as the caller's own object, so on failure IsError is set on the
            // argument itself and that same instance is returned.
            var returnModel = model;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/login", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    returnModel = JsonConvert.DeserializeObject<ParentModel>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await ValidateAndLogAccess(model);
                    }   
                    returnModel.IsError = true;
                }
            }
            catch (Exception e)
            {
                returnModel.IsError = true;
            }

            return returnModel;
        }

        public static async Task<ParentModel> ValidadeAppleLoginAndLogAccess(string id)
        {
            var returnModel = new ParentModel();
            try
            {
                // The id is serialized as a JSON string literal, so the body is the quoted id
                // rather than an object.
                var httpContent = new StringContent(JsonConvert.SerializeObject(id), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/login/apple", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    returnModel = JsonConvert.DeserializeObject<ParentModel>(stringResponse);
                }
                else
                {
                    // A failed status that is not repeated returns the fresh ParentModel created
                    // above without setting IsError; in this method only an exception sets it.
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await ValidadeAppleLoginAndLogAccess(id);
                    }
                }
            }
            catch (Exception e)
            {
                returnModel.IsError = true;
            }
            return returnModel;
        }
    }
}
