using Newtonsoft.Json;
using ELROVAN.AutomationManager.LicenseReporterProxy.Models;
using GalvoMex;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;

namespace ELROVAN.AutomationManager.LicenseReporterProxy {
    /// <summary>
    /// Proxy class that allows  the caller to send usage reporting information to the Customer Portal.
    /// </summary>
    public class LicenseReporter {
        AccessToken m_accessToken;

        private ProxySettings m_proxySettings;

        /// <summary>
        /// Retrieves last HTTP status code
        /// </summary>
        public HttpStatusCode LastHttpStatusCode { get; private set; }

        /// <summary>
        /// Retrieves last sent message
        /// </summary>
        public string LastRequestMessage { get; private set; }

        /// <summary>
        /// Retrieves last response message
        /// </summary>
        public string LastResponseMessage { get; private set; }

        /// <summary>
        /// Retrieves last proxy used message
        /// </summary>
        public string LastProxyUsed { get; private set; }

        /// <summary>
        /// Creates new <see cref="LicenseReporter"/> class.
        /// </summary>
        public LicenseReporter() {
        }

        /// <summary>
        /// Configures proxy settings.
        /// </summary>
        /// <param name="address">Proxy host address</param>
        /// <param name="port">Proxy port</param>
        /// <param name="username">Proxy username</param>
        /// <param name="password">Proxy password</param>
        /// <returns><see cref="Result"/> containing success or failure.</returns>
        public Result SetProxy(string address = null, string port = null, string username = null, SecureString password = null) {
            m_proxySettings = new ProxySettings(address, port, username, password);
            return Result.OKResult;
        }

        /// <summary>
        /// Sends a GET command to the specified URL to test if reaching it is possible.
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns></returns>
        public Result TestConnection(string url) {
            Result result;
            LastHttpStatusCode = HttpStatusCode.Unused;
            LastRequestMessage = string.Empty;
            LastResponseMessage = string.Empty;
            try {
                HttpStatusCode statusCode = HttpStatusCode.Unused;
                string message = string.Empty;
                result = ApiHttpClient.Ping(m_proxySettings, url, out statusCode, out message);
                LastHttpStatusCode = statusCode;
                LastResponseMessage = (result) ? message : result.Error;
                LastProxyUsed = ApiHttpClient.ProxyUsed;
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }

        /// <summary>
        /// For testing purposes, it allows the caller to obtain a usage report request that can be later to used in the Postman app or any other tester.
        /// </summary>
        /// <param name="factDate">Fact date</param>
        /// <param name="summary">Summary information for serialization</param>
        /// <param name="period">Period</param>
        /// <param name="json">Raw JSON</param>
        /// <returns></returns>
        public Result GetDefaultUsageReportRequest(DateTime factDate, string summary, string period, string json) {
            LastHttpStatusCode = HttpStatusCode.Unused;
            LastRequestMessage = string.Empty;
            LastResponseMessage = string.Empty;
            Result result;
            try {
                result = PrepareReportUsage(factDate, DateTime.MinValue, summary, period, new List<Guid>(), 0, string.Empty, json, out UsageReport report);
                if (result) {
                    if (PrepareReportUsageRequest(report, Guid.Empty, out string request)) {
                        LastRequestMessage = request;
                    }
                }
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }

        /// <summary>
        /// Sends the report usage to the Customer Portal.
        /// </summary>
        /// <param name="productSiteId">Obtained from the registration process.</param>
        /// <param name="url">Usage reporting URL</param>
        /// <param name="clientId">Authentication client ID</param>
        /// <param name="clientSecret">Authentication client secret</param>
        /// <param name="factDate">Date of the fact to report</param>
        /// <param name="currentUTCDateTime">Current date and time in UTC</param>
        /// <param name="summary">Summary information for serialization</param>
        /// <param name="period">Period</param>
        /// <param name="json">Raw JSON</param>
        /// <param name="licenseKeys">List of license keys associated with this installation site</param>
        /// <param name="currentDbLevel">Database level number (now or sometime before), 0 if unknown</param>
        /// <param name="currentVersion">Current product version string</param>
        /// <returns></returns>
        public Result SendReport(Guid productSiteId, string url, SecureString clientId, SecureString clientSecret, DateTime factDate, DateTime currentUTCDateTime,
            string summary, string period, List<Guid> licenseKeys, int currentDbLevel, string currentVersion, string json) {
            LastHttpStatusCode = HttpStatusCode.Unused;
            LastRequestMessage = string.Empty;
            LastResponseMessage = string.Empty;
            Result result;
            try {
                result = GetAccessToken(url, clientId, clientSecret);
                if (result) {
                    result = PrepareReportUsage(factDate, currentUTCDateTime, summary, period, licenseKeys, currentDbLevel, currentVersion, json, out UsageReport report);
                    if (result) {
                        result = PostUsage(m_accessToken, url, productSiteId, report);
                        if (PrepareReportUsageRequest(report, productSiteId, out string request)) {
                            LastRequestMessage = request;
                        }
                    }
                }
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }

        /// <summary>
        /// Registers a new product and its associated installation site.
        /// </summary>
        /// <param name="url">Registration URL</param>
        /// <param name="pisid">Internal ID for the instance where this product is installed.</param>
        /// <param name="pid">Product ID</param>
        /// <param name="pname">Product name</param>
        /// <param name="psname">Product short name</param>
        /// <param name="version">Product version. If same product reports different versions, they are considered different products.</param>
        /// <param name="dblevel">Database from where this product is operating. Version attribute mentioned above always take precedence over database levels.</param>
        /// <param name="verificationCode">Verification code</param>
        /// <param name="productSiteId">Product installation site ID in the Customer Portal (the one they will provide in the usage reports)</param>
        /// <param name="clientId">Authorization client ID</param>
        /// <param name="clientSecret">Authorization client secret</param>
        /// <returns></returns>
        public Result Register(string url, Guid pisid, Guid pid, string pname, string psname, string version, string dblevel, string verificationCode, out Guid productSiteId, out string clientId, out string clientSecret) {
            Result result;
            productSiteId = Guid.Empty;
            clientId = string.Empty;
            clientSecret = string.Empty;
            LastHttpStatusCode = HttpStatusCode.Unused;
            LastRequestMessage = string.Empty;
            LastResponseMessage = string.Empty;
            try {
                var registrationInput = new RegistrationInputInfo {
                    ProductInstallationSiteId = pisid,
                    BackofficeProductId = pid,
                    ProductName = pname,
                    ProductVersion = version,
                    Name = psname,
                    ProductDatabaseLevel = dblevel
                };
                result = RegisterProductSite(registrationInput, url, verificationCode, out RegistrationOutputInfo registrationOutput);
                if (result) {
                    productSiteId = registrationOutput.ProductSiteId;
                    clientId = registrationOutput.ClientId;
                    clientSecret = registrationOutput.ClientSecret;
                }
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }

        /// <summary>
        /// Reads back a usage report request stored by <see cref="GetDefaultUsageReportRequest"/>.
        /// </summary>
        /// <param name="request">The stored request (JSON)</param>
        /// <param name="productSiteId">Product site ID of the request</param>
        /// <param name="factDate">Date of the reported fact</param>
        /// <param name="productSentDate">Date the product sent the report</param>
        /// <param name="summary">Summary information</param>
        /// <param name="licenseKeys">Reported license keys</param>
        /// <param name="dbLevel">Database level</param>
        /// <param name="productVersion">Product version</param>
        /// <param name="period">Period</param>
        /// <param name="json">Raw JSON of the usage data</param>
        public static Result GetExportReportData(string request, out Guid productSiteId, out DateTime factDate, out DateTime productSentDate, out string summary,
            out IEnumerable<string> licenseKeys, out int dbLevel, out string productVersion, out string period, out string json) {
            productSiteId = Guid.Empty;
            factDate = DateTime.MinValue;
            productSentDate = DateTime.MinValue;
            summary = string.Empty;
            licenseKeys = new List<string>();
            dbLevel = 0;
            productVersion = string.Empty;
            period = string.Empty;
            json = string.Empty;
            Result result;
            try {
                var usageRequest = string.IsNullOrEmpty(request) ? null : JsonConvert.DeserializeObject<UsageReportRequest>(request);
                if (usageRequest == null) {
                    result = new FailedResult("NoUsageReportAvailable");
                } else {
                    productSiteId = usageRequest.ProductSiteId;
                    factDate = usageRequest.FactDate;
                    productSentDate = usageRequest.ProductSentDate;
                    summary = usageRequest.Summary;
                    var keys = new List<string>();
                    if (usageRequest.Licenses != null) {
                        foreach (var license in usageRequest.Licenses) {
                            keys.Add(license.Key);
                        }
                    }
                    licenseKeys = keys;
                    dbLevel = usageRequest.ProductDatabaseLevel;
                    productVersion = usageRequest.ProductVersion;
                    period = usageRequest.DogTag;
                    json = usageRequest.DecodedData;
                    result = Result.OKResult;
                }
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }

        private Result GetAccessToken(string url, SecureString clientId, SecureString clientSecret) {
            Result result;
            try {
                bool shouldRenew = false;
                if (m_accessToken != null) {
                    shouldRenew = m_accessToken.ExpiryDateTime <= DateTime.Now;
                } else {
                    shouldRenew = true;
                }
                if (shouldRenew) {
                    if (clientId.Length == 0) {
                        result = new FailedResult("ClientIdCannotBeEmpty");
                    } else if (clientSecret.Length == 0) {
                        result = new FailedResult("ClientSecretCannotBeEmpty");
                    } else {
                        result = ApiHttpClient.GetAccessToken(m_proxySettings, url, clientId, clientSecret, out HttpStatusCode statusCode, out AccessToken accessToken);
                        LastHttpStatusCode = statusCode;
                        if (result) {
                            m_accessToken = accessToken;
                        } else {
                            result = new FailedResult("FailedToGetAccessTokenX", result.Error);
                        }
                    }
                } else {
                    result = Result.OKResult;
                }
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }

        private Result PostUsage(AccessToken accessToken, string url, Guid productSiteId, UsageReport usageReport) {
            Result result;
            try {
                if (accessToken == null) {
                    result = new FailedResult("NoAccessTokenAvailable");
                } else if (usageReport == null) {
                    result = new FailedResult("NoUsageReportAvailable");
                } else if (!productSiteId.IsValid()) {
                    result = new FailedResult("IDProductSiteIDCannotBeEmpty");
                } else {
                    string reportJson = JsonConvert.SerializeObject(usageReport);
                    result = ApiHttpClient.PostMessage(accessToken, m_proxySettings, url, productSiteId, reportJson, out HttpStatusCode statusCode, out string message);
                    LastHttpStatusCode = statusCode;
                    LastResponseMessage = message;
                    LastRequestMessage = reportJson;
                    LastProxyUsed = ApiHttpClient.ProxyUsed;
                }
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }

        private Result RegisterProductSite(RegistrationInputInfo registrationInput, string url, string verificationCode, out RegistrationOutputInfo registrationOutput) {
            Result result;
            registrationOutput = null;
            try {
                if (registrationInput == null) {
                    result = new FailedResult("NoRegistrationInputProvided");
                } else if (string.IsNullOrEmpty(verificationCode)) {
                    result = new FailedResult("NoVerificationCodeProvided");
                } else {
                    string registrationInputJson = JsonConvert.SerializeObject(registrationInput);
                    result = ApiHttpClient.PostMessage(m_proxySettings, url, verificationCode, registrationInputJson, out HttpStatusCode statusCode, out string message);
                    LastProxyUsed = ApiHttpClient.ProxyUsed;
                    LastResponseMessage = message;
                    LastRequestMessage = registrationInputJson;
                    LastHttpStatusCode = statusCode;
                    if (result.IsOk) {
                        registrationOutput = JsonConvert.DeserializeObject<RegistrationOutputInfo>(message);
                    }
                }
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }

        private Result PrepareReportUsage(DateTime factDate, DateTime currentUTCDateTime, string summary, string period, List<Guid> licenseKeys,
                int currentDbLevel, string currentVersion, string json, out UsageReport report) {
            Result result;
            report = null;
            try {
                report = new UsageReport {
                    FactDate = factDate,
                    ProductSentDate = currentUTCDateTime
                };
                var licensesInfo = new List<LicenseInfo>();
                foreach (var licenseKey in licenseKeys) {
                    licensesInfo.Add(new LicenseInfo {
                        Key = licenseKey.ToELROVANString()
                    });
                }
                report.Licenses = licensesInfo;
                report.Summary = summary;
                report.DogTag = period;
                report.ProductVersion = currentVersion;
                report.ProductDatabaseLevel = currentDbLevel;
                report.RawDataBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                result = Result.OKResult;
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }

        private Result PrepareReportUsageRequest(UsageReport report, Guid productSiteId, out string request) {
            Result result;
            request = string.Empty;
            try {
                var uiRequest = new UsageReportRequest {
                    DecodedData = Encoding.UTF8.GetString(Convert.FromBase64String(report.RawDataBase64)),
                    ProductSentDate = report.ProductSentDate,
                    ProductSiteId = productSiteId,
                    ProductVersion = report.ProductVersion,
                    Summary = report.Summary,
                    Licenses = report.Licenses,
                    FactDate = report.FactDate,
                    ProductDatabaseLevel = report.ProductDatabaseLevel,
                    RawDataBase64 = string.Empty,
                    DogTag = report.DogTag
                };
                request = JsonConvert.SerializeObject(uiRequest);
                result = Result.OKResult;
            } catch (Exception ex) {
                result = new FailedResult(ex);
            }
            return result;
        }
    }
}
