/*
 * Gives static access to folder lists of one FolderType. The query runs on either a caller's
 * database client or one borrowed from the shared client pool.
 */
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;
using System;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.ObjectModel.Containers
{
    public class Folders
    {
        #region NEW One (not dependent on DatabaseManager)

        /// <summary>
        /// Get Folders by type.
        /// </summary>
        public static Result TryGetFolders(FolderType folderType, out List<FolderEntity> folders)
        {
            folders = null;

            Result result;

            IDbClient dbClient = null;

            try
            {
                // The borrowed client is handed back in finally, so it returns to the pool on
                // success, failure and exception alike.
                result = ClientPool.TryGetClient(out dbClient);

                if (result.IsSuccess)
                    result = TryGetFolders(dbClient, folderType, out folders);
            }
            catch (Exception ex)
            {
                // Exceptions become a FailedResult, and folders stays null unless the data call
                // already set it.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Get Folders by type.
        /// </summary>
        public static Result TryGetFolders(IDbClient dbClient, FolderType folderType, out List<FolderEntity> folders)
        {
            // The caller owns dbClient, and exceptions here reach the caller.
            return FoldersDataAccess.TryGetData(dbClient, folderType, out folders);
        }

        #endregion NEW One (not dependent on DatabaseManager)
    }
}
