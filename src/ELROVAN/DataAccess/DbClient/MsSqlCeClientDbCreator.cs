namespace ELROVAN.DataAccess.DbClient
{
    using GalvoMex;

    /// <summary>
    /// This class is a specialized implementation of DB Creator for MS SQL Ce Database
    /// </summary>
    class MsSqlCeClientDbCreator : DbCreator
    {
        protected override Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties, ReportProgress progressCallBack)
        {
            // a SQL Server Compact database is a file created by its engine, which is not installed with this application
            return new FailedResult("SQL Server Compact databases cannot be created: the SQL Server Compact provider is not installed with this application.");
        }
    }
}
