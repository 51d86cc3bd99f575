/*
 * Loads the project folders from the datastore into a FolderTree. The parameterless TryLoad takes
 * a client from ClientPool, delegates to the overload that accepts a client, and gives the client
 * back in finally. That overload reads FolderType.Projects rows through FoldersDataAccess and
 * builds the tree from them. Any exception is passed to ExceptionHandler and returned as a
 * FailedResult.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Containers
{
    public class ProjectFolderTree : FolderTree
    {
        public ProjectFolderTree(IEnumerable<IFolderEntity> folderEntities)
            : base(folderEntities)
        {
        }

        public static Result TryLoad(out ProjectFolderTree projectFolderTree)
        {
            projectFolderTree = null;
            IDbClient dbClient = null;
            try
            {
                var result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    // Skipped when the pool yields no client, so that failure is what gets
                    // returned.
                    result = TryLoad(dbClient, out projectFolderTree);
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return new FailedResult(ex);
            }
            finally
            {
                // The client goes back to the pool on every path, even after an exception.
                ClientPool.ReturnClient(ref dbClient);
            }
        }

        public static Result TryLoad(IDbClient dbClient, out ProjectFolderTree projectFolderTree)
        {
            projectFolderTree = null;
            try
            {
                List<FolderEntity> data;
                Result result = FoldersDataAccess.TryGetData(dbClient, FolderType.Projects, out data);
                if (result)
                {
                    // Built only after a successful query; otherwise projectFolderTree remains
                    // null.
                    projectFolderTree = new ProjectFolderTree(data);
                    // Whatever the query returned is replaced by DataOKResult(1), independent of
                    // the folder count.
                    result = new DataOKResult(1);
                }

                return result;
            }
            catch (Exception ex)
            {
                // A null data list also ends up here, through the ArgumentNullException from
                // FolderTree.
                Result result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
                return result;
            }
        }
    }
}
