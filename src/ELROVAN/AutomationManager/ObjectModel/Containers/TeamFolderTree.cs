/*
 * Builds a FolderTree from the folders of FolderType.Team. The data is read on either a caller's
 * client or one borrowed from the client pool and returned afterwards.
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
    public class TeamFolderTree : FolderTree
    {
        public TeamFolderTree(IEnumerable<IFolderEntity> folderEntities) : base(folderEntities)
        {

        }

        /// <summary>
        /// Pool-based overload; the client goes back in finally even when loading throws.
        /// </summary>
        public static Result TryLoad(out TeamFolderTree teamFolderTree)
        {
            teamFolderTree = null;
            Result result;
            IDbClient dbClient = null;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result.IsSuccess)
                    result = TryLoad(dbClient, out teamFolderTree);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        public static Result TryLoad(IDbClient dbClient, out TeamFolderTree teamFolderTree)
        {
            teamFolderTree = null;
            Result result;
            try
            {
                result = FoldersDataAccess.TryGetData(dbClient, FolderType.Team, out List<FolderEntity> folderEntities);
                if (result.IsSuccess)
                {
                    teamFolderTree = new TeamFolderTree(folderEntities);
                    // The data result is replaced by DataOKResult(1), so loading 12 team folders
                    // still reports 1 rather than the folder count.
                    result = new DataOKResult(1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are caught here too, so the out tree stays null and the caller gets a
                // FailedResult.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
    }
}
