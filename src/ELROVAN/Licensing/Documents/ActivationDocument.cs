/*
 * Parses a signed activation XML for one site and exposes its activation entries. Open builds the
 * document from a site Guid and XML text, and returns null unless ReadData succeeds. ReadData
 * keeps the child elements of the node named after the site's license code, skipping whitespace
 * nodes. The two GetActivation overloads then search that list, either by license key plus row id
 * or by the site's license code.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalvoMex;

namespace ELROVAN.Licensing.Documents
{
    public class ActivationDocument : SignedDocument
    {
        /// <summary>
        /// Private so that instances come only from Open; SiteKey is fixed here because ReadData
        /// later uses it as the element name to select.
        /// </summary>
        private ActivationDocument(Guid siteId)
            : base()
        {
            SiteKey = siteId.ToELROVANLicenseCode();
        }

        public string SiteKey { get; private set; }

        public string ProductName { get; private set; }

        public List<Activation> Activations { get; set; }

        /// <summary>
        /// A non-null result always has a non-null Activations list, because ReadData creates the
        /// list before it can return true.
        /// </summary>
        public static ActivationDocument Open(Guid siteId, string activationXml)
        {
            ActivationDocument retVal = new ActivationDocument(siteId);
            if (!retVal.ReadData(activationXml))
            {
                return null;
            }
            return retVal;
        }

        /// <summary>
        /// Both the license key and the RowID must match, so two activations that share a key but
        /// belong to different rows are told apart; the first full match wins.
        /// </summary>
        public Activation GetActivation(License license)
        {
            Guid rowId;
            foreach (Activation activation in Activations)
            {
                bool licenseKeyMatch = activation.LicenseKey.Equals(license.LicenseKey);
                if (licenseKeyMatch)
                {
                    rowId = activation.RowID;

                    if (rowId.Equals(license.RowId))
                    {
                        return activation;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on the license key alone and returns the first hit, which may differ from the
        /// License overload when several rows share a key.
        /// </summary>
        public Activation GetActivation(ISite site)
        {
            string licenseKey = site.SiteId.ToELROVANLicenseCode();

            foreach (Activation activation in Activations)
            {
                if (activation.LicenseKey.Equals(licenseKey))
                {
                    return activation;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the signature is valid, the version is accepted and the site
        /// element exists; a found site element with no children still counts as success and leaves
        /// an empty list.
        /// </summary>
        private bool ReadData(string activationXml)
        {
            bool retVal = false;
            XmlNode lnode;
            XmlNodeList siteNodes;

            if (string.IsNullOrEmpty(activationXml))
            {
                return retVal;
            }

            XmlDocument document = LicenseFileReader.ReadLicenseXml(activationXml);
            // Stored before the parse result is checked, so Xml keeps the raw input even when
            // parsing fails.
            Xml = activationXml;
            if (null == document)
            {
                return retVal;
            }

            if (null == document.DocumentElement)
            {
                return retVal;
            }

            // Read before the signature check, so it is filled even for documents that are then
            // rejected.
            ProductName = document.DocumentElement.GetNodeValue("product/productName");
            Activations = new List<Activation>();

            if (IsValidSignedXmlDocument(document))
            {
                // An ordinal, character-by-character comparison: with INTERNALVERSION "2", a
                // document version of "1" passes and "3" is rejected.
                if (string.CompareOrdinal(document.DocumentElement.GetAttributeValue("version"), INTERNALVERSION) <= 0)
                {
                    // The site's license code is used directly as an XPath to a child element of
                    // the root.
                    lnode = document.DocumentElement.SelectSingleNode(this.SiteKey);
                    if (null != lnode)
                    {
                        siteNodes = lnode.ChildNodes;
                        if (null != siteNodes)
                        {
                            if (siteNodes.Count > 0)
                            {
                                foreach (XmlNode node in siteNodes)
                                {
                                    // Indented XML yields whitespace nodes between elements, and
                                    // these must not become Activation entries.
                                    if (!(node is XmlWhitespace))
                                    {
                                        Activation activation = new Activation(node);
                                        Activations.Add(activation);
                                    }
                                }
                            }
                        }
                        retVal = true;
                    }
                }
            }

            return retVal;
        }
    }
}
