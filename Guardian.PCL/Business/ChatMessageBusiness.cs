using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class ChatMessageBusiness : BaseBusiness
    {
        public static async Task<string> Save(ChatMessageModel model)
        {
            string id = string.Empty;

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/chatmessage", content);
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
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

        // the child's messages after filter.InsertDate, oldest first (of one Type when it is set)
        public static async Task<List<ChatMessageModel>> GetChatMessageByFilter(ChatFilterModel filter)
        {
            List<ChatMessageModel> list = new List<ChatMessageModel>();

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(filter), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/chatmessage/filter", content);
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    list = JsonConvert.DeserializeObject<List<ChatMessageModel>>(await response.Content.ReadAsStringAsync()) ?? list;
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetChatMessageByFilter(filter);
                }
            }
            catch (Exception) { }

            return list;
        }
    }
}
