using System;
using System.Collections.Generic;
using System.Globalization;

namespace ELROVAN.Licensing {

	// Sub-classes generic List to return Licenses with valid generic types
	public class LicenseList<T> : List<T> where T : License {
		public bool ContainsLicense(Guid licenseId) { return this.Exists(l => l.LicenseId.Equals(licenseId)); }
		public override string ToString() { return this.Count.ToString(CultureInfo.InvariantCulture); }
	}

}
