/*
 * Interprets the automation-specific part of a license document. ReadSpecific decides whether the
 * license is complimentary, derives the count and its display text from a Count node, and lets a
 * later OEMCount node replace both. Regular counts for one product name can be raised by an
 * incentive that depends on the issue date. The Boolean properties sort LicenseType values into
 * desktop, not-for-resale and MSP groups.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.Licensing.Count;
using GalvoMex;
using ELROVAN.Licensing;

namespace ELROVAN.AutomationManager.Licensing
{
    public class AutomationManagerLicense : License
    {
        public bool IsComplimentaryLicense { get; private set; }

        public string ComplimentaryType { get; private set; }

        public const string LIC_EDITION_OEMCSC = "OEM Cranberry Smart Client";
        public const string LIC_EDITION_BLANK = "";

        /// <summary>
        /// The accepted editions are the blank edition and the OEM edition, and ValidEditions
        /// returns this list.
        /// </summary>
        private static readonly List<string> _validEditions = new List<string> { LIC_EDITION_BLANK, LIC_EDITION_OEMCSC };
        protected override List<string> ValidEditions
        {
            get { return _validEditions; }
        }

        public AutomationManagerLicense(Guid licenseId, XmlDocument licenseDocument)
            : base(licenseId, licenseDocument)
        {
        }

        public override string ToString()
        {
            return string.Format("Automation: {0} ({1}) Count: {2} {3} {4}", LicenseTypeText, LicenseKey, Count.Total, Count.Name, StatusText);
        }

        protected override void ReadSpecific(XmlNode licenseNode)
        {
            // Both fields are reset before anything is read, so a second read never keeps
            // complimentary state from an earlier node.
            IsComplimentaryLicense = false;
            ComplimentaryType = string.Empty;

            // CompareTo returns 0 only on equality, so only an exact, case-sensitive "Yes" marks
            // the license as complimentary.
            if (XmlOperations.GetNodeValue(licenseNode, "Complimentary").CompareTo("Yes") == 0)
            {
                IsComplimentaryLicense = true;

                ComplimentaryType = GalvoMex.XmlOperations.GetNodeValue(licenseNode, "AutomationComplimentaryType");
            }

            XmlNode licenseCountNode = licenseNode.SelectSingleNode("./Count");
            if (licenseCountNode != null)
            {
                string countText = licenseCountNode.InnerText;
                // The numeric count comes from the Value attribute, while the node's inner text is
                // kept separately as the display text.
                int licenseCount = GalvoMex.XmlOperations.GetIntAttributeValue(licenseCountNode, "Value");
                if (IsComplimentaryLicense)
                {
                    // Complimentary counts skip the incentive and keep their own count type.
                    CountText = countText;
                    Count = AutomationManagerLicenseCount.Create(null, LicenseCountType.Complimentary, licenseCount);
                }
                else
                {
                    // When the incentive changes the count, the text shows the extra units. For
                    // example, text "3" with value 3 raised to 4 displays "3+1".
                    int incentiveCount = PerformIncentiveCount(licenseCount);
                    if (licenseCount == incentiveCount)
                        CountText = countText;
                    else
                        CountText = string.Format("{0}+{1}", countText, incentiveCount - licenseCount);

                    Count = AutomationManagerLicenseCount.Create(null, LicenseCountType.Regular, incentiveCount);
                }
            }

            //now check if this is an build-in OEM version of automation
            {
                // This runs after the Count block, so an OEMCount node overwrites any Count and
                // CountText set above and uses the OEM count type.
                XmlNode oemCountNode = licenseNode.SelectSingleNode("./OEMCount");
                if (oemCountNode != null)
                {
                    int licenseCount = GalvoMex.XmlOperations.GetIntAttributeValue(oemCountNode, "Value");
                    Count = AutomationManagerLicenseCount.Create(null, LicenseCountType.OEMCSC, licenseCount);
                    CountText = oemCountNode.InnerText;
                }
            }
        }

        /// <summary>
        /// A count is changed only when the trimmed ProductName equals the ONE Automation name and
        /// the count is positive. The issue date, formatted as a yyyyMMdd integer, picks the rule.
        /// Before the first cutoff the count doubles (3 becomes 6). Between the cutoffs it becomes
        /// Ceiling(4·count/3), so 3 becomes 4 and 5 becomes 6.67, which rounds up to 7. From the
        /// second cutoff on it is unchanged. Every other case returns the input.
        /// </summary>
        private int PerformIncentiveCount(int originalCountValue)
        {
            int originalCount = originalCountValue;
            int incentivCount = originalCount;
            if (this.ProductName.Trim().Equals("ELROVAN ONE Automation"))
            {
                if (originalCount > 0)
                {
                    int dateCheck = int.Parse(IssueDate.ToString("yyyyMMdd"));
                    if (dateCheck >= 20061211)
                    {
                        if (dateCheck >= 20081118)
                            incentivCount = originalCount;
                        else
                            incentivCount = (int)System.Math.Ceiling(4 * originalCount / 3.0);
                    }
                    else
                        incentivCount = 2 * originalCountValue;
                }
            }
            return incentivCount;
        }
        public bool IsDesktopLicense
        {
            get
            {
                switch (LicenseType)
                {
                    case LicenseType.Desktop:
                    case LicenseType.Desktop_NotForResale:
                    case LicenseType.Desktop_AE:
                    case LicenseType.Desktop_CitrixWYSEPXM:
                    case LicenseType.OEM:
                        return true;
                }
                return false;
            }
        }

        public bool IsNotForResaleLicense
        {
            get
            {
                switch (LicenseType)
                {
                    case LicenseType.DataCenterServer_NotForResale:
                    case LicenseType.Desktop_NotForResale:
                    case ELROVAN.Licensing.LicenseType.CitrixExpress:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Covers the desktop, server, OEM, MSP and subscription types. Any type not listed, such
        /// as CitrixExpress, returns false.
        /// </summary>
        public bool IsMSPLicense
        {
            get
            {
                switch (LicenseType)
                {
                    case LicenseType.DataCenterServer:
                    case LicenseType.Desktop:
                    case LicenseType.Desktop_NotForResale:
                    case LicenseType.Desktop_AE:
                    case LicenseType.Desktop_CitrixWYSEPXM:
                    case LicenseType.OEM:
                    case LicenseType.DesktopServer:
                    case LicenseType.MSP:
                    case LicenseType.Server:
                    case LicenseType.SubscriptionServer:
                    case LicenseType.SubscriptionDesktop:

                        return true;
                }
                return false;
            }
        }
    }
}
