/*
 * Posts one lock-log entry as JSON and discards the response. It neither updates HasNetConnection
 * nor repeats failed calls, and any exception is caught, so the caller never sees a failure.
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
    public class LockLogBusiness : BaseBusiness
    {
        public static async Task Create(LockLogModel model)
        {
            try
            {
                var httpContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                await GuardianHttpClient.PostAsync("api/locklog", httpContent);
            }
            catch (Exception e)
            {
            }
        }
    }
}
