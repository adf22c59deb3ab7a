/*
 * Calls the server's payment endpoints: creating a checkout, cancelling, a test cancellation of a
 * carnet, logging a cancellation and fetching a carnet. Each request sets the shared
 * HasNetConnection flag from the status. On a failed status it repeats itself with the same
 * argument when ManageGuardianHttpClient returns true, and exceptions are caught. Failures surface
 * differently per method: null for Create, false for the boolean calls, and an empty CarnetModel
 * or null for GetCarnet.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Guardian.PCL.Models;
using Guardian.PCL.Models.Payment;
using MvvmHelpers;
using Newtonsoft.Json;

namespace Guardian.PCL.Business
{
    public class PaymentBusiness : BaseBusiness
    {
        /// <summary>
        /// Returns the deserialized gateway result on success, and null when the call fails or
        /// throws.
        /// </summary>
        public static async Task<PaymentGatewayResultModel> Create(CheckoutModel model)
        {
            PaymentGatewayResultModel modelReturn = null;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/payment", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    modelReturn = JsonConvert.DeserializeObject<PaymentGatewayResultModel>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                       return await Create(model);
                    }
                }
            }
            catch (Exception e)
            {
            }

            return modelReturn;
        }

        /// <summary>
        /// True needs both a success status and a body that parses as the JSON boolean true. The
        /// cancel log model serves as the request body here and in SaveCancelLog.
        /// </summary>
        public static async Task<bool> Cancel(PaymentCancelLogModel model)
        {
            bool retorno = false;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/payment/cancel", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    retorno = JsonConvert.DeserializeObject<bool>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await Cancel(model);
                    }   
                }
            }
            catch (Exception e)
            {
            }
            return retorno;
        }

        /// <summary>
        /// Only the status matters here: the body is never read, so any 2xx response gives true.
        /// </summary>
        public static async Task<bool> TestCancelCarnet(string id)
        {
            bool retorno = false;
            try
            {
                var httpResponse = await GuardianHttpClient.GetAsync($"api/payment/testcancelcarnet/{id}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    retorno = true;
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await TestCancelCarnet(id);
                    }   
                }
            }
            catch (Exception e)
            {
                retorno = false;
            }
            return retorno;
        }

        /// <summary>
        /// Posts the log and returns nothing, so callers cannot learn whether it was stored; only
        /// HasNetConnection reflects the outcome.
        /// </summary>
        public static async Task SaveCancelLog(PaymentCancelLogModel model)
        {
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/payment/savecancellog", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (!HasNetConnection)
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        SaveCancelLog(model);
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Failure results differ by path: a failed status that is not repeated returns the empty
        /// CarnetModel created here, while an exception returns null, so callers must handle both.
        /// </summary>
        public static async Task<CarnetModel> GetCarnet(string carnetId)
        {
            CarnetModel carnet = new CarnetModel();
            try
            {
                // The id is sent as the carnetId query parameter rather than as a path segment.
                var httpResponse = await GuardianHttpClient.GetAsync($"api/payment/getcarnet?carnetId={carnetId}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    // If the body is the JSON literal null, Newtonsoft returns null and that is
                    // what the caller gets.
                    carnet = JsonConvert.DeserializeObject<CarnetModel>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                       return await GetCarnet(carnetId);
                    }   
                }
            }
            catch (Exception e)
            {
                return null;
            }

            return carnet;
        }
    }
}
