/*
 * Holds a token endpoint reply and derives an expiry moment from its lifetime in seconds.
 */
using System;

namespace ELROVAN.AutomationManager.LicenseReporterProxy.Security
{
    internal class ClientCredentialsTokenResponse
    {
        public String access_token { get; set; }
        public String token_type { get; set; }
        public Int32 expires_in { get; set; }

        public DateTime ExpiryDateTime
        {
            get
            {
                // Adds to the current UTC time at each read. For example, expires_in 3600 gives
                // one hour after the read.
                return DateTime.UtcNow.AddSeconds(expires_in);
            }
        }
    }
}
