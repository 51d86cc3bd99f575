namespace ELROVAN.AutomationManager.DataAccess
{
    /// <summary>
    /// The version tables of a Wisdom database, by which <see cref="DatabaseClientFactory"/> recognises one.
    /// </summary>
    internal static class SqlStatements
    {
        public const string VersionTable = "WmdbVersion";
        public const string DatabaseContentGroupTable = "DatabaseContentGroup";
        public const string ContentTypeParameter = "@ContentType";
        public const string MSIVersionRow = "Version";
        public const string MsiReadVersion = "SELECT Version FROM WmdbVersion WHERE ContentType = @ContentType";
    }

    /// <summary>
    /// The content types of the Wisdom version table.
    /// </summary>
    internal static class AmMessages
    {
        public const string MSIInstaller = "MSIInstaller";
    }
}
