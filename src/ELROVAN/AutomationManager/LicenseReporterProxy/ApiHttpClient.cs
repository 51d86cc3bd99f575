/*
 * Sends license reporter requests to the Customer Portal with HttpWebRequest and returns a Result
 * together with the HTTP status and the response body. Every public call funnels into Send, which
 * sets up the optional proxy and writes a UTF-8 body. Send treats only 2xx codes as success but
 * still reads the body of error responses. GetAccessToken form-encodes the client credentials and
 * turns the JSON reply into an AccessToken, which the usage overload of PostMessage then sends as
 * its Authorization header. ProxyUsed is shared static state reset on each call, so it reflects
 * only the most recent request.
 */
using ELROVAN.AutomationManager.LicenseReporterProxy.Models;
using ELROVAN.AutomationManager.LicenseReporterProxy.Security;
using GalvoMex;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace ELROVAN.AutomationManager.LicenseReporterProxy {
    /// <summary>
    /// HTTP calls to the Customer Portal. Every address is built on the base URL of the reporter configuration:
    /// GET {url} (ping), POST {url}/token (client credentials), POST {url}/usages/{productSiteId} (usage report,
    /// bearer token) and POST {url}/registrations/{verificationCode} (product site registration).
    /// </summary>
    internal static class ApiHttpClient {
        private const string TOKEN_PATH = "token";
        private const string USAGES_PATH = "usages/";
        private const string REGISTRATIONS_PATH = "registrations/";
        private const string JSON_CONTENT_TYPE = "application/json";
        /// <summary>
        /// 60000 ms is 60 seconds; it is applied as the request Timeout for both GetRequestStream
        /// and GetResponse.
        /// </summary>
        private const int TIMEOUT_MS = 60000;

        /// <summary>
        /// The proxy the last call went through ("none" without proxy).
        /// </summary>
        public static string ProxyUsed { get; private set; }

        /// <summary>
        /// A GET with no body and no extra headers; any 2xx reply from the base URL counts as
        /// reachable, and message carries the reply text.
        /// </summary>
        public static Result Ping(ProxySettings proxySettings, string url, out HttpStatusCode statusCode, out string message) {
            return Send(proxySettings, url, "GET", null, null, null, out statusCode, out message);
        }

        public static Result GetAccessToken(ProxySettings proxySettings, string url, SecureString clientId, SecureString clientSecret, out HttpStatusCode statusCode, out AccessToken accessToken) {
            // Stays null unless the call succeeds and the reply holds a non-empty access_token.
            accessToken = null;
            var request = new ClientCredentialsTokenRequest {
                client_id = clientId.ToNormalString(),
                client_secret = clientSecret.ToNormalString()
            };
            // Each key and value is percent-escaped and a null value is sent as empty; for
            // example, a client id "a b" becomes client_id=a%20b.
            string body = string.Join("&", request.AsFormUrlEncoded().Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));

            string message;
            Result result = Send(proxySettings, Combine(url, TOKEN_PATH), "POST", "application/x-www-form-urlencoded", body, null, out statusCode, out message);
            // Only a 2xx reply is parsed; otherwise message holds the error body and the failed
            // Result is returned unchanged.
            if (result) {
                var response = JsonConvert.DeserializeObject<ClientCredentialsTokenResponse>(message);
                // A 2xx reply without an access_token is also turned into a failure, so callers
                // handle a single Result for both cases.
                if (response == null || string.IsNullOrEmpty(response.access_token)) {
                    result = new FailedResult("The token response holds no access token.");
                } else {
                    // expires_in seconds become a local expiry time, and an empty token_type
                    // defaults to Bearer inside the AccessToken constructor.
                    accessToken = new AccessToken(response.access_token, response.token_type, response.expires_in);
                }
            }
            return result;
        }

        public static Result PostMessage(AccessToken accessToken, ProxySettings proxySettings, string url, Guid productSiteId, string json, out HttpStatusCode statusCode, out string message) {
            // The header reads "{TokenType} {Token}", for example "Bearer abc"; accessToken must
            // not be null.
            var headers = new Dictionary<string, string> { { "Authorization", accessToken.TokenType + " " + accessToken.Token } };
            // The "D" format writes the id as 32 hex digits with hyphens and no braces, so the
            // path becomes usages/xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.
            return Send(proxySettings, Combine(url, USAGES_PATH + productSiteId.ToString("D")), "POST", JSON_CONTENT_TYPE, json, headers, out statusCode, out message);
        }

        public static Result PostMessage(ProxySettings proxySettings, string url, string verificationCode, string json, out HttpStatusCode statusCode, out string message) {
            // The verification code is escaped as a single path segment, and no Authorization
            // header is sent.
            return Send(proxySettings, Combine(url, REGISTRATIONS_PATH + Uri.EscapeDataString(verificationCode)), "POST", JSON_CONTENT_TYPE, json, null, out statusCode, out message);
        }

        private static string Combine(string url, string path) {
            // Trailing slashes are trimmed before joining, so both "base/" and "base" give
            // "base/token".
            return url.TrimEnd('/') + "/" + path;
        }

        private static Result Send(ProxySettings proxySettings, string url, string method, string contentType, string body, IDictionary<string, string> headers, out HttpStatusCode statusCode, out string message) {
            // The outputs get defaults first, so the early return and the exception path still
            // leave them set; Unused means no response was read.
            statusCode = HttpStatusCode.Unused;
            message = string.Empty;
            // ProxyUsed is reset on every call; CreateProxy overwrites it only when a proxy is
            // actually built.
            ProxyUsed = "none";

            if (string.IsNullOrEmpty(url)) {
                return new FailedResult("No URL is configured for the license reporter.");
            }

            Result result;
            try {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = TIMEOUT_MS;
                request.Accept = JSON_CONTENT_TYPE;
                // A null proxy means the request connects directly without any proxy.
                request.Proxy = CreateProxy(proxySettings);

                if (headers != null) {
                    foreach (var header in headers) {
                        request.Headers[header.Key] = header.Value;
                    }
                }

                // Only calls with a body (the POSTs) set a content type and length; the charset
                // suffix matches the UTF-8 bytes written.
                if (body != null) {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    request.ContentType = contentType + "; charset=utf-8";
                    request.ContentLength = data.Length;
                    using (Stream stream = request.GetRequestStream()) {
                        stream.Write(data, 0, data.Length);
                    }
                }

                HttpWebResponse response;
                try {
                    response = (HttpWebResponse)request.GetResponse();
                } catch (WebException ex) when (ex.Response is HttpWebResponse) {
                    response = (HttpWebResponse)ex.Response;
                }

                using (response) {
                    statusCode = response.StatusCode;
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                        message = reader.ReadToEnd();
                    }
                }

                // Codes 200–299 succeed; for example, 401 yields "HTTP 401 Unauthorized: <body>".
                int code = (int)statusCode;
                result = code >= 200 && code < 300
                    ? Result.OKResult
                    : (Result)new FailedResult("HTTP {0} {1}: {2}", code, statusCode, message);
            } catch (Exception ex) {
                // Any exception becomes a FailedResult; statusCode and message keep whatever was
                // set before the throw.
                result = new FailedResult(ex);
            }
            return result;
        }

        private static IWebProxy CreateProxy(ProxySettings proxySettings) {
            // Missing settings, or settings with UseProxy turned off, give null and so a direct
            // connection.
            if (proxySettings == null || !proxySettings.UseProxy) {
                return null;
            }

            // An empty port leaves the address as given; otherwise address "proxy" and port "8080"
            // become "proxy:8080".
            string address = string.IsNullOrEmpty(proxySettings.ServerPort)
                ? proxySettings.ServerAddress
                : proxySettings.ServerAddress + ":" + proxySettings.ServerPort;
            var proxy = new WebProxy(address);
            // Credentials are attached only when UseCredentials is set.
            if (proxySettings.UseCredentials) {
                proxy.Credentials = new NetworkCredential(proxySettings.Username, proxySettings.Password);
            }
            ProxyUsed = address;
            return proxy;
        }
    }
}
