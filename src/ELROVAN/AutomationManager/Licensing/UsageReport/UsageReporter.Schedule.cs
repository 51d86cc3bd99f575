using System;
using ELROVAN.AutomationManager.Entities.Licenses;

namespace ELROVAN.AutomationManager.Licensing.UsageReport
{
    public partial class UsageReporter
    {
        /// <summary>
        /// True when the given number of hours has passed since the report was last sent (or generated, if never sent).
        /// </summary>
        private static bool shouldSendReport(ReportEntity entity, DateTime currentUTCDateTime, uint hours)
        {
            DateTime lastDateTime = entity.ReportedDateTime ?? entity.GeneratedDateTime;
            return currentUTCDateTime >= lastDateTime.AddHours(hours);
        }
    }

    internal static class Strings
    {
        public const string OK = "OK";
        public const string KeyRetrievalError = "Unable to retrieve the license keys: {0}";
        public const string ExportReportDataRetrievalError = "Unable to read the stored usage report: {0}";
    }
}
