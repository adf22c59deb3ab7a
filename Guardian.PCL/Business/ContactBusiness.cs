/*
 * Posts a contact message as JSON to api/contact and returns whether the server accepted it. A
 * non-success status causes a recursive resend when ManageGuardianHttpClient returns true, and any
 * exception yields false.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class ContactBusiness : BaseBusiness
    {
        public static async Task<bool> SendContact(ContactModel model)
        {
            bool ret = false;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/contact", content);

                // The returned bool mirrors the shared HasNetConnection flag set by this call.
                ret = HasNetConnection = response.IsSuccessStatusCode;

                if (!HasNetConnection && ManageGuardianHttpClient(response.StatusCode))
                {
                    return await SendContact(model);
                }
            }
            catch (Exception) { }

            return ret;
        }
    }
}
