/*
 * Describes one usage report: fact and send dates, a summary, license keys, product version,
 * integer database level, a tag, and raw data as Base64 text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.LicenseReporterProxy.Models
{
    internal class UsageReport
    {
        public DateTime FactDate { get; set; }
        public DateTime ProductSentDate { get; set; }

        public String Summary { get; set; }
        public IEnumerable<LicenseInfo> Licenses { get; set; }
        public int ProductDatabaseLevel { get; set; }
        public string ProductVersion { get; set; }
        public string DogTag { get; set; }

        public string RawDataBase64 { get; set; }
    }
}
