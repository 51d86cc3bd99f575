using System;

namespace ELROVAN.Licensing {
	public partial class LicenseRecordData {

		// Constructor for License read from the license data store
		public LicenseRecordData(Guid siteId, Guid rowId, Guid licenseId, string licenseXml, string activationXml) {
			SiteId = siteId;
			RowId = rowId;
			LicenseId = licenseId;
			LicenseXml = licenseXml;
			ActivationXml = activationXml;
		}

	}
}
