/*
 * Sets OEMCSC counts to an evaluation allowance of 10 full licenses and 0 PoSh licenses with an
 * empty category name; the one-argument constructor starts the count at 0.
 */
namespace ELROVAN.AutomationManager.Licensing.Count
{
    public class OEMCSCLicenseCount : AutomationManagerLicenseCount
    {
        public OEMCSCLicenseCount(IAutomationManagerLicenseProvider licenseProvider)
            : this(licenseProvider, 0)
        {
        }

        public OEMCSCLicenseCount(IAutomationManagerLicenseProvider licenseProvider, int count)
            : base(licenseProvider, LicenseCountType.OEMCSC, count)
        {
            EvalModeLicenseCount_Full = 10;
            EvalModeLicenseCount_PoSh = 0;
            CategoryName = "";
        }
    }
}
