namespace GalvoMex
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Contains methods for the manipulation of instances of System.Guid
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed", Justification = "This class cannot be sealed because it is extended.")]
    public static class GuidExtensionMethods
    {
        /// <summary>
        /// Gets the current Guid value that is regarded as "invalid" for purposes of database and interapplication exchange
        /// of key information
        /// </summary>
        public static Guid InvalidGuid { get; set; }

        /// <summary>
        /// Static initializer for GuidExtensionsMethods class
        /// </summary>
        static GuidExtensionMethods()
        {
            InvalidGuid = Guid.Empty;
        }

        /// <summary>
        /// Returns a value indicating whether an instance of Guid is a valid Guid
        /// </summary>
        /// <param name="guid">The Guid to test</param>
        /// <returns>True if the Guid is valid, false if not</returns>
        public static bool IsValid(this Guid guid)
        {
            return guid != InvalidGuid;
        }


        /// <summary>
        /// Returns a value indicating whether an instance of Guid? (Nullable(Guid)) is a valid
        /// guid.
        /// </summary>
        /// <param name="guid">The Guid? to test</param>
        /// <returns>True if the guid is valid (has a value and is not the InvalidGuid) otherwise false</returns>
        public static bool IsValid(this Guid? guid)
        {
            return guid.HasValue && guid.Value != InvalidGuid;
        }

        /// <summary>
        /// Converts a Guid to a string in uppercase that matches the output of Orca and MSI Package Builder
        /// and is suitable for copying and pasting into those applications.
        /// </summary>
        /// <param name="guid">The Guid to convert</param>
        /// <returns>A string formatted in the style {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX} where X is a hex number character [0-F]</returns>
        public static string ToELROVANString(this Guid guid)
        {
            return guid.ToString("B").ToUpper();
        }

        /// <summary>
        /// Converts a Guid that is used as a Legacy Site ID into a license code that can be used to
        /// activate a client. 
        /// Format:[####]-[####]-[####]-[####]-[####]-[####]-[####]-[####]
        /// Example:D4D8-2F5E-AA21-4523-8BB1-1C3E-13CD-B76E
        /// Valid values of the hex [0-9] or [A-F]
        /// </summary>
        /// <param name="siteID">The site ID to convert to an equivalent license code</param>
        /// <returns>The license code as a string</returns>
        public static string ToELROVANLicenseCode(this Guid siteID)
        {
            string raw = siteID.ToELROVANString().Replace("-", string.Empty).Replace("{", string.Empty).Replace("}", string.Empty).ToUpper();

            return string.Format(
                "{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}",
                raw.Substring(0, 4),
                raw.Substring(4, 4),
                raw.Substring(8, 4),
                raw.Substring(12, 4),
                raw.Substring(16, 4),
                raw.Substring(20, 4),
                raw.Substring(24, 4),
                raw.Substring(28, 4));
        }

    }
}
