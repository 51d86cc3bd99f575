/*
 * Loads a signed license record into a typed License and, if activation data exists, applies it.
 * Open and GetLicense are the entry points; both run ReadData, which parses the XML through
 * LicenseFileReader and checks the signature, the Subject node and the version. It then lets the
 * LicensedProduct build the license from the row id and document. When ActivationXml is present,
 * an ActivationDocument is opened for the same site and the license must accept it for the load to
 * succeed.
 */
using System;
using System.Xml;
using GalvoMex;

namespace ELROVAN.Licensing.Documents
{
    public class LicenseDocument<T> : SignedDocument where T : License
    {
        private LicenseDocument() {}

        public Guid LicenseId
        {
            get
            {
                if (License != null)
                {
                    return License.LicenseId;
                }

                return Guid.Empty;
            }
        }

        public T License { get; set; }

        /// <summary>
        /// Returns null on any failure, so callers never get a half-read document.
        /// </summary>
        public static LicenseDocument<T> Open(LicensedProduct<T> licensedProduct, LicenseRecordData licenseData)
        {
            LicenseDocument<T> retVal = new LicenseDocument<T>();
            if (!retVal.ReadData(licensedProduct, licenseData))
            {
                return null;
            }
            return retVal;
        }

        /// <summary>
        /// Returns default(T), which is null since T is a License class, when the record cannot be
        /// read or activated.
        /// </summary>
        public static T GetLicense(LicensedProduct<T> licensedProduct, LicenseRecordData licenseData)
        {
            LicenseDocument<T> document = Open(licensedProduct, licenseData);
            if (document == null)
            {
                return default(T);
            }
            return document.License;
        }

        private void Clear()
        {
            Xml = string.Empty;
            License = default(T);
        }

        private bool ReadData(LicensedProduct<T> product, LicenseRecordData licenseData)
        {
            bool retVal = false;
            // Resets Xml and License so a failed read leaves no data behind from earlier state.
            Clear();
            if (string.IsNullOrEmpty(licenseData.LicenseXml))
            {
                return retVal;
            }

            XmlDocument document = LicenseFileReader.ReadLicenseXml(licenseData.LicenseXml);
            if (null == document)
            {
                return retVal;
            }

            // Stores the parsed document's OuterXml, not the raw input, so the XML declaration
            // appears without its encoding attribute.
            Xml = document.OuterXml;
            if (IsValidSignedXmlDocument(document))
            {
                if (null != document.DocumentElement)
                {
                    XmlNode subject = document.DocumentElement.SelectSingleNode("Subject");

                    if (null != subject)
                    {
                        // Same ordinal rule as activation documents: a version that sorts after
                        // INTERNALVERSION is rejected.
                        if (string.CompareOrdinal(document.DocumentElement.GetAttributeValue("version"), INTERNALVERSION) <= 0)
                        {
                            Guid validationId = subject.GetNodeValue("ValidationKey").Trim().ELROVANLicenseCodeToGuid();
                            if (validationId.IsValid())
                            {
                                // Clear has just set License to null, so LicenseId here returns
                                // Guid.Empty.
                                if (!validationId.Equals(LicenseId))
                                {
                                    this.License = product.ReadLicense(licenseData.RowId, document);
                                }
                            }
                        }
                    }
                }
            }

            // Success so far depends only on whether the product built a license.
            retVal = (this.License != null);
            if (retVal)
            {
                // A record without activation XML is accepted as is; when activation XML is
                // present, it must open and License.Activate must return true.
                if (!string.IsNullOrEmpty(licenseData.ActivationXml))
                {
                    ActivationDocument activation = ActivationDocument.Open(licenseData.SiteId, licenseData.ActivationXml);
                    if (activation != null)
                    {
                        retVal = License.Activate(activation);
                    }
                    else
                    {
                        retVal = false;
                    }
                }
            }
            return retVal;
        }
    }
}
