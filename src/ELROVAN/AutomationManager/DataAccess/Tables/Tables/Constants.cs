namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    /// <summary>
    /// Column sizes and fixed ids shared by the table definitions.
    /// </summary>
    internal static class Constants
    {
        public const int MaxShortNameLenght = 64;
        public const int MaxNameLenght = 255;
        public const int MaxLongNameLenght = 1024;
        public const string ServerLoginGUID = "00000000-0000-0000-0000-000000000001";
    }

    /// <summary>
    /// Fixed logins.
    /// </summary>
    internal static class Login
    {
        /// <summary>
        /// The login that owns what the system creates itself.
        /// </summary>
        public const int SystemLoginId = 1;
    }
}
