using System;
using System.Xml;
using GalvoMex.Obsolete.XmlSigning;
using Snk = System.Security.Cryptography;

namespace ELROVAN.Licensing.Documents
{
    public abstract class SignedDocument
    {
        protected const string INTERNALVERSION = "2.1";

        public string Xml { get; protected set; }

        /// <summary>
        /// Determines whether the signature is valid
        /// </summary>
        /// <param name="signedDocument">The signed document.</param>
        protected bool IsValidSignedXmlDocument(XmlDocument signedDocument)
        {
            var isValid = false;

            if (signedDocument != null && signedDocument.DocumentElement != null)
            {
                var signedData = signedDocument.DocumentElement.SelectSingleNode("/*/*[not(self::Signatures)]") as XmlNode;
                if (signedData != null)
                {
                    var signedDataXml = signedData.InnerText;

                    //note: due to backwards compatibility, we didn't embedded the Signatures node inside the signed document
                    //so we need to remove it prior to verifying the signature.
                    if (signedData.PreviousSibling != null && signedData.PreviousSibling.Value != null)
                    {
                        signedData.PreviousSibling.Value = signedData.PreviousSibling.Value.Replace("\r\n", "");
                    }
                    signedDocument.DocumentElement.RemoveChild(signedData);

                    //check embedded signatures
                    if (Cryptography.IsContentSigned(signedDocument.OuterXml, signedDataXml))
                    {
                        isValid = true;
                    }
                }
            }

            return isValid;
        }
    }
}
