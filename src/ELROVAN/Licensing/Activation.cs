using System;
using System.Xml;
using GalvoMex;
using ELROVAN.Licensing.Helper;

namespace ELROVAN.Licensing
{
	public class Activation
    {
        /// <summary>
        /// Gets or sets the Activation Key.
        /// </summary>
        public string LicenseKey { get; private set; }

        /// <summary>
        /// Gets or sets the row ID.
        /// </summary>
        public Guid RowID { get; private set; }

	    /// <summary>
	    /// Gets or sets the Licensed To.
	    /// </summary>
	    public string LicensedTo { get; private set; }

	    /// <summary>
	    /// Gets or sets the Site Name.
	    /// </summary>
	    public string SiteName { get; private set; }

        /// <summary>
        /// Gets or sets the Expiration Date.
        /// </summary>
        public DateTime ExpirationDate { get; private set; }

        /// <summary>
        /// Gets or sets the Expiration Text.
        /// </summary>
        public string ExpirationText { get; private set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the activation has expired.
        /// </summary>
        public bool Expired { get; private set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the activation is invalid.
        /// </summary>
        public bool Invalid { get; private set; }

        /// <summary>
        /// Initializes a new instance of the Activation class from the specified XML document.
        /// </summary>
        /// <param name="activationNode">The XML document representing this activation.</param>
        public Activation(XmlNode activationNode)
        {
            LicenseKey = activationNode.Name;
            RowID = activationNode.GetGuidNodeValue("KentID");
            XmlNode expNode = activationNode.SelectSingleNode("Expiration");
            if (expNode != null)
            {
                int year = expNode.GetIntNodeValue("Year");
                int month = expNode.GetIntNodeValue("Month");
                int day = expNode.GetIntNodeValue("Day");
                ExpirationDate = new DateTime(year, month, day);
            }
            LicensedTo = activationNode.GetNodeValue("LicensedTo");
            SiteName = activationNode.GetNodeValue("SiteName");
            ExpirationText = string.Empty;
            Verify();
        }

        /// <summary>
        /// Returns the string representation of this activation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0} ({1}) with code {2}", SiteName, LicensedTo, LicenseKey);
        }


        /// <summary>
        /// Verifies the expiration and blacklist status of this activation.
        /// </summary>
        private void Verify()
        {
            Expired = ExpirationDate < DateTime.Now;
            Invalid = !string.IsNullOrWhiteSpace(LicenseKey) && BlackListWrapper.IsLicenseInvalid(LicenseKey);
            if (!Expired && Invalid)
            {
                Expired = true;
                ExpirationText = string.Empty;
            }
        }
    }
}
