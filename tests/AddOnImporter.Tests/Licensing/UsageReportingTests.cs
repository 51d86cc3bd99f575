/*
 * Checks usage collection, period closing and report delivery against a test database, with a
 * local HTTP listener standing in for the portal. UsageCollector writes collections and a
 * collection-settings row. The settings row names the collection to report, and closing a period
 * turns that collection into a report row. UsageReporter then takes a token and posts the unsent
 * reports to the configured URL. A test must collect before it reads the collection settings, and
 * it must register or call Configure before any call that reaches the URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ELROVAN.AutomationManager.DataAccess.Licenses;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Licenses;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.LicenseReporterProxy;
using ELROVAN.AutomationManager.Licensing;
using ELROVAN.AutomationManager.Licensing.UsageReport;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Licensing
{
    /// <summary>
    /// Usage collection and reporting on MariaDB; the reporter's URL (setting LICENSEREPORTERCONFIG) is a listener
    /// on 127.0.0.1 that answers as the customer portal would.
    /// </summary>
    public class UsageReportingTests
    {
        /// <summary>
        /// One id serves as the collector of every collection and as the component id of the stored
        /// registration, so the rows written by the collector and the reporter refer to the same
        /// dispatcher.
        /// </summary>
        private static readonly Guid Dispatcher = Guid.NewGuid();

        /// <summary>Four desktops (three workstations, a Mac) and two servers (Windows, Linux); a console is no agent.</summary>
        private static void AddAgents(TestDatabase db)
        {
            LicenceStateTests.AddSite(db);
            foreach (var type in new[] { SystemType.Workstation, SystemType.Workstation, SystemType.Workstation, SystemType.OSXClient, SystemType.Server, SystemType.Linux })
                LicenceStateTests.AddAgent(db, type + Guid.NewGuid().ToString("N"), type);
            // This agent passes agent type 1, and the collector leaves it out of both the desktop
            // and the server count.
            LicenceStateTests.AddAgent(db, "Console", SystemType.Workstation, 1);
        }

        /// <summary>
        /// The assertion on isNew means the settings row must already exist, so this helper only
        /// works after a collection has run.
        /// </summary>
        private static CollectionSettingsEntity LoadCollectionSettings(IDbClient client, out Setting setting)
        {
            Assert.True(new UsageCollector().TryLoadCollectionSettings(client, out setting, out bool isNew, out CollectionSettingsEntity settings, out bool _));
            Assert.False(isNew);
            return settings;
        }

        [Fact]
        public void CollectionCountsDesktopsAndServersAndClosesThePeriod()
        {
            using (var db = new TestDatabase())
            using (var client = new MySqlClient(db.Settings))
            {
                AddAgents(db);
                var collector = new UsageCollector();
                Assert.True(collector.TryCollectUsage(client, Dispatcher));

                CollectionSettingsEntity settings = LoadCollectionSettings(client, out Setting setting);
                Assert.Equal(DateTime.UtcNow.ToString("yyyy-MM"), settings.CurrentPeriod);
                Assert.True(UsageDataAccess.TryGetUsageDataById(client, settings.UsageToReport, out CollectionEntity collection).HasRecordsAffected);
                Assert.Equal(4, collection.CollectionData.DesktopCount);
                Assert.Equal(2, collection.CollectionData.ServerCount);
                Assert.Equal(Dispatcher, collection.CollectedBy);
                // For four desktops and two servers the point calculation gives 14. The report
                // written later carries the same figure as its summary.
                Assert.True(LicenseUsage.CalculateLicensePoints(4, 2, out int points));
                Assert.Equal(14, points);

                // the period closed long ago: its report is generated from the collection to report, the next period begins
                Guid reported = settings.UsageToReport;
                // Moving the period back to January 2000 makes the next collection find it closed.
                // The settings go back to the database as XML in Data1 of the same setting row.
                settings.CurrentPeriod = "2000-01";
                settings.PeriodCloseDateTime = new DateTime(2000, 1, 31, 23, 59, 59);
                Assert.True(CollectionSettingsEntity.ToXml(settings, out string xml));
                setting.Data1 = xml;
                Assert.True(ELROVAN.AutomationManager.DataAccess.Common.SettingDataAccess.TryUpdateSettingWithNewTarget(client, setting).HasRecordsAffected);

                Assert.True(collector.TryCollectUsage(client, Dispatcher));
                settings = LoadCollectionSettings(client, out setting);
                // The period moves forward by one month, not to the current month. 2000 is a leap
                // year, so the new period closes on 29 February.
                Assert.Equal("2000-02", settings.CurrentPeriod);
                Assert.Equal(new DateTime(2000, 2, 29, 23, 59, 59), settings.PeriodCloseDateTime);
                Assert.NotEqual(reported, settings.UsageToReport);

                Assert.True(ReportDataAccess.TryGetUnreportedData(client, out List<ReportEntity> reports).HasRecordsAffected);
                ReportEntity report = Assert.Single(reports);
                // The report is built from the collection that was marked to report in the closed
                // period, not from the new one.
                Assert.Equal(reported, report.CollectionRowGuid);
                Assert.True(LicenseReporter.GetExportReportData(report.Request, out _, out _, out _, out string summary, out _, out _, out _, out string period, out string json));
                Assert.Equal("14", summary);
                Assert.Equal("2000-01", period);
                Assert.Contains("\"Servers\":2", json);
            }
        }

        /// <summary>
        /// Adding a server or a workstation raises the points, so the newer collection becomes the
        /// one to report. A HyperDrive agent changes nothing, and the first collection stays.
        /// </summary>
        [Theory]
        [InlineData(SystemType.Server, true)]
        [InlineData(SystemType.Workstation, true)]
        [InlineData(SystemType.HyperDrive, false)]
        public void TheCollectionToReportIsThePeakOfThePeriod(SystemType added, bool moves)
        {
            using (var db = new TestDatabase())
            using (var client = new MySqlClient(db.Settings))
            {
                AddAgents(db);
                var collector = new UsageCollector();
                Assert.True(collector.TryCollectUsage(client, Dispatcher));
                Guid first = LoadCollectionSettings(client, out _).UsageToReport;

                // one more agent: a new collection replaces the one to report only when it has more licence points
                LicenceStateTests.AddAgent(db, "Added", added);
                Assert.True(collector.TryCollectUsage(client, Dispatcher));
                Assert.Equal(moves, first != LoadCollectionSettings(client, out _).UsageToReport);
            }
        }

        [Fact]
        public void RegistrationConnectionTestAndReportGoToTheConfiguredUrl()
        {
            using (var portal = new PortalListener())
            using (var db = new TestDatabase())
            using (var client = new MySqlClient(db.Settings))
            {
                AddAgents(db);
                var reporter = new LicenseReporter();
                // The last string argument becomes part of the registration path. The listener's
                // reply supplies the product site id, client id and secret that are passed back
                // out.
                Assert.True(reporter.Register(portal.Url, Guid.NewGuid(), Guid.NewGuid(), "Automation Manager", "AM", "10.0", "1", "CODE-1",
                    out Guid productSiteId, out string clientId, out string secret));
                Assert.Equal(PortalListener.ProductSiteId, productSiteId);
                Assert.Contains("POST /registrations/CODE-1", portal.Requests[0]);

                Configure(portal.Url, productSiteId, clientId, secret);
                var usageReporter = new UsageReporter();
                Assert.True(usageReporter.TryCheckConnection(client, Dispatcher, true, new GlobalProperties(), out bool canConnect, out _));
                Assert.True(canConnect);
                // The indexes into portal.Requests depend on the order of calls: 0 is the
                // registration, 1 the connection check, 2 the token and 3 the usage post. Reading
                // them without the lock is possible because the listener records each request
                // before it answers.
                Assert.Equal("GET /", portal.Requests[1]);
                Assert.True(usageReporter.TryLoadCheckConnectionResults(client, out _, out ReporterConnectionEntity connection));
                Assert.Equal("OK", connection.TestResult);

                Assert.True(new UsageCollector().TryCollectUsage(client, Dispatcher));
                CollectionSettingsEntity settings = LoadCollectionSettings(client, out Setting setting);
                // A report for the current period has to be generated first; otherwise
                // TryReportUsage has nothing unsent to post.
                Assert.True(usageReporter.GenerateReportForCurrentPeriod(client, Dispatcher, setting, settings));

                Assert.True(usageReporter.TryReportUsage(client, Dispatcher, new LicenseSummary(), "10.0", new GlobalProperties(), out _));
                // The token request sends the client credentials returned at registration,
                // form-encoded.
                Assert.Equal("POST /token grant_type=client_credentials&client_id=" + PortalListener.ClientId + "&client_secret=" + PortalListener.Secret, portal.Requests[2]);
                // The usage post goes to the product site's path and carries the token from the
                // token reply as a bearer header. The listener answers it with an empty JSON
                // object, which the reporter takes as accepted.
                Assert.StartsWith("POST /usages/" + productSiteId + " Bearer TOKEN-1 {", portal.Requests[3]);
                Assert.Contains("\"Summary\":\"14\"", portal.Requests[3]);

                // accepted: nothing is left to report
                Assert.True(ReportDataAccess.TryGetUnreportedData(client, out List<ReportEntity> unreported));
                Assert.Empty(unreported);
            }
        }

        [Fact]
        public void AnUnreachableUrlIsReportedAsAFailure()
        {
            using (var db = new TestDatabase())
            using (var client = new MySqlClient(db.Settings))
            {
                AddAgents(db);
                // FreePort hands back a port it has just released, so nothing listens there and
                // the connection fails.
                Configure("http://127.0.0.1:" + PortalListener.FreePort() + "/", Guid.NewGuid(), "client", "secret");
                var usageReporter = new UsageReporter();

                // The connection check returns false when the URL cannot be reached, and the
                // result it stores starts with the name of HttpStatusCode.Unused.
                Assert.False(usageReporter.TryCheckConnection(client, Dispatcher, false, new GlobalProperties(), out bool canConnect, out _));
                Assert.False(canConnect);
                Assert.True(usageReporter.TryLoadCheckConnectionResults(client, out _, out ReporterConnectionEntity connection));
                Assert.StartsWith("HttpStatusCode:Unused", connection.TestResult);

                Assert.True(new UsageCollector().TryCollectUsage(client, Dispatcher));
                CollectionSettingsEntity settings = LoadCollectionSettings(client, out Setting setting);
                Assert.True(usageReporter.GenerateReportForCurrentPeriod(client, Dispatcher, setting, settings));
                // TryReportUsage still returns true when sending fails; the failure is recorded on
                // the report row instead.
                Assert.True(usageReporter.TryReportUsage(client, Dispatcher, new LicenseSummary(), "10.0", new GlobalProperties(), out _));

                // the report stays to be sent again, with the failure as its response
                Assert.True(ReportDataAccess.TryGetUnreportedData(client, out List<ReportEntity> unreported));
                ReportEntity report = Assert.Single(unreported);
                // One failed attempt is counted, and the Unused status is stored as the report's
                // status code.
                Assert.Equal(1, report.ReportAttempts);
                Assert.Equal((int)HttpStatusCode.Unused, report.ReportStatus);
                Assert.True(ReportDataAccess.TryGetReportDataById(client, report.RowGuid, out report));
                // The saved response shows that the failure happened while taking the access
                // token, before any usage was posted.
                Assert.Contains("FailedToGetAccessTokenX", report.Response);
            }
        }

        private static void Configure(string url, Guid productSiteId, string clientId, string secret)
        {
            // Stores the registration that the connection check and the reporter read back. The
            // client id and the secret are kept as SecureString values.
            Assert.True(ReportDataAccess.SaveRegistrationInfo(new ReportConfigurationEntity
            {
                Url = url, ProductSiteId = productSiteId, ClientId = clientId.ToSecureString(), Secret = secret.ToSecureString(), ComponentId = Dispatcher, ComponentType = 1
            }));
        }

        /// <summary>
        /// Answers as the customer portal on 127.0.0.1 and keeps each request as "METHOD /path [bearer token] body".
        /// </summary>
        private sealed class PortalListener : IDisposable
        {
            public static readonly Guid ProductSiteId = Guid.NewGuid();
            public const string ClientId = "CLIENT-1";
            public const string Secret = "SECRET-1";

            private readonly HttpListener _listener = new HttpListener();
            private readonly Thread _thread;
            public readonly List<string> Requests = new List<string>();
            public readonly string Url;

            public PortalListener()
            {
                Url = "http://127.0.0.1:" + FreePort() + "/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // A background thread does not keep the test process alive if Dispose is never
                // reached.
                _thread = new Thread(Serve) { IsBackground = true };
                _thread.Start();
            }

            /// <summary>
            /// Binding to port 0 on loopback lets the operating system pick an unused port. The
            /// probe reads that port and releases it so the caller can use it.
            /// </summary>
            public static int FreePort()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                return port;
            }

            private void Serve()
            {
                // GetContext blocks until a request arrives. Once Dispose closes the listener it
                // throws, and the catch ends the thread.
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }

                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    string path = context.Request.Url.AbsolutePath;
                    string token = context.Request.Headers["Authorization"];
                    lock (Requests)
                        Requests.Add((context.Request.HttpMethod + " " + path + " " + (token == null ? "" : token + " ") + body).TrimEnd());

                    // The path picks the reply: a token for /token, registration details for any
                    // /registrations/ path, and an empty JSON object for everything else,
                    // including the connection check and usage posts.
                    string reply = path == "/token" ? "{\"access_token\":\"TOKEN-1\",\"token_type\":\"Bearer\",\"expires_in\":3600}"
                        : path.StartsWith("/registrations/") ? "{\"ProductSiteId\":\"" + ProductSiteId + "\",\"ClientId\":\"" + ClientId + "\",\"ClientSecret\":\"" + Secret + "\",\"UsagesLink\":\"" + Url + "usages\"}"
                        : "{}";
                    byte[] data = Encoding.UTF8.GetBytes(reply);
                    context.Response.ContentType = "application/json";
                    // The content length is set before writing, and Close sends the response and
                    // frees the request.
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
