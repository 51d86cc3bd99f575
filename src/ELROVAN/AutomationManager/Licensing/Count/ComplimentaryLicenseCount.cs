namespace ELROVAN.AutomationManager.Licensing.Count
{
    /// <summary>
    /// This class represents a Complimentary License count
    /// </summary>
    public class ComplimentaryLicenseCount : AutomationManagerLicenseCount
    {
        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the Complimentary LicenseCount class
        /// </summary>
        /// <param name="licenseProvider">The license provider.</param>
        /// <remarks>
        /// The Count is set to zero.
        /// </remarks>
        public ComplimentaryLicenseCount(IAutomationManagerLicenseProvider licenseProvider) : this(licenseProvider, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Complimentary LicenseCount class, with a given initial count
        /// </summary>
        /// <param name="licenseProvider">The license provider.</param>
        /// <param name="count">Initial count</param>
        public ComplimentaryLicenseCount(IAutomationManagerLicenseProvider licenseProvider, int count) : base(licenseProvider, LicenseCountType.Complimentary, count)
        {
            this.EvalModeLicenseCount_Full = 0;
            this.EvalModeLicenseCount_PoSh = 0;
            this.CategoryName = string.Empty;
        }
        #endregion
    }
}
