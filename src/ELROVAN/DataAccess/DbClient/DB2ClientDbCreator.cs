namespace ELROVAN.DataAccess.DbClient
{
    using GalvoMex;

    /// <summary>
    /// This class is a specialized implementation of DB Creator for DB2 Database
    /// </summary>
    class DB2ClientDbCreator : DbCreator
    {
        protected override Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties, ReportProgress progressCallBack)
        {
            return Result.OKResult;
        }
    }
}
