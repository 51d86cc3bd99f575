/*
 * Lets the generic LicenseCountList build automation-manager counts. CreateCount casts the stored
 * integer type id back to LicenseCountType and constructs the matching subclass with the provider
 * passed to this list's constructor. Unknown ids give null, as in
 * AutomationManagerLicenseCount.Create.
 */
using ELROVAN.Licensing.Count;

namespace ELROVAN.AutomationManager.Licensing.Count
{
    public class AutomationManagerLicenseCountList : LicenseCountList<AutomationManagerLicenseCount>
    {
        private IAutomationManagerLicenseProvider LicenseProvider { get; set; }

        public AutomationManagerLicenseCountList(IAutomationManagerLicenseProvider licenseProvider)
        {
            LicenseProvider = licenseProvider;
        }

        protected override AutomationManagerLicenseCount CreateCount(int typeId, int count)
        {
            LicenseCountType type = (LicenseCountType)typeId;
            switch (type)
            {
                case LicenseCountType.Regular:
                    return new RegularLicenseCount(LicenseProvider, count);
                case LicenseCountType.OEMCSC:
                    return new OEMCSCLicenseCount(LicenseProvider, count);
                case LicenseCountType.Complimentary:
                    return new ComplimentaryLicenseCount(LicenseProvider, count);
                case LicenseCountType.Total:
                    return new TotalLicenseCount(LicenseProvider, count);
                default:
                    return null;
            }
        }
    }
}
