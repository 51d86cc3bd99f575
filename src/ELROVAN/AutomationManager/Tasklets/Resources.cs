namespace ELROVAN.AutomationManager.Tasklets
{
	/// <summary>
	/// Names of the help file export XML (read back by HelpFileEntity.FromEmbeddedPackageXml) and of the
	/// embedded help files of add-on packages (helpfiles/helpfile[@guid]).
	/// </summary>
	internal static class Resources
	{
		public const string HELPFILE_EXPORT = "<helpfile />";
		/// <summary>{0} node name, {1} attribute name, {2} value.</summary>
		public const string HELPFILE_QUERY = "{0}[@{1}=\"{2}\"]";
		public const string HELPFILE_NODENAME = "helpfile";
		public const string HELPFILEGUID_ATTRIBUTENAME = "guid";
		public const string FILENAME_ATTRIBUTENAME = "filename";
		public const string CRC32_ATTRIBUTENAME = "CRC32";
		public const string FILESIZE_ATTRIBUTENAME = "filesize";
		public const string FILECONTENT_NODENAME = "data";
	}

	/// <summary>
	/// Fixed names used by the tasklets.
	/// </summary>
	public static class ELROVANStrings
	{
		/// <summary>Subject name of the certificate that signs exported tasklets; whoever holds its private key may edit them.</summary>
		public const string CONFIGURATION_CERTIFICATE_NAME = "ELROVAN Automation Manager Configuration";
	}
}
