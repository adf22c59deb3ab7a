/*
 * Access token data with a renew token and an absolute ExpiresAt time.
 */
using System;

namespace Guardian.PCL.Models
{
    public class YouTubeAccessModel
    {
        public String AccessToken { get; set; }
        public String ValidFor { get; set; }
        public String RenewToken { get; set; }
        public DateTime ExpiresAt { get; set; }
    }
}
