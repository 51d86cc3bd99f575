/*
 * Base types for licensed products: a name check ignoring case and outer whitespace, plus a typed
 * hook for reading a license from XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalvoMex;

namespace ELROVAN.Licensing {

	public abstract class AbstractLicensedProduct {

		public abstract string Name { get; }
		protected internal AbstractLicensedProduct() { }
		protected abstract List<string> ValidProductNames { get; }

		public override string ToString() { return Name; }

		public bool IsValidName(string productName) {
			foreach (string name in ValidProductNames) {
				// Trimming and invariant lowercasing make " Foo " match "foo"; a null productName
				// throws.
				if (productName.Trim().ToLowerInvariant().Equals(name.Trim().ToLowerInvariant()))
					return true;
			}
			return false;
		}

	}

	public abstract class LicensedProduct<T> : AbstractLicensedProduct where T : License {

		public abstract T ReadLicense(Guid rowId, XmlDocument licenseDocument);

	}

}
