namespace ELROVAN.AutomationManager.DataAccess.Common
{
    /// <summary>
    /// SQL statements shared by the data access classes.
    /// </summary>
    public static class StoreProcedures
    {
        public const string TRUSTS_RECORD_COUNT = "SELECT COUNT(*) AS " + StoreProcedureParameters.TRUST_RECORD_COUNT + " FROM tblTrusts";
    }

    /// <summary>
    /// Column and parameter names of <see cref="StoreProcedures"/>.
    /// </summary>
    public static class StoreProcedureParameters
    {
        public const string TRUST_RECORD_COUNT = "TrustsRecordCount";
    }
}
