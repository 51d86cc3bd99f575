using GalvoMex;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Creates a new database and its login on the server a client is connected to.
    /// </summary>
    public interface IDbCreator
    {
        Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties, out IConnectionSettings newConnectionSettings);

        Result TryCreateDatabase(IDbClient dbClient, CreateDbProperties createDbProperties, ReportProgress progressCallBack, out IConnectionSettings newConnectionSettings);
    }

    /// <summary>
    /// A drive of the database server and its free space.
    /// </summary>
    public class DatabaseServerDriveInfo
    {
        public string DriveRootPath { get; set; }

        public double FreeSpaceMB { get; set; }
    }
}
