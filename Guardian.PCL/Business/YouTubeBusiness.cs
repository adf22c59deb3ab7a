/*
 * Fetches subscription and liked-video data as YouTubeModel objects through a new HttpClient per
 * call, using the URL that GetYouTubeSubsUrl or GetYouTubeLikedVidUrl returns for the token. These
 * calls bypass GuardianHttpClient, so no status reaches ManageGuardianHttpClient and nothing is
 * repeated.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class YouTubeBusiness : BaseBusiness
    {
        public static async Task<YouTubeModel> GetSubscribers(string token)
        {
            // A failure leaves this empty model rather than null; HasNetConnection still reflects
            // this response's status.
            YouTubeModel model = new YouTubeModel();

            try
            {
                using HttpClient client = new HttpClient();
                using HttpResponseMessage response = await client.GetAsync(GetYouTubeSubsUrl(token));
                // The client and the response are disposed when the try block ends, after the body
                // has been read.
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<YouTubeModel>(
                        await response.Content.ReadAsStringAsync());
            }
            catch (Exception) {}

            return model;
        }

        public static async Task<YouTubeModel> GetLikedVideos(string token)
        {
            // Same fallback as GetSubscribers: an empty model on a failed status or an exception.
            YouTubeModel model = new YouTubeModel();

            try
            {
                using HttpClient client = new HttpClient();
                using HttpResponseMessage response = await client.GetAsync(GetYouTubeLikedVidUrl(token));
                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    model = JsonConvert.DeserializeObject<YouTubeModel>(
                        await response.Content.ReadAsStringAsync());
            }
            catch (Exception){}

            return model;
        }
    }
}
