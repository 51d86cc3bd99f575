/*
 * Builds an OAuth 2.0 client credentials token request and renders its fields as form name and
 * value pairs.
 */
using System;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.LicenseReporterProxy.Security
{
    internal class ClientCredentialsTokenRequest
    {
        public String client_id { get; set; }
        public String client_secret { get; set; }
        public String grant_type { get; set; }

        public ClientCredentialsTokenRequest()
        {
            // The grant type is fixed here, so callers set only the client id and secret.
            grant_type = "client_credentials";
        }

        /// <summary>
        /// Lazy iterator: values are read during enumeration, in the order grant_type, client_id,
        /// client_secret.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> AsFormUrlEncoded()
        {
            yield return new KeyValuePair<string, string>("grant_type", grant_type);
            yield return new KeyValuePair<string, string>("client_id", client_id);
            yield return new KeyValuePair<string, string>("client_secret", client_secret);
        }
    }
}
