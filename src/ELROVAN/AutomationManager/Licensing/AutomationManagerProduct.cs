/*
 * Describes the licensed automation product: its identifying Guid, the product names it accepts
 * and its display name. ReadLicense builds an AutomationManagerLicense from a license document
 * only when the document's product name matches one of the three accepted names.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.Licensing
{
    public class AutomationManagerProduct : ELROVAN.Licensing.LicensedProduct<AutomationManagerLicense>
    {
        public static readonly Guid PRODUCT_IDENTIFICATION_CODE = new Guid("FE7B5A22-D1BE-449e-8F83-DBB45C0121BD");

        public const string LICX_PRODUCT_WISDOM = "WISDOM";
        public const string LICX_PRODUCT_AM = "ELROVAN Automation Manager";


        private static readonly List<string> _validProductNames = new List<string> { "Quamenia Automation", LICX_PRODUCT_WISDOM, LICENSE_PRODUCT_ELROVAN_ONE_AUTOMATION };
        protected override List<string> ValidProductNames
        {
            get { return _validProductNames; }
        }

        public override string Name
        {
            get { return "Quamenia Automation"; }
        }

        // >> ELROVAN One Automation new branding changes
        public const string LICENSE_PRODUCT_ELROVAN_ONE_AUTOMATION = "ELROVAN ONE Automation";
        // << ELROVAN One Automation new branding changes

        public override AutomationManagerLicense ReadLicense(Guid licenseId, XmlDocument licenseDocument)
        {
            // A document without a root element yields null instead of failing on the lookups
            // below.
            if (licenseDocument.DocumentElement == null)
                return null;

            // Check product identification.
            string productNameFound = GalvoMex.XmlOperations.GetNodeValue(licenseDocument.DocumentElement.SelectSingleNode("./product"), "productName").Trim();
            if (
                // >> ELROVAN One Automation new branding changes
                productNameFound == LICENSE_PRODUCT_ELROVAN_ONE_AUTOMATION ||
                // << ELROVAN One Automation new branding changes
                productNameFound == LICX_PRODUCT_WISDOM ||
                productNameFound == "Quamenia Automation"
                 )
                return new AutomationManagerLicense(licenseId, licenseDocument);

            // Any other product name gives null, so callers must check the result before using it.
            return null;
        }
    }
}
