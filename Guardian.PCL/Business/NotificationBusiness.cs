/*
 * Wraps the server's notification endpoints: sending single, batched or broadcast push
 * notifications, draining the server-side queue, checking for unread items, listing by parent or
 * child, and deleting. Each method builds its request and sets the shared HasNetConnection flag
 * from the status. On failure it calls ManageGuardianHttpClient and repeats the identical call
 * with the same arguments when that returns true. Exceptions are caught and the method falls back
 * to its default result of false, null or an empty string. All members are static except
 * SendAllPushNotificationsFromQueue, which needs an instance built through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Guardian.PCL.Models;
using MvvmHelpers;
using Newtonsoft.Json;

namespace Guardian.PCL.Business
{
    public class NotificationBusiness : BaseBusiness
    {
        /// <summary>
        /// The optional TimeSpan is only forwarded to the BaseBusiness constructor.
        /// </summary>
        public NotificationBusiness(TimeSpan? time = null) : base(time) { }

        public static async Task<bool> SendPushNotificationToAll(NotificationSendModel model)
        {
            bool retorno = false;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/notification/sendtoall", httpContent);
                // The chained assignment makes the return value and HasNetConnection the same
                // flag, so true means the server answered with a 2xx status.
                retorno = HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (!HasNetConnection)
                {
                    if(ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await SendPushNotificationToAll(model);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return retorno;
        }

        public static async Task<bool> SendPushNotification(NotificationModel model)
        {
            bool retorno = false;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var httpResponse = await GuardianHttpClient.PostAsync("api/notification", httpContent);
                retorno = HasNetConnection = httpResponse.IsSuccessStatusCode;

                if (!HasNetConnection)
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await SendPushNotification(model);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return retorno;
        }

        public static async Task<bool> SendPushNotifications(List<NotificationModel> model)
        {
            bool retorno = false;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                // The whole list goes in one request, so the single returned flag covers the batch
                // as a whole, not each notification.
                var httpResponse = await GuardianHttpClient.PostAsync("api/notification/list", httpContent);
                retorno = HasNetConnection = httpResponse.IsSuccessStatusCode;

                if (!HasNetConnection)
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await SendPushNotifications(model);
                    }
                }

            }
            catch (Exception e)
            {
            }
            return retorno;
        }

        /// <summary>
        /// Returns text instead of a flag: the status name on success, an empty string when a
        /// failure is not repeated, and the exception text when one is thrown.
        /// </summary>
        public async Task<string> SendAllPushNotificationsFromQueue()
        {
            var result = string.Empty;
            try
            {
                var httpResponse = await GuardianHttpClient.GetAsync($"api/notification/sendallfromqueue");
                HasNetConnection = httpResponse.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    // HttpStatusCode enum names are used, so a 200 response gives "OK".
                    result = httpResponse.StatusCode.ToString();   
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        // The repeat runs on this same instance.
                        return await SendAllPushNotificationsFromQueue();
                    }
                }
            }
            catch (Exception e)
            {
                result = e.ToString();
            }

            return result;
        }

        /// <summary>
        /// The result is true only when the request succeeds and its body parses as the JSON
        /// boolean true.
        /// </summary>
        public static async Task<bool> CheckNotReadedByParentId(string id)
        {
            bool retorno = false;
            try
            {
                // A null or empty id still issues the request, with the path
                // "api/notification/check/".
                var httpResponse = await GuardianHttpClient.GetAsync( $"api/notification/check/{id}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    // A body that is not a JSON boolean throws here and is caught below, leaving
                    // false.
                    retorno = JsonConvert.DeserializeObject<bool>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await CheckNotReadedByParentId(id);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return retorno;
        }

        /// <summary>
        /// Returns null, not an empty list, when the request fails or throws, so a failed fetch
        /// shows up as null while a parent with no notifications comes back as an empty list.
        /// </summary>
        public static async Task<List<NotificationModel>> GetByParentId(string id)
        {
            List<NotificationModel> model = null;
            try
            {
                var httpResponse = await GuardianHttpClient.GetAsync($"api/notification/{id}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    model = JsonConvert.DeserializeObject<List<NotificationModel>>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await GetByParentId(id);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return model;
        }

        /// <summary>
        /// Same contract as GetByParentId, but under the child path segment.
        /// </summary>
        public static async Task<List<NotificationModel>> GetByChildId(string id)
        {
            List<NotificationModel> model = null;
            try
            {
                var httpResponse = await GuardianHttpClient.GetAsync( $"api/notification/child/{id}");
                HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (HasNetConnection)
                {
                    var stringResponse = await httpResponse.Content.ReadAsStringAsync();
                    model = JsonConvert.DeserializeObject<List<NotificationModel>>(stringResponse);
                }
                else
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await GetByChildId(id);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return model;
        }

        /// <summary>
        /// Unlike the other calls, the id travels in a JSON string body rather than in the path.
        /// HttpClient.DeleteAsync takes no content, so the request is built by hand and sent with
        /// SendAsync to an absolute URI.
        /// </summary>
        public static async Task<bool> DeleteById(string id)
        {
            bool retorno = false;
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(id), Encoding.UTF8, "application/json");
                var requestMessage = new HttpRequestMessage()
                {
                    Content = httpContent,
                    Method = HttpMethod.Delete,
                    RequestUri = new Uri("https://api.parentalcontrol.example/" + "api/notification")
                };
                var httpResponse = await GuardianHttpClient.SendAsync(requestMessage);
                retorno = HasNetConnection = httpResponse.IsSuccessStatusCode;

                if (!HasNetConnection)
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        // The repeat rebuilds the request message, since an HttpRequestMessage
                        // cannot be sent twice.
                        return await DeleteById(id);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return retorno;
        }

        public static async Task<bool> DeleteByParentId(string id)
        {
            bool retorno = false;
            try
            {
                // Here the parent id goes in the path after the all segment, with no request body.
                var httpResponse = await GuardianHttpClient.DeleteAsync($"api/notification/all/{id}");
                retorno = HasNetConnection = httpResponse.IsSuccessStatusCode;
                if (!HasNetConnection)
                {
                    if (ManageGuardianHttpClient(httpResponse.StatusCode))
                    {
                        return await DeleteByParentId(id);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return retorno;
        }
    }
}
