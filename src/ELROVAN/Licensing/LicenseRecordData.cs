using System;
using GalvoMex;

namespace ELROVAN.Licensing {
	public partial class LicenseRecordData {

		public Guid SiteId { get; private set; }
		public Guid RowId { get; private set; }
		public Guid LicenseId { get; private set; }
		public string LicenseXml { get; private set; }
		public string ActivationXml { get; private set; }

		// Constructor for License used in onsite license installation
		public LicenseRecordData(ISite site, string licenseXml, string activationXml)
			: this(
				siteId: site.SiteId,
				rowId: Guid.Empty,
				licenseId: Guid.Empty,
				licenseXml: licenseXml,
				activationXml: activationXml
			) {
		}
		// Constructor for License used in licensing web service calls
		public LicenseRecordData(string licenseXml)
			: this(
				siteId: Guid.Empty,
				rowId: Guid.Empty,
				licenseId: Guid.Empty,
				licenseXml: licenseXml,
				activationXml: string.Empty
			) {
		}

		// If supplied argument is an encrypted ELROVANLicenseCode, then decrypt it
		private static Guid ReadSiteId(string siteIdOrLicense) {
			Guid id = Guid.Empty;
			if (!string.IsNullOrEmpty(siteIdOrLicense)) {
				Guid unEncryptedId = siteIdOrLicense.ToGuid();
				if (unEncryptedId.IsValid()) {
					id = unEncryptedId;
				} else {
					id = siteIdOrLicense.ELROVANLicenseCodeToGuid();
				}
			}
			return id;
		}

	}
}
