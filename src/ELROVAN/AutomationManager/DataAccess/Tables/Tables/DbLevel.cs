/*
 * Holds the dbinfo table, a single DbLevel int column, and writes the current revision level into
 * it. TrySetCurrentDbLevel updates the existing value and falls back to inserting a row when the
 * update reports no affected rows. Progress messages are emitted through SetProgress before and on
 * failure.
 */
using System;
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.AutomationManager.DataAccess.Tables.Properties;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using ELROVAN.DataAccess.Executors;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("dbinfo")]
    class DbLevel : DbTableBase
    {
        protected override DbCreateTable CreateTableSql
        {
            get { return new DbCreateTable(TableName, "DbLevel int"); }
        }
        internal static Result TrySetCurrentDbLevel(IDbClient dbClient, int dbLevel)
        {
            Result result = default(Result);
            SetProgress(DbProgressSeverity.Info, global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.UpdatingDatastoreRevisionLevel);
            using (var updateCommand = dbClient.GetCommand())
            {
                // With no WHERE clause, the update overwrites dblevel in every row, so the table
                // acts as a single stored value.
                updateCommand.CommandText = "update dbinfo set dblevel=@dbLevel";
                updateCommand.AddParameterWithValue("@dbLevel", dbLevel);
                result = dbClient.TryExecute(updateCommand, true);
                if (!result)
                {
                    SetProgress(DbProgressSeverity.Error, string.Format(
                        global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.ErrorUpdatingDatastoreRevisionLevel, result.Error));
                }
            }
            // This runs whenever the update result reports no affected rows, as on a freshly
            // created, empty dbinfo. For example, a first call with 12 matches nothing and inserts
            // a row holding 12.
            if (!result.HasRecordsAffected)
            {
                using (var insertCommand = dbClient.GetCommand())
                {
                    insertCommand.CommandText = "insert into dbinfo(dblevel) values(@dbLevel)";
                    insertCommand.AddParameterWithValue("@rowUuid", Guid.NewGuid());
                    insertCommand.AddParameterWithValue("@dbLevel", dbLevel);
                    // The returned Result is from the last command that ran: the insert when it
                    // was attempted, otherwise the update.
                    result = dbClient.TryExecute(insertCommand, true);
                    if (!result)
                    {
                        SetProgress(DbProgressSeverity.Error, string.Format(
                            global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.ErrorUpdatingDatastoreRevisionLevel, result.Error));
                    }
                }
            }
            return result;
        }
    }
}
