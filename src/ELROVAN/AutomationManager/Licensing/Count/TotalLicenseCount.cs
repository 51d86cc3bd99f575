namespace ELROVAN.AutomationManager.Licensing.Count
{
    /// <summary>
    /// Counts the licenses that are not metered by consumers (full licenses); they are added to the regular count.
    /// </summary>
    public class TotalLicenseCount : AutomationManagerLicenseCount
    {
        public TotalLicenseCount(IAutomationManagerLicenseProvider licenseProvider, int count)
            : base(licenseProvider, LicenseCountType.Total, count)
        {
            EvalModeLicenseCount_Full = 0;
            EvalModeLicenseCount_PoSh = 0;
            CategoryName = string.Empty;
        }
    }
}
