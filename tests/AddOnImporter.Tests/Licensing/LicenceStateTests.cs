/*
 * Writes licensing rows straight into a test database and checks how the licence summary and the
 * data provider behave when no licence verifies. AddSite writes the site row, and AddAgent adds
 * one agent together with the consumer-type rows for its system type. The usage-reporting tests
 * reuse both helpers. Each test seeds its own TestDatabase inside a using block before it creates
 * the summary or the provider.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Licensing;
using ELROVAN.AutomationManager.Licensing.Count;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.Licensing;
using ELROVAN.Licensing.Count;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Licensing
{
    /// <summary>
    /// The licence state of a site that has no valid licence: no licence, activation or blacklist can be verified here
    /// (no signing certificate, no encrypted blacklist), so everything below runs behind that refusal.
    /// </summary>
    public class LicenceStateTests
    {
        /// <summary>
        /// A fixed id lets the tests compare the site loaded by the provider with the one written.
        /// AddSite stores it in braced "B" form in the Value column.
        /// </summary>
        internal static readonly Guid SiteId = new Guid("6f1c2d3e-4a5b-4c6d-8e7f-9a0b1c2d3e4f");

        /// <summary>The site (NETGUID setting) and agents of the given system types, each its own consumer type.</summary>
        internal static void AddSite(TestDatabase db, string evaluationStart = null)
        {
            // The evaluation start is stored as a hex literal of its UTF-16 bytes. For "20" the
            // bytes are 32-00-30-00, and removing the dashes gives 0x32003000. Without a start the
            // column is SQL NULL.
            string binaryData = evaluationStart == null ? "NULL" : "0x" + BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes(evaluationStart)).Replace("-", "");
            db.RunScript(string.Format("INSERT INTO SettingData (SettingType, Target, Value, RowGuid, BinaryData) VALUES ({0}, '{1}', '{2}', '{3}', {4});\n",
                (int)SettingType.NETGUID, Guid.Empty, SiteId.ToString("B"), Guid.NewGuid(), binaryData));
        }

        /// <summary>
        /// Each system type gets its own consumer type with id 100 plus the type's number. The
        /// edition, product and catalog rows reuse that id, and the agent points to the catalog.
        /// </summary>
        internal static void AddAgent(TestDatabase db, string name, SystemType systemType, int agentType = 0)
        {
            int type = (int)systemType;
            // INSERT IGNORE lets several agents of the same system type share the rows already
            // written by the first call instead of failing on a duplicate key. The agent's Id and
            // AgentId get the same new GUID.
            db.RunScript(string.Format(
                "INSERT IGNORE INTO ConsumerType VALUES ({0}, {1});\nINSERT IGNORE INTO Edition VALUES ({0}, {0});\nINSERT IGNORE INTO Product VALUES ({0}, {0});\nINSERT IGNORE INTO Catalog VALUES ({0}, {0});\n" +
                "INSERT INTO Agent (Id, AgentId, Name, CatalogId, SystemType, AgentType) VALUES ('{2}', '{2}', '{3}', {0}, {1}, {4});\n",
                100 + type, type, Guid.NewGuid(), name, agentType));
        }

        [Fact]
        public void WithoutAValidLicenceTheSiteStaysInEvaluation()
        {
            using (var db = new TestDatabase())
            {
                AddSite(db);
                // a licence row that was never verified nor protected by the product
                db.RunScript(string.Format("INSERT INTO SettingData (SettingType, Target, Value, RowGuid, Data1, BinaryData) VALUES ({0}, '{1}', 'KEY', '{2}', '<License />', 0x00);\n",
                    (int)SettingType.RESLICENSE, Guid.NewGuid(), Guid.NewGuid()));

                // the embedded blacklist is missing, so the refresh refuses to run (a missing blacklist blacklists every key)
                var summary = new LicenseSummary();
                // The edition is captured before the failed refresh so the test can show
                // afterwards that the refusal left it unchanged.
                ProductMode edition = ProductEdition.CurrentEdition;
                Assert.Throws<ArgumentNullException>(() => summary.TryRefresh());
                Assert.True(summary.IsEvaluation);
                // Without a licence the summary reports a 45-day evaluation period and an Unknown
                // status.
                Assert.Equal(45, summary.EvaluationPeriod);
                Assert.Equal(LicenseStatusType.Unknown, summary.LicenseStatus);
                Assert.Empty(summary.Licenses);
                Assert.Equal(edition, ProductEdition.CurrentEdition);

                var provider = new LicenseDataProvider();
                // The site is read back from the NETGUID row written by AddSite.
                // HasRecordsAffected shows that a row was found, not just that the query ran.
                Result siteLoaded = provider.TryLoadSite(summary.Product, out ISite site);
                Assert.True(siteLoaded.HasRecordsAffected, siteLoaded.Error);
                Assert.Equal(SiteId, site.SiteId);

                // the stored licence is refused: its row is not the product's
                Assert.True(provider.TryLoadLicenses(site, summary.Product, out LicenseList<AutomationManagerLicense> licenses));
                Assert.Empty(licenses);
                List<Setting> rows;
                using (var client = new MySqlClient(db.Settings))
                    Assert.True(SettingDataAccess.TryGetSettingsByType(client, SettingType.RESLICENSE, true, out rows));
                // Loading the single stored row by itself exposes the reason for the refusal,
                // which the list load hides.
                Result loaded = provider.TryLoadLicense(site, summary.Product, rows[0], out AutomationManagerLicense license);
                Assert.False(loaded);
                Assert.Equal("License Integrity Validation failed", loaded.Error);
                Assert.Null(license);

                // evaluation days: counted from the site's age until the evaluation is started
                Assert.True(provider.TryGetDaysInUse(site, out double days));
                // AddSite was called without an evaluation start, so no days are counted yet.
                Assert.Equal(0, days);
                // Reloading the site after activation is what shows the start date. The assertion
                // allows one minute between the write and the check.
                Assert.True(provider.TryActivateEvaluation().HasRecordsAffected);
                Assert.True(provider.TryLoadSite(summary.Product, out site));
                Assert.Equal(DateTime.UtcNow, site.EvaluationStartDate.Value, TimeSpan.FromMinutes(1));

                // the evaluation counts: 75 regular (65 + 10 when OEM smart clients are counted)
                Assert.Equal(75, summary.RegularLicenseCount.EvalModeLicenseCount_Full);
                Assert.Equal(10, summary.OEMLicenseCount.EvalModeLicenseCount_Full);
                // No evaluation-mode flag row exists, so the flag reads back as Unknown while the
                // call itself still succeeds.
                Assert.True(provider.TryGetEvalModeDBFlag(out ProductMode mode));
                Assert.Equal(ProductMode.Unknown, mode);
            }
        }

        [Fact]
        public void ALicenceOrActivationWhoseSignatureDoesNotVerifyIsRefused()
        {
            using (var db = new TestDatabase())
            {
                AddSite(db);
                var provider = new LicenseDataProvider();
                var product = new AutomationManagerProduct();
                // well-formed documents whose signature signs nothing
                string signature = "<Signature>" + Convert.ToBase64String(new byte[64]) + "</Signature>";
                // Fresh validation and licence keys make each run's document different; only the
                // refused signature is under test.
                string licence = "<License version=\"2.1\">" + signature + "<Subject><ValidationKey>" + Guid.NewGuid().ToString("N") +
                    "</ValidationKey><LicenseKey>" + Guid.NewGuid().ToString("N") + "</LicenseKey><Product>Quamenia Automation</Product></Subject></License>";
                string activation = "<Activation version=\"2.1\">" + signature + "<product><productName>Quamenia Automation</productName></product></Activation>";

                // Verification alone already fails with this message.
                Result verified = provider.VerifyLicense(product, licence);
                Assert.False(verified);
                Assert.Equal("XML does not contain a valid license", verified.Error);

                // The import fails with the same message as verification, so nothing reaches the
                // database, as the checks below confirm.
                Result imported = provider.TryImportLicense(product, licence);
                Assert.False(imported);
                Assert.Equal("XML does not contain a valid license", imported.Error);

                Assert.True(provider.TryLoadSite(product, out ISite site));
                // An activation needs a loaded site. Here it fails while the document is being
                // built, before anything is stored.
                Result activated = provider.TryActivateLicenses(site, product, activation);
                Assert.False(activated);
                Assert.Equal("Failed to create activation document from activation data.", activated.Error);

                // nothing was stored: no licence, no activation of the site
                using (var client = new MySqlClient(db.Settings))
                {
                    Assert.True(SettingDataAccess.TryGetSettingsByType(client, SettingType.RESLICENSE, true, out List<Setting> licences));
                    Assert.Empty(licences);
                    Assert.True(SettingDataAccess.TryGetSetting(client, SettingType.NETGUID, Guid.Empty, true, out Setting siteSetting));
                    // The test treats an empty Data2 on the site's NETGUID row as no activation
                    // having been written.
                    Assert.True(string.IsNullOrEmpty(siteSetting.Data2));
                }
            }
        }

        [Fact]
        public void TheEvaluationStartIsKeptAndNeverRestarted()
        {
            using (var db = new TestDatabase())
            {
                // The site starts with an evaluation start fifty days back, written as
                // yyyyMMddHHmmss text.
                AddSite(db, DateTime.UtcNow.AddDays(-50).ToString("yyyyMMddHHmmss"));
                var provider = new LicenseDataProvider();
                var product = new AutomationManagerProduct();

                // Activation finds the existing start and keeps it. That is why the count below is
                // 50 and not 0; the exact comparison means the fifty days come out as a whole
                // number.
                Assert.True(provider.TryActivateEvaluation());
                Assert.True(provider.TryLoadSite(product, out ISite site));
                Assert.True(provider.TryGetDaysInUse(site, out double days));
                Assert.Equal(50, days);
            }
        }

        /// <summary>
        /// Three workstation agents use 1.5 licence points (0.5 each); the boundary of the count places them.
        /// </summary>
        [Theory]
        [InlineData(LicenseCount.UNLIMITED, "Unlimited", true, true)]
        [InlineData(2, "Unrestricted", true, true)]
        [InlineData(1, "Exclusive_AG-C", true, false)]
        [InlineData(0, "Red", false, false)]
        public void TheRegularCountPlacesTheAgentsWithinItsBoundary(int total, string boundary, bool secondLicensed, bool thirdLicensed)
        {
            using (var db = new TestDatabase())
            {
                AddSite(db);
                AddAgent(db, "AG-A", SystemType.Workstation);
                AddAgent(db, "AG-B", SystemType.Workstation);
                AddAgent(db, "AG-C", SystemType.Workstation);
                AddAgent(db, "AG-X", SystemType.HyperDrive);

                var summary = new LicenseSummary();
                var provider = new LicenseDataProvider();
                // The count holds "total" points; LicenseCount.UNLIMITED stands for no limit. The
                // HyperDrive agent is not assigned to this count.
                var count = new RegularLicenseCount(provider, total);
                provider.AddLicenseConsumers(count, false, false, true);
                summary.LicenseCounts.Add(count);

                // The counts must be refreshed before Used, the boundary or the per-agent results
                // are read.
                Assert.True(summary.TryRefreshCounts());
                Assert.Equal(boundary, summary.GetLicenseBoundary(LicenseCountType.Regular));
                Assert.Equal(1.5f, count.Used);
                // The available figure is total minus 1.5. For total 2 that is 0.5, for 1 it is
                // -0.5 and for 0 it is -1.5. An unlimited count reports float.MaxValue.
                Assert.Equal(total == LicenseCount.UNLIMITED ? float.MaxValue : total - 1.5f, summary.LicenseAvailableCount(LicenseCountType.Regular));
                Assert.Equal(3, summary.GetAgentCount(SystemType.Workstation));
                Assert.Equal(0, summary.GetAgentCount(SystemType.Server));

                // Agents take points in turn, 0.5 each. With total 1, AG-A and AG-B use the whole
                // point, AG-C no longer fits, and the boundary names it. With total 0, AG-B is not
                // licensed either.
                Assert.Equal(secondLicensed, summary.IsAgentLicensed("AG-B", SystemType.Workstation));
                Assert.Equal(thirdLicensed, summary.IsAgentLicensed("AG-C", SystemType.Workstation));
                // The HyperDrive agent is licensed in every row because it is not counted against
                // the regular points.
                Assert.True(summary.IsAgentLicensed("AG-X", SystemType.HyperDrive));
            }
        }
    }
}
