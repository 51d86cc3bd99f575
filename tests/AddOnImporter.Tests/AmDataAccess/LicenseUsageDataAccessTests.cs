/*
 * Stores two usage collections and one report through the licence data-access classes and reads
 * them back from a single AmDb test database. The collections are written in order, and the
 * earlier one is backdated between the two inserts, so the latest-record and export lookups have
 * distinct times to sort by. The report is then tied to the newer collection by its row guid and
 * taken from unreported to sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess.Licenses;
using ELROVAN.AutomationManager.Entities.Licenses;
using Xunit;

namespace AddOnImporter.Tests.AmDataAccess
{
    /// <remarks>Usage collections and their reports only; no licence is made or checked here.</remarks>
    public class LicenseUsageDataAccessTests
    {
        [Fact]
        public void UsageCollectionsAndTheirReportsAreStored()
        {
            using (var db = new AmDb())
            {
                Guid dispatcher = Guid.NewGuid();
                // This collection carries its counts only inside its XML text, with no
                // CollectionData object; the newer one below sets CollectionData, whose 12 and 2
                // come back as the desktop and server counts.
                var older = new CollectionEntity(Guid.NewGuid(), "2024-01", DateTime.UtcNow, dispatcher, "<Collection><DesktopCount>3</DesktopCount></Collection>");
                var collection = new CollectionEntity(Guid.NewGuid(), "2024-02", DateTime.UtcNow, dispatcher, "<Collection/>") { CollectionData = new CollectionDataEntity(12, 2) };
                AmDb.Ok(UsageDataAccess.TryInsert(db.Client, older));
                // This update runs before the second insert, so it touches only the earlier row
                // and moves its collection time to a fixed earlier day; the last-record lookup and
                // the export order then do not depend on two inserts made a moment apart.
                db.Execute("UPDATE UsageData SET CollectionDateTime = '2024-01-31'");
                AmDb.Ok(UsageDataAccess.TryInsert(db.Client, collection));

                AmDb.Ok(UsageDataAccess.TryGetUsageDataById(db.Client, collection.RowGuid, out CollectionEntity read));
                Assert.Equal(new object[] { "2024-02", dispatcher, 12, 2 }, new object[] { read.Period, read.CollectedBy, read.CollectionData.DesktopCount, read.CollectionData.ServerCount });
                // The period pattern ending in % matches both periods, hence a count of 2.
                AmDb.Ok(UsageDataAccess.TryCountUsageDataForPeriod(db.Client, "2024-%", out int count));
                Assert.Equal(2, count);
                AmDb.Ok(UsageDataAccess.TryGetLastUsageDataRecord(db.Client, out CollectionEntity last, out DateTime now));
                Assert.Equal(collection.RowGuid, last.RowGuid);
                // The second out value is the current time the lookup reports, and it only has to
                // lie within five minutes of the local UTC clock.
                Assert.InRange(now, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
                // The range starts before the backdated row and ends a day ahead, so both rows
                // fall inside it and come back with the earlier one first.
                AmDb.Ok(UsageDataAccess.TryGetDataForExport(db.Client, new DateTime(2024, 1, 1), DateTime.UtcNow.AddDays(1), out List<CollectionEntity> export));
                Assert.Equal(new[] { "2024-01", "2024-02" }, export.Select(c => c.Period));

                var report = new ReportEntity { RowGuid = Guid.NewGuid(), CollectionRowGuid = collection.RowGuid, Request = "<request/>" };
                AmDb.Ok(ReportDataAccess.TryInsert(db.Client, report));
                // The report is found through the period of the collection it points to, and its
                // attempt count starts at 0.
                AmDb.Ok(ReportDataAccess.TryConfirmReportDataForCollection(db.Client, "2024-02", out ReportEntity confirmed));
                Assert.Equal(new object[] { report.RowGuid, "<request/>", 0 }, new object[] { confirmed.RowGuid, confirmed.Request, confirmed.ReportAttempts });
                AmDb.Ok(ReportDataAccess.TryGetUnreportedData(db.Client, out List<ReportEntity> unreported));
                Assert.Single(unreported);

                report.ReportedBy = dispatcher;
                report.ReportStatus = 200;
                report.ReportAttempts = 1;
                report.Response = "<ok/>";
                AmDb.Ok(ReportDataAccess.TryUpdateAfterSend(db.Client, report));
                AmDb.Ok(ReportDataAccess.TryGetUnreportedData(db.Client, out unreported));
                Assert.Empty(unreported);
                AmDb.Ok(ReportDataAccess.TryGetLastReportDataRecord(db.Client, out ReportEntity lastReport, out DateTime _));
                // ReportedDateTime was never set on the entity, so its having a value shows the
                // update step stamps it.
                Assert.Equal(new object[] { 200, "<ok/>", true }, new object[] { lastReport.ReportStatus, lastReport.Response, lastReport.ReportedDateTime.HasValue });
            }
        }
    }
}
