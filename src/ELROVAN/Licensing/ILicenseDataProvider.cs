/*
 * Declares the storage operations for one license type: loading a site, its licenses and its days
 * in use, importing, deleting and verifying licenses, and activating them. Every member but
 * HasLicenses returns a Result, and loaded data comes back through out parameters.
 */
using System;
using System.Xml;
using GalvoMex;
using ELROVAN.Licensing.Documents;

namespace ELROVAN.Licensing
{
    /// <summary>
    /// A licensing data access provider (see <see cref="LicenseDataProvider{TLicense}"/>).
    /// </summary>
    /// <typeparam name="TLicense">The type of license in use.</typeparam>
    public interface ILicenseDataProvider<TLicense> where TLicense : License
    {
        Result TryLoadSite(LicensedProduct<TLicense> product, out ISite site);
        bool HasLicenses();
        Result TryLoadLicenses(ISite site, LicensedProduct<TLicense> product, out LicenseList<TLicense> licenses);
        Result TryGetDaysInUse(ISite site, out double days);
        /// <summary>
        /// Import takes either a parsed license document or, in the overload below, the raw license
        /// text for a product.
        /// </summary>
        Result TryImportLicense(LicenseDocument<TLicense> license);
        Result TryImportLicense(LicensedProduct<TLicense> product, string licenseData);
        Result TrySaveActivationRequest(XmlDocument activationRequest);
        Result TryActivateEvaluation();
        /// <summary>
        /// One overload takes a parsed ActivationDocument, the other the raw activation text.
        /// </summary>
        Result TryActivateLicenses(ISite site, LicensedProduct<TLicense> product, ActivationDocument activationDocument);
        Result TryActivateLicenses(ISite site, LicensedProduct<TLicense> product, string activationData);
        Result TryDeleteLicense(Guid licenseId);
        Result VerifyLicense(LicensedProduct<TLicense> product, string licenseData);
        Result VerifyActivation(ISite site, LicensedProduct<TLicense> product, string activationData);
    }
}
