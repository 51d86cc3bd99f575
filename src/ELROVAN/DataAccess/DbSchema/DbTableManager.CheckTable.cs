/*
 * Brings one table up to the current schema. If the table is missing it is created; otherwise the
 * revisions and indexes whose level is above the datastore's current level are applied. Progress
 * is reported at the start, before the create or update, and with the final result. The shared
 * progress counter is advanced once per table, whether the step succeeded or failed.
 */
using System.Data;
using System.Linq;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.DbSchema.Actions;
using ELROVAN.DataAccess.Properties;
using GalvoMex;

namespace ELROVAN.DataAccess.DbSchema
{
    public abstract partial class DbTableManager<TTableAttribute>
    {
        /// <summary>
        /// Creates the table when it does not exist; otherwise applies the revisions and creates the indexes newer
        /// than <paramref name="currentDbLevel"/>.
        /// </summary>
        private Result TryCheckTable(IDbClient dbClient, DbTableDefinition dbTable, int currentDbLevel, out bool isNewTable,
            ReportProgress progressCallBack)
        {
            // Set to true only when this call created the table successfully.
            isNewTable = false;

            var progressInfo = new DbProgessInfo(string.Format(Resources.CheckingTable, dbTable.TableName));
            FireProgress(progressCallBack, progressInfo);

            bool exists;
            Result result = dbTable.TryExists(dbClient, out exists);
            // If the existence check fails, its failed result goes straight to the final progress
            // report and is returned.
            if (result)
            {
                if (!exists)
                {
                    progressInfo.Description = string.Format(Resources.CreatingTable, dbTable.TableName);
                    FireProgress(progressCallBack, progressInfo);
                    result = dbTable.TryCreateTable(dbClient);
                    if (!result)
                    {
                        // Wraps the error so that it names the table.
                        result = new FailedResult(Resources.ErrorCreatingTable, dbTable.TableName, result.Error);
                    }
                    // Result converts to bool here, so a failed creation leaves the flag false.
                    isNewTable = result;
                }
                else
                {
                    progressInfo.Description = string.Format(Resources.UpdatingTableDefinition, dbTable.TableName);
                    FireProgress(progressCallBack, progressInfo);
                    result = TryUpdateTable(dbClient, dbTable, currentDbLevel);
                }
            }

            // Runs on both success and failure, so the progress count matches the number of tables
            // checked.
            IncreaseProgress();
            progressInfo.Result = result;
            FireProgress(progressCallBack, progressInfo);
            return result;
        }

        /// <summary>
        /// Revisions run before indexes, so indexes are created against the revised table. The
        /// first failure stops the update and is returned. With no revisions and no pending
        /// indexes, the OK result is returned.
        /// </summary>
        private static Result TryUpdateTable(IDbClient dbClient, DbTableDefinition dbTable, int currentDbLevel)
        {
            Result result = Result.OKResult;

            // A null list counts as empty. With current level 3, revisions of level 4 and 5 run
            // and level 3 is skipped. They run in the order the list gives them.
            foreach (DbTableRevision revision in (dbTable.GetTableRevisions ?? Enumerable.Empty<DbTableRevision>()).Where(r => r.DbLevel > currentDbLevel))
            {
                result = revision.TryExecute(dbClient);
                if (!result)
                {
                    return result;
                }
            }

            foreach (DbIndexDefinition indexDef in (dbTable.Indexes ?? Enumerable.Empty<DbIndexDefinition>()).Where(i => i.DbLevel > currentDbLevel))
            {
                bool indexExists;
                result = dbClient.TryIndexExists(indexDef.TableName, indexDef.Name, out indexExists);
                if (!result)
                {
                    return new FailedResult(Resources.ErrorCheckingTableIndexExists, indexDef.Name, indexDef.TableName, result.Error);
                }

                string sql = indexDef.GetDefinitionSql(dbClient.Type);
                // Indexes that already exist are skipped, so a rerun after a partial failure does
                // not try to create them again. An empty definition for the vendor is skipped too.
                if (indexExists || string.IsNullOrEmpty(sql))
                {
                    continue;
                }

                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandText = sql;
                    result = dbClient.TryExecute(dbCommand, true);
                }
                if (!result)
                {
                    return new FailedResult(Resources.ErrorCreatingTableIndex, indexDef.Name, indexDef.TableName, result.Error);
                }
            }

            return result;
        }
    }
}
