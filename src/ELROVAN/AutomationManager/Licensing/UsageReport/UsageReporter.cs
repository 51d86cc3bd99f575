/*
 * Drives license-usage reporting: it reads the license reporter's configuration setting from the
 * database, tests the connection to the reporting endpoint and records the test outcome, builds
 * one stored usage report per period from collected usage data, and then sends stored unreported
 * reports on a retry schedule. Most public methods first load the configuration setting, then
 * parse its Data1 field into a report configuration, and go on only while each step's result
 * reports affected records. The same Setting object carries the current UTC time used for
 * timestamps and holds the last connection-test result, serialized into Data2. Each send goes
 * through a LicenseReporter whose proxy is configured from global properties first. Every method
 * turns exceptions into a FailedResult instead of throwing.
 */
using System;
using ELROVAN.AutomationManager.Common.Security;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Licenses;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Licenses;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.LicenseReporterProxy;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System.Collections.Generic;
using System.Security;

namespace ELROVAN.AutomationManager.Licensing.UsageReport
{
    public partial class UsageReporter
    {
        public UsageReporter()
        {
        }

        public Result TryLoadCheckConnectionResults(IDbClient dbClient, out DateTime currentUTCDateTime, out ReporterConnectionEntity connectionEntity)
        {
            // Outputs are preset so callers see DateTime.MinValue and null when no configuration
            // setting exists or an exception is caught.
            currentUTCDateTime = DateTime.MinValue;
            connectionEntity = null;
            Result result;
            Setting setting = null;

            try
            {
                result = TryLoadLicenseReporterConfigSettings(dbClient, out setting);
                // Only when a setting was actually loaded are its time and Data2 read; otherwise
                // the load result is returned as it is.
                if (result.HasRecordsAffected)
                {
                    currentUTCDateTime = setting.CurrentUTCDateTime;
                    result = TryGetCheckConnectionResults(setting, out connectionEntity);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tests whether the configured report URL can be reached and optionally saves the outcome
        /// into the configuration setting; the returned result reflects the test unless the test
        /// passed and saving then failed.
        /// </summary>
        public Result TryCheckConnection(IDbClient dbClient, Guid dispatcherGuid, bool saveResults, GlobalProperties properties, out bool canConnect, out string traceinfo)
        {
            canConnect = false;
            traceinfo = string.Empty;
            Result result;
            Setting setting;
            bool shouldContinue = true;
            ReportConfigurationEntity configurationEntity = null;

            try
            {
                result = TryLoadLicenseReporterConfigSettings(dbClient, out setting);
                // Each stage runs only if the previous one yielded records, so a missing setting
                // or an empty Data1 stops the method and its result is returned without a test.
                shouldContinue = result.HasRecordsAffected;

                if (shouldContinue)
                {
                    result = TryGetReporterSettings(setting, out configurationEntity);
                    shouldContinue = result.HasRecordsAffected;
                }

                if (shouldContinue)
                {
                    string testResult;
                    LicenseReporter reporter = new LicenseReporter();

                    // A proxy setup failure skips the HTTP test, leaves traceinfo empty and falls
                    // through to the failure branch below.
                    result = SetupProxy(properties, reporter);
                    if (result)
                    {
                        // This traceinfo is filled only when the test actually ran, including the
                        // proxy used, for diagnostics.
                        result = reporter.TestConnection(configurationEntity.Url);
                        traceinfo = string.Format("HttpStatusCode:{0}, HttpStatusMsg:{1}, ProxyUsed:{2}", reporter.LastHttpStatusCode, reporter.LastResponseMessage, reporter.LastProxyUsed);
                    }

                    if (result)
                    {
                        canConnect = true;
                        testResult = Strings.OK;
                    }
                    else
                    {
                        // Failures are always saved, whatever the caller passed in saveResults, so
                        // the stored Data2 shows the latest failed check.
                        testResult = string.Format("HttpStatusCode:{0}, HttpStatusMsg:{1}", reporter.LastHttpStatusCode, reporter.LastResponseMessage);
                        saveResults = true;
                    }

                    if (saveResults)
                    {
                        Result resultOfSaving = TrySaveCheckConnectionResults(dbClient, setting, dispatcherGuid, testResult);
                        // A failed test keeps its own failure result; the save result replaces it
                        // only after a successful test, so a save error is still reported.
                        if (result)
                        {
                            result = resultOfSaving;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Reports whether the dispatcher holds the licensing role, as decided by the dispatcher
        /// data access; hasRole stays false if an exception is caught.
        /// </summary>
        public Result HasLicensingRole(IDbClient dbClient, Guid dispatcherGuid, out bool hasRole)
        {
            hasRole = false;
            Result result;

            try
            {
                result = DispatcherDataAccess.IsRoleAssignedToDispatcher(dbClient, DispatcherRoleType.LicensingRole, dispatcherGuid, out hasRole);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Builds the stored report for a period: an existing report for that period is reused and
        /// updated, otherwise a new one is inserted; the request message it stores is what
        /// TrySendReport later parses and sends.
        /// </summary>
        public Result GenerateReport(IDbClient dbClient, DateTime currentUTCDateTime, string period, Guid collectionRowGuid)
        {
            string Peak;
            string updateData;
            Result result;
            ReportEntity report = null;

            try
            {
                bool isNewRecord = false;
                result = ReportDataAccess.TryConfirmReportDataForCollection(dbClient, period, out report);

                if (result)
                {
                    // A successful lookup with no report means this period has no record yet, so
                    // the later save must insert rather than update.
                    if (report == null)
                    {
                        isNewRecord = true;
                        report = new ReportEntity();
                    }

                    report.CollectionRowGuid = collectionRowGuid;
                    report.GeneratedDateTime = currentUTCDateTime;

                    // With an invalid collection id nothing is generated or saved, and the
                    // successful lookup result is returned.
                    if (report.CollectionRowGuid.IsValid())
                    {
                        ReportDataEntity reportData;
                        result = GenerateReportData(dbClient, collectionRowGuid, out reportData);

                        // GenerateReportData sets an affected-record count of one only when it
                        // built the data, so a missing collection or a failed point calculation
                        // ends here.
                        if (result.HasRecordsAffected)
                        {
                            LicenseReporter reporter = new LicenseReporter();
                            // The peak value is passed to the request builder as text.
                            Peak = string.Format("{0}", reportData.Peak);
                            result = reportData.ToJson(out updateData);

                            if (result)
                            {
                                result = reporter.GetDefaultUsageReportRequest(report.GeneratedDateTime, Peak, period, updateData);

                                if (result)
                                {
                                    // The built request is kept on the report so it can be sent
                                    // later without rebuilding it from usage data.
                                    report.Request = reporter.LastRequestMessage;

                                    if (isNewRecord)
                                    {
                                        result = ReportDataAccess.TryInsert(dbClient, report);
                                    }
                                    else
                                    {
                                        result = ReportDataAccess.TryUpdateBeforeSend(dbClient, report);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Generates the report for the period currently named in the collection settings, using
        /// that settings' UsageToReport as the collection row id and the setting's current UTC time
        /// as the generation time.
        /// </summary>
        public Result GenerateReportForCurrentPeriod(IDbClient dbClient, Guid dispatcherGuid, Setting setting, CollectionSettingsEntity collectionSettingsEntity)
        {
            Result result;
            try
            {
                result = GenerateReport(dbClient, setting.CurrentUTCDateTime, collectionSettingsEntity.CurrentPeriod,
                    collectionSettingsEntity.UsageToReport);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Sends every stored unreported report, one at a time, through a single proxy-configured
        /// reporter, collecting one trace line per report in order.
        /// </summary>
        public Result TryReportUsage(IDbClient dbClient, Guid dispatcherGuid, LicenseSummary licenseSummary, string currentVersion, GlobalProperties properties, out List<string> traceinfoList)
        {
            traceinfoList = new List<string>();
            Setting setting = null;
            Result result;
            bool shouldContinue = true;
            ReportConfigurationEntity configurationEntity = null;

            try
            {
                result = TryLoadLicenseReporterConfigSettings(dbClient, out setting);
                shouldContinue = result.HasRecordsAffected;

                if (shouldContinue)
                {
                    result = TryGetReporterSettings(setting, out configurationEntity);
                    shouldContinue = result.HasRecordsAffected;
                }

                if (shouldContinue)
                {
                    List<ReportEntity> unreportedData;
                    // The send loop runs only when unreported reports exist; an empty list leaves
                    // this lookup's result as the returned one.
                    result = ReportDataAccess.TryGetUnreportedData(dbClient, out unreportedData);

                    if (result.HasRecordsAffected)
                    {
                        int currentDbLevel;
                        // The current database level is read once and passed with every report
                        // sent below.
                        result = DbLevelDataAccess.TryGetCurrentDbLevel(dbClient, out currentDbLevel);

                        LicenseReporter reporter = new LicenseReporter();
                        result = SetupProxy(properties, reporter);

                        if (result)
                        {
                            // Per-report outcomes are written to each report entity by
                            // TrySendReport; the returned result reflects the proxy setup, not the
                            // individual sends.
                            foreach (ReportEntity entity in unreportedData)
                            {
                                string traceinfo;
                                TrySendReport(dbClient, dispatcherGuid, configurationEntity, setting.CurrentUTCDateTime, entity, reporter, licenseSummary, currentDbLevel, currentVersion, out traceinfo);
                                // A report skipped by the retry schedule still adds an entry, an
                                // empty string, so the list has one entry per unreported report.
                                traceinfoList.Add(traceinfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the first setting of the license reporter configuration type; the result carries
        /// an affected-record count of one only when such a setting exists, which is what callers
        /// test with HasRecordsAffected. Exceptions here are returned as a FailedResult without
        /// being passed to the exception handler.
        /// </summary>
        private Result TryLoadLicenseReporterConfigSettings(IDbClient dbClient, out Setting setting)
        {
            setting = null;
            Result result;

            try
            {
                result = new DataOKResult(0);
                List<Setting> settings;

                result = SettingDataAccess.TryGetSettingsByType(dbClient, SettingType.LICENSEREPORTERCONFIG, true, out settings);
                if (result)
                {
                    if (settings.Count > 0)
                    {
                        setting = settings[0];
                        result = new DataOKResult(1);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
            }

            return result;
        }

        /// <summary>
        /// Parses the report configuration (URL, site, client credentials) from the setting's Data1
        /// XML; a null setting or empty Data1 leaves the entity null and returns a DataOKResult
        /// with a count of zero.
        /// </summary>
        private Result TryGetReporterSettings(Setting setting, out ReportConfigurationEntity reportConfigEntity)
        {
            reportConfigEntity = null;
            Result result;

            try
            {
                result = new DataOKResult(0);

                if (setting != null)
                {
                    if (!string.IsNullOrEmpty(setting.Data1))
                    {
                        result = ReportConfigurationEntity.FromXml(setting.Data1, out reportConfigEntity);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
            }

            return result;
        }

        /// <summary>
        /// Reads the last saved connection-test outcome from Data2, the same field
        /// TrySaveCheckConnectionResults writes; a null setting or empty Data2 gives a null entity.
        /// </summary>
        private Result TryGetCheckConnectionResults(Setting setting, out ReporterConnectionEntity connectionEntity)
        {
            connectionEntity = null;
            Result result;

            try
            {
                result = new DataOKResult(0);

                if (setting != null)
                {
                    if (!string.IsNullOrEmpty(setting.Data2))
                    {
                        result = ReporterConnectionEntity.FromXml(setting.Data2, out connectionEntity);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
            }

            return result;
        }

        private Result TrySaveCheckConnectionResults(IDbClient dbClient, Setting setting, Guid dispatcherGuid, string testResult)
        {
            Result result;

            try
            {
                string xmlCheckResults;
                // The test time comes from the setting's current UTC time, not the local clock,
                // matching the time used elsewhere in this class.
                result = ReporterConnectionEntity.ToXml(new ReporterConnectionEntity()
                {
                    TestedBy = dispatcherGuid,
                    TestDateTime = setting.CurrentUTCDateTime,
                    TestResult = testResult
                }, out xmlCheckResults);

                if (result.HasRecordsAffected)
                {
                    // This changes the caller's Setting instance before the database update, so
                    // the caller sees the new Data2 even if the update fails.
                    setting.Data2 = xmlCheckResults;
                    result = SettingDataAccess.TryUpdateSettingWithNewTarget(dbClient, setting);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
            }

            return result;
        }

        /// <summary>
        /// Decides from the report's attempt count whether enough time has passed to send it, and
        /// if so sends it, records status, request and response on the entity, advances the attempt
        /// count and saves the entity. Returns null when the schedule says not yet, or for attempt
        /// counts outside 0 to 7.
        /// </summary>
        private Result TrySendReport(IDbClient dbClient, Guid dispatcherGuid, ReportConfigurationEntity configuration, DateTime currentUTCDateTime, ReportEntity entity, LicenseReporter licenseReporter, LicenseSummary licenseSummary, int currentDbLevel, string currentVersion, out string traceinfo)
        {
            traceinfo = string.Empty;
            Result result = null;
            bool sendReport = false;

            // The wait in hours grows with each attempt: 0, 2, 4, 8, 16, 24, 48; these are hours,
            // as case 7 passes TotalHours to the same check.
            switch (entity.ReportAttempts)
            {
                case 0:
                    sendReport = shouldSendReport(entity, currentUTCDateTime, 0);
                    break;

                case 1:
                    sendReport = shouldSendReport(entity, currentUTCDateTime, 2);
                    break;

                case 2:
                case 3:
                case 4:
                    // For attempts 2, 3 and 4 the wait is two to the power of the attempt count:
                    // 4, 8 and 16 hours.
                    uint waitTime = (uint)Math.Pow(2, entity.ReportAttempts);
                    sendReport = shouldSendReport(entity, currentUTCDateTime, waitTime);
                    break;

                case 5:
                    sendReport = shouldSendReport(entity, currentUTCDateTime, 24);
                    break;

                case 6:
                    sendReport = shouldSendReport(entity, currentUTCDateTime, 48);
                    break;

                // After seven attempts, reports are resent once a month: the wait runs from the
                // last report time to midnight on the first of the following month.
                case 7:
                    if (entity.ReportedDateTime.HasValue)
                    {
                        TimeSpan ts;
                        DateTime previousUpdate;
                        DateTime nextUpdate;

                        DateTime? reportedDateTime = entity.ReportedDateTime;
                        previousUpdate = reportedDateTime.Value;
                        // Example: last reported on the 20th at 10:00 of a 31-day month gives the
                        // 1st at 00:00 next month, 11 days 14 hours, so the wait is 278 hours.
                        nextUpdate = new DateTime(previousUpdate.Year, previousUpdate.Month, 1).AddMonths(1);
                        ts = nextUpdate.Subtract(previousUpdate);

                        sendReport = shouldSendReport(entity, currentUTCDateTime, (uint)ts.TotalHours);

                        if (sendReport)
                        {
                            // The count is reset so the schedule starts over; the increment below
                            // then leaves it at 1, giving a 2-hour wait on the next call.
                            entity.ReportAttempts = 0;
                        }
                    }
                    else
                    {
                        // A report with no recorded send time at this stage is sent at once.
                        sendReport = true;
                    }
                    break;
            }

            if (sendReport)
            {
                entity.ReportedBy = dispatcherGuid;

                List<Guid> keys;
                result = licenseSummary.GetLicenseKeys(out keys);
                // Key retrieval failures are stored on the entity instead of sending, yet they
                // still count as an attempt and are saved below.
                if (!result)
                {
                    entity.ReportStatus = null;
                    entity.Response = string.Format(Strings.KeyRetrievalError, result.Error);
                }
                else
                {
                    Guid dispatcherId;
                    DateTime generated;
                    DateTime reportDate;
                    string period;
                    IEnumerable<string> reportedItems;
                    int dbLevel;
                    string updateData;
                    string productVersion;
                    string reportingToolUsed;

                    // The request built by GenerateReport is parsed back to recover the original
                    // generation time, period, product version and reporting tool for the send.
                    result = LicenseReporter.GetExportReportData(entity.Request, out dispatcherId, out generated, out reportDate, out period, out reportedItems, out dbLevel, out updateData, out productVersion, out reportingToolUsed);
                    if (!result)
                    {
                        entity.ReportStatus = null;
                        entity.Response = string.Format(Strings.ExportReportDataRetrievalError, result.Error);
                    }
                    else
                    {
                        // The database level and product version sent are the current ones passed
                        // by the caller, while the timing and period come from the stored request.
                        result = licenseReporter.SendReport(configuration.ProductSiteId, configuration.Url, configuration.ClientId, configuration.Secret, generated, currentUTCDateTime, period, productVersion, keys, currentDbLevel, currentVersion, reportingToolUsed);
                        traceinfo = string.Format("HttpStatusCode:{0}, HttpStatusMsg:{1}, ProxyUsed:{2}", licenseReporter.LastHttpStatusCode, licenseReporter.LastResponseMessage, licenseReporter.LastProxyUsed);
                        // The HTTP status is recorded whether the send succeeded or not.
                        entity.ReportStatus = (int)licenseReporter.LastHttpStatusCode;

                        if (result)
                        {
                            // On success the request actually sent replaces the stored one,
                            // together with the server's response.
                            entity.Request = licenseReporter.LastRequestMessage;
                            entity.Response = licenseReporter.LastResponseMessage;
                        }
                        else
                        {
                            entity.Response = result.Error;
                        }
                    }
                }

                // The counter stops at 7, so repeated sends after that stay on the monthly
                // schedule in case 7.
                if (entity.ReportAttempts < 7)
                {
                    entity.ReportAttempts++;
                }

                // The entity is saved after every send attempt, and this save result becomes the
                // method's result.
                result = ReportDataAccess.TryUpdateAfterSend(dbClient, entity);
            }

            return result;
        }

        /// <summary>
        /// Loads one usage collection and turns its desktop and server counts into a report data
        /// entity holding the calculated license points, the collection time and both counts.
        /// </summary>
        private Result GenerateReportData(IDbClient dbClient, Guid collectionRowGuid, out ReportDataEntity reportData)
        {
            Result result;
            int productPoints = 0;
            int serverCntReported = 0, desktopCntReported = 0;
            ReportDataEntity reportDataPv = null;

            try
            {
                CollectionEntity collection;
                result = UsageDataAccess.TryGetUsageDataById(dbClient, collectionRowGuid, out collection);

                if (result.HasRecordsAffected)
                {
                    result = LicenseUsage.CalculateLicensePoints(collection.CollectionData.DesktopCount, collection.CollectionData.ServerCount, out productPoints);
                    if (result)
                    {
                        DateTime startingAt = collection.CollectedOn;

                        serverCntReported = collection.CollectionData.ServerCount;
                        desktopCntReported = collection.CollectionData.DesktopCount;
                        reportDataPv = new ReportDataEntity(productPoints, startingAt, serverCntReported, desktopCntReported);
                        // A count of one marks success for GenerateReport's HasRecordsAffected
                        // check; a missing collection or a failed calculation leaves reportData
                        // null.
                        result = new DataOKResult(1);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            // Assigned after the try block so the out value is set even when an exception was
            // caught.
            reportData = reportDataPv;
            return result;
        }

        /// <summary>
        /// Configures the reporter's proxy from global properties when the dispatcher proxy is
        /// enabled; otherwise it returns OK and leaves the reporter without a proxy. Exceptions
        /// come back as a FailedResult without being passed to the exception handler.
        /// </summary>
        private Result SetupProxy(GlobalProperties properties, LicenseReporter reporter)
        {
            Result result = null;

            try
            {
                bool hasProxy = properties.DispatcherProxyState.Value == EnabledDisabledType.ENABLED;
                string server = string.Empty;
                string portStr = string.Empty;
                string username = string.Empty;
                SecureString decryptedPassword = null;

                if (hasProxy)
                {
                    server = properties.DispatcherProxyServer.Value;
                    portStr = properties.DispatcherProxyPort.Value;
                    username = properties.DispatcherProxyUsername.Value;
                    string encryptedPassword = properties.DispatcherProxyPassword.Value;
                    // The stored password is decrypted with two key sets passed together, a legacy
                    // key configuration and an AES-256 key from the shared encryption key
                    // provider, into a SecureString so it is not held as a plain string.
                    var oldCrypto = new OldCryptoKeys(99582105L, "kdzWTpwvII", true, true, false, CryptoManager.LegacyCryptoTypes.NormalAndEx);
                    var aesKeySettings = new Aes256Key(Singleton<EncryptionKeyProvider>.Instance.BinaryCryptoKey);
                    new CryptoManager().Decrypt(encryptedPassword, new object[] { oldCrypto, aesKeySettings }, out decryptedPassword);
                    // The port is passed as the text stored in the properties; the reporter
                    // receives it unparsed.
                    result = reporter.SetProxy(server, portStr, username, decryptedPassword);
                }
                else
                {
                    result = Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
            }

            return result;
        }
    }
}
