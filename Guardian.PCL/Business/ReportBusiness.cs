/*
 * Triggers and reads server-side reports under api/report. GetReportCSV returns a report body as
 * text and GetLastSalesReport a deserialized list for a date range. The other instance methods
 * call server jobs and return the status name on success. Every method sets HasNetConnection,
 * passes a failed status to ManageGuardianHttpClient and calls itself again when that returns
 * true.
 */
using Guardian.PCL.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Guardian.PCL.Business
{
    public class ReportBusiness : BaseBusiness
    {
        /// <summary>
        /// The optional TimeSpan goes straight to the BaseBusiness constructor; GetLastSalesReport
        /// is static and needs no instance.
        /// </summary>
        public ReportBusiness(TimeSpan? time = null) : base(time) { }

        public async Task<string> GetReportCSV(string reportName)
        {
            // An empty string means a failed status that was not retried; null, set in the catch,
            // means the request threw.
            var result = string.Empty;

            try
            {
                // reportName is appended without escaping, so it must already be a valid path
                // segment.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/report/" + reportName);

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    result = await response.Content.ReadAsStringAsync();
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetReportCSV(reportName);
            }
            catch (Exception ex)
            {
                result = null;
            }

            return result;
        }

        public static async Task<List<LastSaleReportModel>> GetLastSalesReport(DateTime? startDate, DateTime? endDate)
        {
            List<LastSaleReportModel> result = null;

            try
            {
                // Both dates are formatted as four-digit year, month and day joined by dashes; if
                // either date is null, .Value throws inside the try, the catch swallows it and the
                // method returns null.
                HttpResponseMessage response = await GuardianHttpClient.GetAsync(
                    "api/report/getlastsales/" + startDate.Value.ToString("yyyy-MM-dd") + "/" + endDate.Value.ToString("yyyy-MM-dd"));

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    result = JsonConvert.DeserializeObject<List<LastSaleReportModel>>(
                        await response.Content.ReadAsStringAsync());
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GetLastSalesReport(startDate, endDate);
            }
            catch (Exception) {}

            return result;
        }

        public async Task<string> GenerateReports()
        {
            // Three outcomes come back as strings: the status name on success, an empty string for
            // a failed status that is not retried, or the exception text.
            var result = string.Empty;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/report/generatereports");

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    result = response.StatusCode.ToString();
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await GenerateReports();
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, becomes the return value, so
                // callers cannot treat any non-empty string as success.
                result = ex.ToString();
            }

            return result;
        }

        public async Task<string> UpdateGoogleSubscription()
        {
            // Returns "OK"-style status names the same way as GenerateReports, so a caller must
            // compare against the expected name rather than test for non-empty.
            var result = string.Empty;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/report/updategooglesubscription");

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    result = response.StatusCode.ToString();
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await UpdateGoogleSubscription();
            }
            catch (Exception ex)
            {
                result = ex.ToString();
            }

            return result;
        }

        public async Task<string> UpdateAppleSubscription()
        {
            // On a failed status where ManageGuardianHttpClient returns false, the empty string
            // set here is returned.
            var result = string.Empty;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/report/updateapplesubscription");

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    result = response.StatusCode.ToString();
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await UpdateAppleSubscription();
            }
            catch (Exception ex)
            {
                result = ex.ToString();
            }

            return result;
        }

        public async Task<string> UpdateCieloSubscription()
        {
            // The response body is never read here; only the status decides the result.
            var result = string.Empty;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/report/updatecielosubscription");

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    result = response.StatusCode.ToString();
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await UpdateCieloSubscription();
            }
            catch (Exception ex)
            {
                result = ex.ToString();
            }

            return result;
        }

        public async Task<string> SendAllRdConversion()
        {
            // A true answer from ManageGuardianHttpClient repeats the whole request, and that
            // call's string replaces this one.
            var result = string.Empty;

            try
            {
                HttpResponseMessage response = await GuardianHttpClient.GetAsync("api/report/sendallrdconversion");

                HasNetConnection = response.IsSuccessStatusCode;

                if (HasNetConnection)
                    result = response.StatusCode.ToString();
                else if (ManageGuardianHttpClient(response.StatusCode))
                    return await SendAllRdConversion();
            }
            catch (Exception ex)
            {
                result = ex.ToString();
            }

            return result;
        }

    }
}
