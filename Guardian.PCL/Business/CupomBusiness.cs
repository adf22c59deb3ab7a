/*
 * Reads, creates and deletes cupom records on the web API, with GetAll backed by a MonkeyCache
 * Barrel entry under the key GetAllCupom. GetAll serves the cached list while it is fresh;
 * otherwise it fetches the list and stores a non-empty result for 60 minutes. It falls back to the
 * Barrel entry when the request throws or returns an empty list. The write methods return only
 * whether the server answered with success.
 */
using Guardian.PCL.Models;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class CupomBusiness : BaseBusiness
    {
        public static async Task<List<CupomModel>> GetAll(bool useCache = true)
        {
            // Passing useCache as false skips this fresh-cache shortcut but not the Barrel
            // fallbacks below, and the recursive retry passes the same flag on.
            if (useCache && !Barrel.Current.IsExpired(key: "GetAllCupom"))
            {
                return Barrel.Current.Get<List<CupomModel>>(key: "GetAllCupom");
            }

            List<CupomModel> model = new List<CupomModel>();

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/cupom");

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                {
                    model = JsonConvert.DeserializeObject<List<CupomModel>>(await response.Content.ReadAsStringAsync());
                }
                else if (ManageGuardianHttpClient(response.StatusCode))
                {
                    return await GetAll(useCache);
                }
            }
            catch (Exception)
            {
                // On an exception the method returns whatever Barrel holds for the key instead of
                // the empty list built above.
                return Barrel.Current.Get<List<CupomModel>>(key: "GetAllCupom");
            }

            // An empty list is never cached. With 3 cupons from the server the entry is refreshed
            // for 60 minutes, but with 0 the previously cached list is returned, so an empty
            // answer cannot overwrite older data.
            if (model.Any())
            {
                Barrel.Current.Add(key: "GetAllCupom", data: model, expireIn: TimeSpan.FromMinutes(60));
            }
            else
            {
                return Barrel.Current.Get<List<CupomModel>>(key: "GetAllCupom");
            }

            return model;
        }

        public static async Task<bool> SaveCupom(CupomModel model)
        {
            bool ret = false;
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await GuardianHttpClient.PostAsync("api/cupom", content);

                ret = HasNetConnection = response.IsSuccessStatusCode;

                if (!HasNetConnection && ManageGuardianHttpClient(response.StatusCode))
                {
                    return await SaveCupom(model);
                }
            }
            catch (Exception) { }

            return ret;
        }

        public static async Task<bool> DeleteById(string id)
        {
            bool retorno = false;
            try
            {
                // The id is serialized as a JSON string literal, so an id abc goes into the DELETE
                // body as "abc" with quotes.
                var content = new StringContent(JsonConvert.SerializeObject(id), Encoding.UTF8, "application/json");
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, "https://api.service.example/" + "api/cupom");
                request.Content = content;
                HttpResponseMessage response = await GuardianHttpClient.SendAsync(request);
                retorno = HasNetConnection = response.IsSuccessStatusCode;
                if (!HasNetConnection && ManageGuardianHttpClient(response.StatusCode))
                {
                    return await DeleteById(id);
                }
            }
            catch (Exception) { }

            return retorno;
        }
    }
}
