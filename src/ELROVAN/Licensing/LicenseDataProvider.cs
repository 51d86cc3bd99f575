using System;
using System.Xml;
using GalvoMex;
using ELROVAN.Licensing.Documents;

namespace ELROVAN.Licensing
{
    /// <summary>
    /// Defines a licensing data access provider.
    /// </summary>
    /// <typeparam name="TLicense">The type of license in use.</typeparam>
    public abstract class LicenseDataProvider<TLicense> : ILicenseDataProvider<TLicense> where TLicense : License
    {
        #region - Protected Constructors -

        /// <summary>
        /// Protected constructor enforces use of Factory method for provider creation.
        /// </summary>
        protected LicenseDataProvider() { }

        #endregion

        #region - Public Methods -

        /// <summary>
        /// Attempts to load the ELROVAN site out of the database.
        /// </summary>
        /// <param name="product">The caller's licensed product.</param>
        /// <param name="site">Upon successful return, the ELROVAN site.</param>
        public abstract Result TryLoadSite(LicensedProduct<TLicense> product, out ISite site);

        /// <summary>
        /// Returns a flag indicating whether any licenses are in effect.
        /// </summary>
        public abstract bool HasLicenses();

        /// <summary>
        /// Attempts to load all of the product's licenses in effect.
        /// </summary>
        /// <param name="site">The site of interest.</param>
        /// <param name="product">The caller's licensed product.</param>
        /// <param name="licenses">Upon successful return, the list of product licenses.</param>
        public abstract Result TryLoadLicenses(ISite site, LicensedProduct<TLicense> product, out LicenseList<TLicense> licenses);

        /// <summary>
        /// Attempts to get the number of days that the product has been in use.
        /// </summary>
        /// <param name="site">The site of interest.</param>
        /// <param name="days">Upon successful return, the number of days in use.</param>
        public abstract Result TryGetDaysInUse(ISite site, out double days);

        /// <summary>
        /// Attempts to import the specified license data into the provider's data store.
        /// </summary>
        /// <param name="license">The license.</param>
        public abstract Result TryImportLicense(LicenseDocument<TLicense> license);

        /// <summary>
        /// Attempts to save an activation request document.
        /// </summary>
        /// <param name="activationRequest">The activation request document.</param>
        public abstract Result TrySaveActivationRequest(XmlDocument activationRequest);

        /// <summary>
        /// Attempts to activate the product for evaluation purposes.
        /// </summary>
        public abstract Result TryActivateEvaluation();

        /// <summary>
        /// Attempts to activate the specified set of licenses and save them into the licensed key
        /// data store managed by the implementing Provider.
        /// </summary>
        /// <param name="site">The site of interest.</param>
        /// <param name="product">The caller's licensed product.</param>
        /// <param name="activationDocument">The document containing the licenses to activate.</param>
        public abstract Result TryActivateLicenses(ISite site, LicensedProduct<TLicense> product, ActivationDocument activationDocument);

        /// <summary>
        /// Attempts to delete the specified license.
        /// </summary>
        /// <param name="licenseId">The ID of the license to delete.</param>
        public abstract Result TryDeleteLicense(Guid licenseId);

        /// <summary>
        /// Attempts to import a license into the licensed product.
        /// </summary>
        /// <param name="product">The caller's licensed product.</param>
        /// <param name="licenseData">The XML document containing the license.</param>
        public virtual Result TryImportLicense(LicensedProduct<TLicense> product, string licenseData)
        {
            LicenseDocument<TLicense> licenseDocument;
            Result verifyResult = VerifyLicense(product, licenseData, out licenseDocument);
            return verifyResult ? TryImportLicense(licenseDocument) : verifyResult;
        }

        /// <summary>
        /// Attempts to activate the specified set of licenses and save them into the licensed key
        /// data store managed by the implementing Provider.
        /// </summary>
        /// <param name="site">The site of interest.</param>
        /// <param name="product">The caller's licensed product.</param>
        /// <param name="activationData">The XML document containing the activation data.</param>
        public virtual Result TryActivateLicenses(ISite site, LicensedProduct<TLicense> product, string activationData)
        {
            ActivationDocument activationDocument;
            Result verifyResult = VerifyActivation(site, product, activationData, out activationDocument);
            return verifyResult ? TryActivateLicenses(site, product, activationDocument) : verifyResult;
        }

        /// <summary>
        /// Attempts to verify the specified license data for a product.
        /// </summary>
        /// <param name="product">The caller's licensed product.</param>
        /// <param name="licenseData">The licensed data to verify.</param>
        public Result VerifyLicense(LicensedProduct<TLicense> product, string licenseData)
        {
            LicenseDocument<TLicense> document;
            return VerifyLicense(product, licenseData, out document);
        }

        /// <summary>
        /// Verifies the specified license data for a product.
        /// </summary>
        /// <param name="product">The caller's licensed product.</param>
        /// <param name="licenseData">The license data to verify.</param>
        /// <param name="licenseDocument">Upon successful return, the license document.</param>
        public virtual Result VerifyLicense(LicensedProduct<TLicense> product, string licenseData, out LicenseDocument<TLicense> licenseDocument)
        {
            try
            {
                var licenseRecordData = new LicenseRecordData(licenseData);
                licenseDocument = LicenseDocument<TLicense>.Open(product, licenseRecordData);
                if (licenseDocument == null || licenseDocument.License == null)
                {
                    licenseDocument = null;
                    return new FailedResult("XML does not contain a valid license");
                }

                return Result.OKResult;
            }
            catch (Exception e)
            {
                licenseDocument = null;
                return new FailedResult(e);
            }
        }
        
        /// <summary>
        /// Attempts to verify the specified activation data for a product.
        /// </summary>
        /// <param name="site">The site of interest.</param>
        /// <param name="product">The caller's licensed product.</param>
        /// <param name="activationData">The activation data to verify.</param>
        public Result VerifyActivation(ISite site, LicensedProduct<TLicense> product, string activationData)
        {
            ActivationDocument document;
            return VerifyActivation(site, product, activationData, out document);
        }

        /// <summary>
        /// Verifies the specified activation data for a product.
        /// </summary>
        /// <param name="site">The site of interest.</param>
        /// <param name="product">The caller's licensed product.</param>
        /// <param name="activationData">The activation data to verify.</param>
        /// <param name="activationDocument">Upon successful return, the activation document.</param>
        public virtual Result VerifyActivation(ISite site, LicensedProduct<TLicense> product, string activationData, out ActivationDocument activationDocument)
        {
            activationDocument = ActivationDocument.Open(site.SiteId, activationData);
            if (activationDocument != null)
            {
                if (product.IsValidName(activationDocument.ProductName))
                    return Result.OKResult;

                var failedResult = new FailedResult("activation document for unknown product '{0}'", activationDocument.ProductName);
                activationDocument = null;
                return failedResult;
            }

            return new FailedResult("Failed to create activation document from activation data.");
        }

        #endregion
    }
}
