/*
 * Extends a usage report with the registered site identifier and decoded data text.
 */
using Newtonsoft.Json;
using System;

namespace ELROVAN.AutomationManager.LicenseReporterProxy.Models
{
    internal class UsageReportRequest : UsageReport
    {
        public Guid ProductSiteId { get; set; }
        public string DecodedData { get; set; }
    }
}
