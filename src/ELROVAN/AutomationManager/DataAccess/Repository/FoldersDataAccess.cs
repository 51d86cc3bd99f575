/*
 * Reads folder rows from the prefixed Folder table through an IDbClient and reports outcomes as
 * Result objects instead of letting exceptions escape. TryGetData returns every folder of one type
 * as FolderEntity objects, sorted by lowercased name. The parent lookup has two overloads: one
 * borrows a client from ClientPool, calls the other, and hands the client back in its finally
 * block; the other runs the query on a caller-supplied client. Each method closes its reader in
 * finally, so the reader is released even when reading throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Repository
{
    public static class FoldersDataAccess
    {
        public static Result TryGetData(IDbClient dbClient, FolderType folderType, out List<FolderEntity> folders)
        {
            Result result;
            IDataReader reader = null;
            List<FolderEntity> foldersToReturn = null;
            // The out list stays null unless the query succeeds, so callers must check the result
            // before using folders.
            folders = foldersToReturn;

            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT FolderId, FolderType, Name, ParentId\r\n                     FROM $PREFIX$Folder\r\n                     WHERE FolderType = @folderType\r\n                     Order BY LOWER(Name) ASC";

                    // The enum is bound as its integer value for the comparison against the
                    // FolderType column.
                    cmd.AddParameterWithValue("folderType", (int)folderType);

                    result = dbClient.TryExecuteReader(cmd, out reader, true);

                    if (result)
                    {
                        folders = new List<FolderEntity>();

                        while (reader.Read())
                        {
                            var folder = new FolderEntity(reader.GetGuid("FolderId"),
                                reader.GetString("Name"), reader.GetGuid("ParentId"));

                            folders.Add(folder);
                        }

                        reader.Close();

                        // The execution result is replaced by a DataOKResult carrying the row
                        // count, which is 0 when no folder of this type exists.
                        result = new DataOKResult(folders.Count);
                    }
                }
            }
            catch (Exception e)
            {
                // If reading throws part-way, folders may already hold a partly filled list even
                // though the result is a failure.
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Runs on every path, including when TryExecuteReader failed and reader may still
                // be null.
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        public static Result TryGetParentFolderId(Guid folderId, out Guid parentFolderId)
        {
            Guid parentFolderIdToReturn = Guid.Empty;
            parentFolderId = parentFolderIdToReturn;

            Result result;
            IDbClient client = null;

            try
            {
                // If no client can be obtained, the pool's result is returned as is and the query
                // never runs.
                result = ClientPool.TryGetClient(out client);

                if (result)
                {
                    result = TryGetParentFolderId(client, folderId, out parentFolderId);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                result = new FailedResult(e);
            }
            finally
            {
                // Runs on every path, including when no client was obtained and client is still
                // null.
                ClientPool.ReturnClient(ref client);
            }

            return result;
        }

        public static Result TryGetParentFolderId(IDbClient dbClient, Guid folderId, out Guid parentFolderId)
        {
            // Unlike query failures, a null client throws rather than producing a FailedResult.
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            parentFolderId = Guid.Empty;
            IDataReader reader = null;
            Result result;

            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT ParentId \r\n                     FROM $PREFIX$Folder\r\n                     WHERE FolderId = @FolderID";

                    cmd.AddParameterWithValue("FolderID", folderId);

                    result = dbClient.TryExecuteReader(cmd, out reader, true);

                    if (result)
                    {
                        // Only the first row is used. When no folder matches, parentFolderId stays
                        // Guid.Empty and result keeps the value from TryExecuteReader instead of
                        // DataOKResult(1).
                        if (reader.Read())
                        {
                            parentFolderId = reader.GetGuid("ParentId");
                            result = new DataOKResult(1);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                result = new FailedResult(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }
    }
}
