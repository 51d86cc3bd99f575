/*
 * Validates a license stored as signed XML and turns it into a product license.
 * TryLoadComplimentaryLicenseDocument parses the XML, checks the detached PKCS#7 signature, then
 * checks the contents. Only if both pass does it ask the product to read the license. The
 * signature check removes the signature element from the shared document, so the contents check
 * and the product read see it without that element. Every step reports through a Result, and
 * exceptions become a FailedResult rather than propagating.
 */
using System;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Text;
using GalvoMex;
using ELROVAN.Licensing;
using ELROVAN.Licensing.Data;
using ELROVAN.Licensing.Documents;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Licensing
{
    public class ComplimentaryLicense : SignedDocument, IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Read a License
        /// <param name="product">Product this license belongs to (AMC, AMA or PAC)</param>
        /// <param name="licenseData">Information pertaining to this license as read from the database</param>
        /// <param name="license">Returns the License object</param>
        /// <returns>Outcome of attempt, if successful 'license' will be populated with the License</returns>
        /// </summary>
        public Result TryLoadComplimentaryLicenseDocument(
            LicensedProduct<AutomationManagerLicense> product,
            LicenseRecordData licenseData,
            out AutomationManagerLicense license)
        {
            // Stays null when LicenseXml is empty or the parsed document or its root is null, so
            // the fallback below reports an invalid signature.
            Result result = null;
            license = null;
            try

            {
                if (!String.IsNullOrEmpty(licenseData.LicenseXml))
                {
                    XmlDocument rosDocument = XmlOperations.CreateDocument(licenseData.LicenseXml, true);
                    if (rosDocument != null && rosDocument.DocumentElement != null)
                    {
                        // Only the first top-level declaration found is changed; documents without
                        // one are left as they are.
                        foreach (XmlNode node in rosDocument)
                        {
                            if (node is XmlDeclaration)
                            {
                                // http://msdn.microsoft.com/en-us/library/system.security.cryptography.pkcs.signedcms.checksignature%28v=vs.90%29.aspx
                                // The CheckSignature method fails if the signature consists only of Unicode characters only
                                ((XmlDeclaration)node).Encoding = null;
                                break;
                            }
                        }
                        // Runs first and also removes the signature element from rosDocument,
                        // which the later steps then receive.
                        result = IsLicenseSignatureValid(rosDocument);
                        if (result.IsOk)
                        {
                            result = IsLicenseContentsValid(rosDocument);
                            if (result.IsOk)
                            {
                                // Reached only when both the signature and contents checks return
                                // OK.
                                license = product.ReadLicense(licenseData.RowId, rosDocument);
                            }
                        }
                    }
                }
                // A failed check already holds its own result, so only the unparsed cases reach
                // this default.
                if (result == null)
                {
                    result = new FailedResult(TextMapKey.Server_InvalidLicenseSignature);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
            }
            return result;
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Verifies the digital signature of the document
        /// </summary>
        /// <param name="signedDocument">Document to validate</param>
        /// <returns></returns>
        private Result IsLicenseSignatureValid(XmlDocument signedDocument)
        {
            Result result = null;
            try
            {
                if (signedDocument != null && signedDocument.DocumentElement != null)
                {
                    // The signature element holds Base64 PKCS#7 data. If it is absent, result
                    // stays null and the failure below applies.
                    XmlNode signatureNode = signedDocument.DocumentElement.SelectSingleNode(XmlConstants.DigitalLicenseSignature);
                    if (signatureNode != null)
                    {
                        string SignedXml = signatureNode.InnerText;
                        // Removes newline and two-space indentation text just before the
                        // signature, which changes the bytes of OuterXml that are then verified.
                        if (signatureNode.PreviousSibling != null)
                        {
                            if (signatureNode.PreviousSibling.Value != null)
                            {
                                signatureNode.PreviousSibling.Value = signatureNode.PreviousSibling.Value.Replace("\r\n  ", "");
                            }
                        }
                        // Must happen before reading OuterXml, so the verified content excludes
                        // the signature element itself.
                        signedDocument.DocumentElement.RemoveChild(signatureNode);
                        string signedXmlText = signedDocument.OuterXml;
                        // The content is the UTF-16 bytes of the XML text. true marks the
                        // signature as detached, so pkcs7 supplies only the signature and
                        // certificates.
                        SignedCms signedCms = new SignedCms(new ContentInfo(Encoding.Unicode.GetBytes(signedXmlText)), true);
                        byte[] pkcs7 = Convert.FromBase64String(SignedXml);
                        signedCms.Decode(pkcs7);
                        // true verifies the signature alone without certificate chain validation.
                        // A mismatch throws, and the catch below turns it into a FailedResult.
                        signedCms.CheckSignature(true);
                        // Sets OK only if an embedded certificate has an issuer containing the
                        // expected authority text and a subject containing the expected name.
                        // Otherwise result stays null.
                        X509Certificate2Enumerator enumerator = signedCms.Certificates.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            X509Certificate2 certificate = enumerator.Current;
                            if (certificate.Issuer.Contains("ELROVAN Certificate Authority"))
                            {
                                if (certificate.Subject.Contains("Quamenia"))
                                {
                                    result = Result.OKResult;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Reached with null for a missing root, a missing signature element, or no
                // matching certificate.
                if (result == null)
                {
                    result = new FailedResult(TextMapKey.Server_InvalidLicenseSignature);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
            }
            return result;
        }

        /// <summary>
        /// Returns true if the content of the document is correct
        /// </summary>
        /// <param name="licenseDocument">Document to check</param>
        /// <returns></returns>
        private Result IsLicenseContentsValid(XmlDocument licenseDocument)
        {
            Result result = null;
            try
            {
                if (licenseDocument != null && licenseDocument.DocumentElement != null)
                {
                    if (licenseDocument.DocumentElement != null)
                    {
                        // Contents are valid only when this node exists, the version attribute
                        // passes, and its code converts to a valid Guid.
                        XmlNode admiUUIDNode = licenseDocument.DocumentElement.SelectSingleNode(XmlConstants.AdmiUUID);
                        // Ordinal string comparison works character by character: "9.5" and "9.6"
                        // pass, "9.7" fails.
                        if (admiUUIDNode != null && string.CompareOrdinal(XmlOperations.GetAttributeValue(licenseDocument.DocumentElement, XmlConstants.ProductVersionAttribute), "9.6") <= 0)
                        {
                            // Whitespace around the code is trimmed before it is converted to a
                            // Guid and checked.
                            if (XmlOperations.GetNodeValue(admiUUIDNode, XmlConstants.UDIDCode).Trim().ELROVANLicenseCodeToGuid().IsValid())
                            {
                                result = Result.OKResult;
                            }
                        }
                    }
                }
                // Any unmet condition leaves result null and reports invalid content.
                if (result == null)
                {
                    result = new FailedResult(TextMapKey.Server_InvalidLicenseContent);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
            }
            return result;
        }
        #endregion
    }
}
