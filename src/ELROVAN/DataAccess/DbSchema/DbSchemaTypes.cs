using ELROVAN.DataAccess.DbClient;
using GalvoMex;

namespace ELROVAN.DataAccess.DbSchema
{
    /// <summary>
    /// Creates the tables of a datastore, or brings existing ones up to the current revision.
    /// </summary>
    public interface IDbSchemaCreator
    {
        Result TryCreate(IDbClient dbClient);

        Result TryCreate(IDbClient dbClient, ReportProgress progressCallBack);

        Result TryCheck(IDbClient dbClient);

        Result TryCheck(IDbClient dbClient, ReportProgress progressCallBack);
    }

    /// <summary>
    /// Sort order of an index column.
    /// </summary>
    public enum DbSortOrder
    {
        Ascending,
        Descending
    }
}
