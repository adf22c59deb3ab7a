using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class BaseBusiness
    {
        // The Guardian API's root; the GUARDIAN_API_URL setting points it at this machine
        public static readonly Uri ApiUrl = new Uri((Environment.GetEnvironmentVariable("GUARDIAN_API_URL") ?? "http://127.0.0.1:5080/").TrimEnd('/') + "/");

        static TimeSpan? timeout;
        static bool retrying;

        protected static HttpClient GuardianHttpClient { get; private set; } = NewHttpClient();

        public static bool HasNetConnection { get; set; }

        public BaseBusiness(TimeSpan? time = null)
        {
            if (time.HasValue && time != timeout)
            {
                timeout = time;
                GuardianHttpClient = NewHttpClient();
            }
        }

        static HttpClient NewHttpClient()
        {
            var client = new HttpClient(new ApiHostHandler { InnerHandler = new HttpClientHandler() }) { BaseAddress = ApiUrl };
            if (timeout.HasValue)
                client.Timeout = timeout.Value;
            return client;
        }

        // True when the call is worth one more try: a gateway or time-out failure, with a new client. Never twice in a row.
        protected static bool ManageGuardianHttpClient(HttpStatusCode statusCode)
        {
            var transient = statusCode == HttpStatusCode.BadGateway || statusCode == HttpStatusCode.ServiceUnavailable
                || statusCode == HttpStatusCode.GatewayTimeout || statusCode == HttpStatusCode.RequestTimeout;

            if (!transient || retrying)
            {
                retrying = false;
                return false;
            }

            GuardianHttpClient = NewHttpClient();
            retrying = true;
            return true;
        }

        protected static string GetCallingCodeUrl() => "api/callingcodes";

        protected static string GetAlphaCodeUrl(string alpha3Code) => new Uri(ApiUrl, "api/alpha/" + alpha3Code).ToString();

        protected static string GetYouTubeSubsUrl(string token) =>
            new Uri(ApiUrl, "youtube/v3/subscriptions?part=snippet&mine=true&maxResults=50&access_token=" + token).ToString();

        protected static string GetYouTubeLikedVidUrl(string token) =>
            new Uri(ApiUrl, "youtube/v3/videos?part=snippet&myRating=like&maxResults=50&access_token=" + token).ToString();

        // Some calls name the API's other hosts; they are all the API at ApiUrl. A success ends a retry streak.
        class ApiHostHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.RequestUri.IsAbsoluteUri && request.RequestUri.Authority != ApiUrl.Authority)
                    request.RequestUri = new Uri(ApiUrl, request.RequestUri.PathAndQuery.TrimStart('/'));

                var response = await base.SendAsync(request, cancellationToken);
                if (response.IsSuccessStatusCode)
                    retrying = false;
                return response;
            }
        }
    }
}
