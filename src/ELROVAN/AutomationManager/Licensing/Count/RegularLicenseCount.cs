/*
 * Sets regular counts to an evaluation allowance of 75 full licenses and -1 for PoSh with an empty
 * category name; the one-argument constructor starts the count at 0.
 */
namespace ELROVAN.AutomationManager.Licensing.Count
{
    public class RegularLicenseCount : AutomationManagerLicenseCount
    {
        public RegularLicenseCount(IAutomationManagerLicenseProvider licenseProvider)
            : this(licenseProvider, 0)
        {
        }

        public RegularLicenseCount(IAutomationManagerLicenseProvider licenseProvider, int count)
            : base(licenseProvider, LicenseCountType.Regular, count)
        {
            EvalModeLicenseCount_Full = 75;
            EvalModeLicenseCount_PoSh = -1;
            CategoryName = string.Empty;
        }
    }
}
