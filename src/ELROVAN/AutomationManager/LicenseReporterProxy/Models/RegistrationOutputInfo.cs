/*
 * Holds what registration returns: a site identifier, client credentials and a link for usages.
 */
using Newtonsoft.Json;
using System;

namespace ELROVAN.AutomationManager.LicenseReporterProxy.Models
{
    internal class RegistrationOutputInfo
    {
        public Guid ProductSiteId { get; set; }
        public String ClientId { get; set; }
        public String ClientSecret { get; set; }
        public String UsagesLink { get; set; }
    }
}
