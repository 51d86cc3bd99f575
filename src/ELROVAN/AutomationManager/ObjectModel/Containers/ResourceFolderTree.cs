/*
 * Loads the resource folders from the datastore into a FolderTree. The parameterless TryLoad
 * obtains a pooled client, calls the overload that takes a client, and always returns the client
 * to ClientPool in finally. That overload fetches FolderType.Resources rows via FoldersDataAccess
 * and turns them into the tree. Exceptions are reported through ExceptionHandler and turned into a
 * FailedResult rather than thrown.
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
    public class ResourceFolderTree : FolderTree
    {
        public ResourceFolderTree(IEnumerable<IFolderEntity> folderEntities)
            : base(folderEntities)
        {
        }

        public static Result TryLoad(out ResourceFolderTree resourceFolderTree)
        {
            resourceFolderTree = null;
            IDbClient dbClient = null;
            try
            {
                var result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    // Called only with a client actually obtained; a pool failure is returned
                    // unchanged.
                    result = TryLoad(dbClient, out resourceFolderTree);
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
                // Executes whether the load succeeded, failed or threw.
                ClientPool.ReturnClient(ref dbClient);
            }
        }

        public static Result TryLoad(IDbClient dbClient, out ResourceFolderTree resourceFolderTree)
        {
            resourceFolderTree = null;
            try
            {
                List<FolderEntity> data;
                Result result = FoldersDataAccess.TryGetData(dbClient, FolderType.Resources, out data);
                if (result)
                {
                    // If the query fails, resourceFolderTree keeps its null value and that failure
                    // is returned.
                    resourceFolderTree = new ResourceFolderTree(data);
                    // Success is reported as DataOKResult(1) in place of the query's own result,
                    // however many folders came back.
                    result = new DataOKResult(1);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Covers a null data list too, since FolderTree's constructor throws
                // ArgumentNullException for it.
                Result result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
                return result;
            }
        }
    }
}
