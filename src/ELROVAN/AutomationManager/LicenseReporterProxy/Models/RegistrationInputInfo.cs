/*
 * Carries the product and site details sent to register an installation. Identifiers are Guids,
 * and the version and database level are text.
 */
using Newtonsoft.Json;
using System;

namespace ELROVAN.AutomationManager.LicenseReporterProxy.Models
{
    internal class RegistrationInputInfo
    {
        public Guid ProductInstallationSiteId { get; set; }
        public Guid BackofficeProductId { get; set; }
        public String ProductName { get; set; }
        public String Name { get; set; }
        public String ProductVersion { get; set; }
        public string ProductDatabaseLevel { get; set; }
    }
}
