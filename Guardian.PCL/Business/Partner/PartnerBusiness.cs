using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Guardian.PCL.Models.Partner;
using Newtonsoft.Json;

namespace Guardian.PCL.Business.Partner
{
    public class PartnerBusiness : BaseBusiness
    {
        // The customer the partner knows by phone (PartnerUserId) and CPF/CNPJ (Document); null when it is not a customer
        public static async Task<PartnerUserModel> GetPartnerUser(PartnerUserModel model)
        {
            PartnerUserModel modelRet = null;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/partner/user", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var result = await httpResponse.Content.ReadAsStringAsync();
                    modelRet = JsonConvert.DeserializeObject<PartnerUserModel>(result);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await GetPartnerUser(model);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return modelRet;
        }

        // Viva (Brazil) subscriber; null when the phone is not a subscriber
        public static async Task<PartnerSubscriberModel> GetWilaenUser(string phone)
        {
            return await GetSubscriber("wilaen", phone);
        }

        // Viva Bolivia subscriber; null when the phone is not a subscriber
        public static async Task<PartnerSubscriberModel> GetFenneriaUser(string phone)
        {
            return await GetSubscriber("fenneria", phone);
        }

        public static async Task<bool> CancelFenneriaUser(string partnerInternalUserId)
        {
            var ret = false;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(partnerInternalUserId), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/partner/fenneria/cancel", httpContent);
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var result = await httpResponse.Content.ReadAsStringAsync();
                    ret = JsonConvert.DeserializeObject<bool>(result);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await CancelFenneriaUser(partnerInternalUserId);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return ret;
        }

        private static async Task<PartnerSubscriberModel> GetSubscriber(string partner, string phone)
        {
            PartnerSubscriberModel model = null;
            try
            {
                if (string.IsNullOrWhiteSpace(phone))
                    return null;

                var httpResponse = await GuardianHttpClient.GetAsync($"api/partner/{partner}/{Uri.EscapeDataString(phone.Trim())}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    model = JsonConvert.DeserializeObject<PartnerSubscriberModel>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await GetSubscriber(partner, phone);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return model;
        }
    }
}
