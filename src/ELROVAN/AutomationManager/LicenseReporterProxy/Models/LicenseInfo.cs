/*
 * Holds a single license key string as a plain settable property.
 */
namespace ELROVAN.AutomationManager.LicenseReporterProxy.Models
{
    internal class LicenseInfo
    {
        public string Key { get; set; }
    }
}
