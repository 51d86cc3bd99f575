/*
 * Keeps the automation database's tables and job data in shape: a one-time reflection pass
 * registers every DbTableAttribute found on DbTableBase-derived classes, keyed both by table name
 * and by class type. TryCheckTables borrows a pooled client, hands it to the check overload and
 * always returns it to the pool. Helpers check one table, run revision-gated data conversions and
 * report progress through a static event, using two shared counters. Other methods create history
 * tables from active table definitions and fix primary keys after a copy. They also move master
 * job, job and job stats rows between active and history tables by master job id, treating a
 * duplicate-key failure on insert as success.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables
{
    using ELROVAN.AutomationManager.DataAccess.Tables.Properties;
    using ELROVAN.AutomationManager.DataAccess.Tables.Tables;
    using System;
    using ELROVAN.AutomationManager.Enums;
    using GalvoMex;
    using GalvoMex.DataAccess;
    using GalvoMex.Reflection;
    using ELROVAN.DataAccess;
    using ELROVAN.DataAccess.DbClient;
    using static ELROVAN.DataAccess.Datastore;
    using ELROVAN.AutomationManager.DataAccess.Tables.DataConverters;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Odbc;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using DbType = ELROVAN.DataAccess.DbType;

    /// <summary>
    /// This is a very specific table manager for creating and updating the database tables.
    /// The tables are harvested from the classes derived from DbTableBase that are marked with DbTableAttribute.
    /// </summary>
    public static partial class DbTableManager
    {
        /// <summary>
        /// Revision level this code expects of the datastore; it is exposed to callers only through
        /// RequiredDatastoreRevisionLevel.
        /// </summary>
        const int REQUIRED_DATABASE_LEVEL = 70;
        /// <summary>
        /// Raised by SetProgress with a null sender, because the manager is static and has no
        /// instance to pass.
        /// </summary>
        public static event EventHandler<DbProgressEventArgs> CheckTablesProgress;
        /// <summary>
        /// Shared progress counters: SetProgress turns current/total into a percentage, and
        /// TryUpdateData advances the current count. Nothing shown here resets them, so whoever
        /// starts a check run must set both.
        /// </summary>
        private static int _checkTablesCurrentItemNr = 0;
        private static int _checkTablesTotalItemsCount = 0;
        /// <summary>
        /// Guards the one-time fill of the two lookup dictionaries below, which after Initialize
        /// hold the same attribute objects under two different keys.
        /// </summary>
        private static readonly object _initializationLock = new object();
        private static bool _isInitialized = false;
        private static readonly Dictionary<string, Tables.DbTableAttribute> _tableNameMappings = new Dictionary<string, Tables.DbTableAttribute>();
        private static readonly Dictionary<Type, Tables.DbTableAttribute> _classTypeMappings = new Dictionary<Type, Tables.DbTableAttribute>();

        public static int RequiredDatastoreRevisionLevel
        {
            get
            {
                return REQUIRED_DATABASE_LEVEL;
            }
        }

        /// <summary>
        /// Calling Initialize first means the count is correct even when this is the first member
        /// touched; it counts registered class types, one per attribute.
        /// </summary>
        public static int TableCount
        {
            get
            {
                Initialize();
                return _classTypeMappings.Count;
            }
        }

        /// <summary>
        /// Double-checked initialization: the unlocked test skips the lock on every call after the
        /// first, and the second test inside the lock stops a thread that waited on the lock from
        /// registering the tables again.
        /// </summary>
        private static void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            lock (_initializationLock)
            {
                if (_isInitialized)
                {
                    return;
                }

                string tableName;
                Type technicalClassType;

                foreach (var item in ReflectionHelper.GetELROVANAttributes<Tables.DbTableAttribute>(typeof(Tables.DbTableBase)))
                {
                    tableName = item.TableName;
                    technicalClassType = item.TechnicalClassType;

                    // Table names must be unique across all attributed classes; a repeat aborts
                    // initialization and _isInitialized stays false. A repeated class type would
                    // likewise make Dictionary.Add throw an ArgumentException on the next line.
                    if (_tableNameMappings.ContainsKey(tableName))
                    {
                        throw new Exception("duplicated table name in " + typeof(DbTableManager).FullName);
                    }

                    _tableNameMappings.Add(tableName, item);
                    _classTypeMappings.Add(technicalClassType, item);
                }

                // Set only after both dictionaries are fully filled, so an early-returning caller
                // never sees a partial registry in the normal path.
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Maps a table class to its registered table name; an unregistered type yields null rather
        /// than an exception, so callers must check for null.
        /// </summary>
        internal static string LookupTableNameFromType(Type dbTableType)
        {
            string tableName = null;

            Initialize();

            if (_classTypeMappings.TryGetValue(dbTableType, out Tables.DbTableAttribute theFirstAttribute))
            {
                tableName = theFirstAttribute.TableName;
            }

            return tableName;
        }

        /// <summary>
        /// Builds a progress event only when someone is subscribed, so the percentage arithmetic is
        /// skipped entirely otherwise.
        /// </summary>
        private static void SetProgress(DbProgressSeverity severity, string info)
        {
            if (CheckTablesProgress != null)
            {
                DbProgressEventArgs eA;
                int progress = 0;
                try
                {
                    // Integer percentage of items done. For example, with 3 of 12 items done, 300
                    // / 12 gives 25. When the total is still 0, the DivideByZeroException is
                    // caught and logged, and progress stays 0.
                    progress = (_checkTablesCurrentItemNr * 100) / _checkTablesTotalItemsCount;
                }
                catch (Exception e)
                {
                    ELROVANDiagnostics.TraceError("Database update failed with: {0}", e.Message);
                }
                // Clamp to 0..100 so counters that overrun the total, or negative values, never
                // produce an out-of-range percentage.
                progress = Math.Max(progress, 0);
                progress = Math.Min(progress, 100);
                eA = new DbProgressEventArgs(severity, info, progress);
                CheckTablesProgress(null, eA);
            }
        }

        /// <summary>
        /// Entry point that needs no client: the pooled client is always handed back in finally,
        /// even when TryGetClient failed and dbClient may still be null.
        /// </summary>
        public static Result TryCheckTables()
        {
            Result elrovan;

            IDbClient dbClient = null;

            try
            {
                elrovan = ClientPool.TryGetClient(out dbClient);

                if (elrovan)
                {
                    elrovan = TryCheckTables(dbClient);
                }
            }
            catch (Exception e)
            {
                // Any exception becomes a FailedResult after being passed to the global handler,
                // so callers only ever see a Result.
                elrovan = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return elrovan;
        }

        /// <summary>
        /// Relays a table's own progress message into the manager's event, so the percentage is
        /// recomputed from the manager's counters rather than the table's.
        /// </summary>
        private static void DbTableBaseCheckTablesProgress(object sender, DbProgressEventArgs e)
        {
            SetProgress(e.Severity, e.Info);
        }

        /// <summary>
        /// Decides per table between altering and creating: an existing table is upgraded from
        /// currentDbLevel, a missing one is created with an empty name argument. A failed existence
        /// check is returned unchanged and nothing is created.
        /// </summary>
        private static Result TryCheckTable(IDbClient dbClient, Tables.DbTableBase dbTable, int currentDbLevel)
        {
            Result elrovan = dbTable.TryExists(dbClient, out bool blnExists);

            if (elrovan)
            {
                if (blnExists)
                {
                    elrovan = dbTable.TryUpdateTable(dbClient, currentDbLevel);
                }
                else
                {
                    elrovan = dbTable.TryCreateTable(dbClient, "");
                }
            }

            return elrovan;
        }

        /// <summary>
        /// Number of progress items TryUpdateData accounts for; it matches the two counter
        /// increments in that method.
        /// </summary>
        private static int UpdateDataItemsCount => 2;

        /// <summary>
        /// Runs data conversions gated by the stored revision level, then always ensures the
        /// encryption key setting. For example, at level 49 the custom-property conversion is
        /// skipped but the team member conversion and trigger still run; at level 50 or above only
        /// the encryption key step runs.
        /// </summary>
        private static Result TryUpdateData(IDbClient dbClient, int currentDbLevel)
        {
            Result elrovan = Result.OKResult;
            // Counted whether or not the conversion below runs, so the percentage advances by the
            // same amount at every revision level.
            _checkTablesCurrentItemNr++;

            if (currentDbLevel < 48)
            {
                SetProgress(DbProgressSeverity.Info, Properties.Resources.ConvertingCustomPropertiesToGlobalVariables);

                // convert custom props to global vars fist
                elrovan = VariablesConverter.TryConvert(dbClient);
                // Any failed conversion stops the remaining steps, including the encryption key
                // step, and is returned as is.
                if (!elrovan) return elrovan;
            }
            _checkTablesCurrentItemNr++;

            if (currentDbLevel < 50)
            {
                SetProgress(DbProgressSeverity.Info, Properties.Resources.CheckingExplicitTeamMembers);

                // create legacy team members before stepping over to explicit team members
                elrovan = ExplicitTeamMembersConverter.TryConvert(dbClient);
                if (!elrovan) return elrovan;

                elrovan = Settings.TryCreateTriggerIfNotExists(dbClient, SettingType.TEAMRULESCHANGEGUID);
                if (!elrovan) return elrovan;
            }

            // Not gated by level; the method's final result is whatever this step returns once
            // both gated steps have passed.
            elrovan = Settings.TryCreateEncryptionKeyIfNotExists(dbClient);

            return elrovan;
        }

        /// <summary>
        /// Creates the three history tables by reusing the active tables' class definitions under
        /// the history table names. It stops at the first failure, so a failure leaves any later
        /// history table uncreated.
        /// </summary>
        public static Result CreateTableFromExistingTableDefinition(IDbClient dbClient)
        {
            Result elrovan;

            string tableName = Settings.MASTERJOBHISTORY;
            MasterJob masterJobTable = new MasterJob();
            elrovan = masterJobTable.TryCreateTable(dbClient, tableName);
            if (!elrovan) return elrovan;
            tableName = Settings.JOBSHISTORY;
            Jobs jobsTable = new Jobs();
            elrovan = jobsTable.TryCreateTable(dbClient, tableName);
            if (!elrovan) return elrovan;
            tableName = Settings.JOBSTATSHISTORY;
            JobStats jobStatsTable = new JobStats();
            elrovan = jobStatsTable.TryCreateTable(dbClient, tableName);

            return elrovan;
        }

        /// <summary>
        /// Reads a table's primary key name using the SQL text from resources, with the table name
        /// bound as a parameter. pkName stays empty when the query returns no row.
        /// </summary>
        public static Result TryGetPrimaryKeyFromTable(string tableName, out string pkName, IDbClient dbClient)
        {
            Result elrovan = Result.OKResult;
            IDataReader reader = null;
            pkName = "";
            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    // Formatting with an empty argument array only unescapes braces, so the
                    // resource text must contain no numbered placeholders or a FormatException is
                    // thrown and caught below.
                    string query = string.Format(Properties.Resources.SQLPrimaryKey, new object[] { });
                    cmd.AddParameterWithValue(Properties.Resources.ParamTableName, tableName);
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = query;
                    elrovan = dbClient.TryExecuteReader(cmd, out reader, true);
                    if (elrovan)
                    {
                        if (reader.Read())
                        {
                            // Only the first column of the first row is used; any further rows are
                            // ignored.
                            pkName = reader.GetString(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                elrovan = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            return elrovan;
        }

        /// <summary>
        /// After a table copy, renames the table's primary key column to "&lt;table&gt;_id" (on
        /// MySQL it drops the "&lt;table&gt;_id_index" index instead), then recreates the id
        /// trigger. Only the three active job tables are handled; any other name yields a
        /// FailedResult and nothing runs.
        /// </summary>
        public static Result TryRenamePrimaryKeyAfterTableCopy(string tableName, IDbClient dbClient)
        {
            Result elrovan = Result.OKResult;
            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    string command;
                    string primaryKeyName = string.Empty;
                    string columnName;
                    string pkColumns;

                    // The input is lowercased before matching, so these labels only match if the
                    // Settings constants are themselves lowercase.
                    switch (tableName.ToLower())
                    {
                        case Settings.JOB:
                            Jobs jTable = new Jobs();
                            // On SQL Server the real key name is read from the database; if that
                            // lookup fails, the class's declared name is used instead. A
                            // successful lookup that finds no row leaves the name empty, and the
                            // rename is skipped.
                            if (dbClient.Type == DbType.MSSQL)
                            {
                                primaryKeyName = "";
                                elrovan = TryGetPrimaryKeyFromTable(tableName, out primaryKeyName, dbClient);
                                if (!elrovan)
                                {
                                    primaryKeyName = jTable.PrimaryKeyName;
                                }
                            }
                            else
                            {
                                primaryKeyName = jTable.PrimaryKeyName;
                            }
                            break;
                        case Settings.JOBSTATS:
                            JobStats table = new JobStats();

                            if (dbClient.Type == DbType.MSSQL)
                            {
                                primaryKeyName = "";
                                elrovan = TryGetPrimaryKeyFromTable(tableName, out primaryKeyName, dbClient);
                                if (!elrovan)
                                {
                                    primaryKeyName = table.PrimaryKeyName;
                                }
                            }
                            else
                            {
                                primaryKeyName = table.PrimaryKeyName;
                            }
                            break;
                        case Settings.MASTERJOB:
                            MasterJob tableMJ = new MasterJob();
                            if (dbClient.Type == DbType.MSSQL)
                            {
                                primaryKeyName = "";
                                elrovan = TryGetPrimaryKeyFromTable(tableName, out primaryKeyName, dbClient);
                                if (!elrovan)
                                {
                                    primaryKeyName = tableMJ.PrimaryKeyName;
                                }
                            }
                            else
                            {
                                primaryKeyName = tableMJ.PrimaryKeyName;
                            }
                            break;
                        default:
                            elrovan = new FailedResult("unknown table name during primary key update");
                            break;
                    }
                    // An empty key name means nothing to rename. This covers both the
                    // unknown-table case and a lookup that found no key, and the result then stays
                    // as set above.
                    if (!string.IsNullOrEmpty(primaryKeyName))
                    {
                        switch (dbClient.Type)
                        {
                            case DbType.MYSQL:
                                // For a table named "tbl" this yields "DROP INDEX tbl_id_index ON
                                // tbl"; the key name itself is not used on MySQL.
                                command = string.Format("DROP INDEX {0}_id_index ON {0}", tableName);
                                break;
                            case DbType.ORACLE:
                                command = string.Format("ALTER TABLE {0} RENAME COLUMN {1} TO {0}_id;", tableName, primaryKeyName);
                                break;
                            default:
                                // Every type other than MySQL and Oracle gets the SQL Server
                                // sp_rename form. For example, table "tbl" with key "pk" gives
                                // "sp_rename 'tbl.pk', 'tbl_id', 'COLUMN';".
                                command = string.Format("sp_rename '{0}.{1}', '{0}_id', 'COLUMN';", tableName, primaryKeyName);
                                break;
                        }

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = command;
                        // The trigger is rebuilt only if the rename succeeded; otherwise the
                        // rename failure is returned.
                        elrovan = dbClient.TryExecute(cmd, true);

                        //recreate trigger, if it exists
                        if (elrovan)
                        {
                            // The trigger uses the matching history class's key name and key
                            // columns, not the active class's.
                            columnName = string.Empty;
                            pkColumns = string.Empty;
                            switch (tableName.ToLower())
                            {
                                case Settings.JOB:
                                    JobsHistory jobsHistory = new JobsHistory();
                                    columnName = jobsHistory.PrimaryKeyName;
                                    pkColumns = jobsHistory.PrimaryKeyColumns;
                                    break;
                                case Settings.JOBSTATS:
                                    JobStatsHistory jobStatsHistory = new JobStatsHistory();
                                    columnName = jobStatsHistory.PrimaryKeyName;
                                    pkColumns = jobStatsHistory.PrimaryKeyColumns;
                                    break;
                                case Settings.MASTERJOB:
                                    MasterJobHistory masterJobHistory = new MasterJobHistory();
                                    columnName = masterJobHistory.PrimaryKeyName;
                                    pkColumns = masterJobHistory.PrimaryKeyColumns;
                                    break;
                                default:
                                    elrovan = new FailedResult("unknown table name during primary key update");
                                    break;
                            }
                            if (!string.IsNullOrEmpty(columnName))
                            {
                                // With table "tbl", key column "k" and key columns "c", the
                                // trigger copies c into k on any inserted or updated row where
                                // they differ, matching rows by tbl_id. The text is then rewritten
                                // for the current database type before it runs.
                                command = string.Format("DROP TRIGGER {0}_id_trigger;CREATE TRIGGER {0}_id_trigger AFTER INSERT OR UPDATE ON {0} FOR EACH ROW WHEN (new.{1} <> new.{2}) BEGIN UPDATE {0} SET {1} = new.{2} where {3} = new.{3}; END; /", tableName, columnName, pkColumns, tableName + "_id");
                                command = DatabaseTableHelper.MapCommandText(dbClient.Type, command);
                                cmd.CommandType = CommandType.Text;
                                cmd.CommandText = command;
                                elrovan = dbClient.TryExecute(cmd, true);
                            }
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                elrovan = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return elrovan;
        }

        /// <summary>
        /// Copies every row for one master job from sourceTable to destTable, then deletes them
        /// from the source. The source rows are removed only if the copy succeeded. A null client
        /// throws before the try, so the ArgumentNullException reaches the caller instead of
        /// becoming a FailedResult.
        /// </summary>
        public static Result TryMoveDataByMasterJobId(IDbClient dbClient, string sourceTable, string destTable, string columns, Guid masterjobId)
        {
            Result elrovan = default(Result);

            if (dbClient == null)
            {
                throw new ArgumentNullException(Properties.Resources.ErrDbClient);
            }
            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    // For dest "h", columns "a,b" and source "s", this gives "INSERT INTO h (a,b)
                    // SELECT a,b FROM s WHERE masterjob_id = @masterjob_id". Only the id is a
                    // bound parameter; table and column names are inserted as text.
                    string command = string.Format("INSERT INTO {0} ({1}) SELECT {1} FROM {2} WHERE {3} = {4}masterjob_id", destTable, columns, sourceTable, "masterjob_id", "@");
                    cmd.CommandType = CommandType.Text;
                    cmd.AddParameterWithValue("masterjob_id", masterjobId);
                    cmd.CommandText = command;
                    elrovan = dbClient.TryExecute(cmd, false);
                    if (elrovan.IsOk)
                    {
                        command = string.Format("DELETE FROM {0} WHERE masterjob_id = {1}masterjob_id", sourceTable, "@");
                        cmd.CommandType = CommandType.Text;
                        // The parameters are cleared before re-adding, so the delete carries
                        // exactly one @masterjob_id parameter.
                        cmd.Parameters.Clear();
                        cmd.AddParameterWithValue("masterjob_id", masterjobId);
                        cmd.CommandText = command;
                        elrovan = dbClient.TryExecute(cmd, true);
                    }
                    else if (duplicateKeyViolationException(dbClient.Type, ((FailedResult)elrovan).Exception, destTable))
                    {
                        // duplicate key is ok
                        // we are probably restoring because of network problems, this is not our fault
                        // so, proceed as if everything is ok ;)
                        // caller will decide what to do
                        elrovan = new DataOKResult(0);
                    }
                    else
                        throw ((FailedResult)elrovan).Exception;
                }
            }
            catch (Exception exc)
            {
                elrovan = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            return elrovan;
        }

        /// <summary>
        /// Same copy-then-delete move as TryMoveDataByMasterJobId, except that the SELECT list is
        /// rewritten so the history row gets a finished state. The INSERT list keeps the original
        /// columns.
        /// </summary>
        public static Result TryMoveMasterJobFromActiveToHistoryAndFinish(IDbClient dbClient, string sourceTable, string destTable, string columns, Guid masterjobId, JobStatusType finishStatus, bool setStartDateTime)
        {
            Result elrovan = null;
            string destColumns = columns;

            if (dbClient == null)
            {
                throw new ArgumentNullException(Properties.Resources.ErrDbClient);
            }
            try
            {
                // The INSERT names columns while the SELECT uses destColumns, so each rewritten
                // entry must stay at the same position as its column. Status is written as the
                // integer value of finishStatus, and finishDateTime as null.
                destColumns = ReplaceCaseInsensitive(destColumns, "finishDateTime", "null");
                destColumns = ReplaceCaseInsensitive(destColumns, "status", ((int)finishStatus).ToString());
                // When setStartDateTime is true, startDateTime is also selected as null.
                if (setStartDateTime)
                {
                    destColumns = ReplaceCaseInsensitive(destColumns, "startDateTime", "null");
                }

                using (var cmd = dbClient.GetCommand())
                {
                    string command = string.Format("INSERT INTO {0} ({1}) SELECT {2} FROM {3} WHERE {4} = {5}masterjob_id", destTable, columns, destColumns, sourceTable, "masterjob_id", "@");
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = command;
                    cmd.AddParameterWithValue("masterjob_id", masterjobId);
                    elrovan = dbClient.TryExecute(cmd, false);
                    if (elrovan.IsOk)
                    {
                        command = string.Format("DELETE FROM {0} WHERE masterjob_id = {1}masterjob_id", sourceTable, "@");
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = command;
                        cmd.Parameters.Clear();
                        cmd.AddParameterWithValue("masterjob_id", masterjobId);
                        elrovan = dbClient.TryExecute(cmd, true);
                    }
                    else if (duplicateKeyViolationException(dbClient.Type, ((FailedResult)elrovan).Exception, destTable))
                    {
                        // duplicate key is ok
                        // we are probably restoring because of network problems, this is not our fault
                        // so, proceed as if everything is ok ;)
                        // caller will decide what to do
                        elrovan = new DataOKResult(0);
                    }
                    else
                        throw ((FailedResult)elrovan).Exception;
                }
            }
            catch (Exception exc)
            {
                elrovan = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            return elrovan;
        }

        /// <summary>
        /// Restores a master job row from history to active using the class's history column list;
        /// exceptions from the move, including a null client, end up as a FailedResult here.
        /// </summary>
        public static Result TryMoveMasterJobFromHistoryToActiveByMasterJobId(IDbClient dbClient, Guid masterjobId)
        {
            Result elrovan;
            try
            {
                MasterJob table = new MasterJob();
                elrovan = TryMoveDataByMasterJobId(dbClient, Settings.MASTERJOBHISTORY, Settings.MASTERJOB, table.HistoryColumns, masterjobId);
            }
            catch (Exception exc)
            {
                elrovan = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return elrovan;
        }

        /// <summary>
        /// Restores the job rows of one master job from history to the active jobs table.
        /// </summary>
        public static Result TryMoveJobsFromHistoryToActiveByMasterJobId(IDbClient dbClient, Guid masterjobId)
        {
            Result elrovan;
            try
            {
                Jobs table = new Jobs();
                elrovan = TryMoveDataByMasterJobId(dbClient, Settings.JOBSHISTORY, Settings.JOB, table.HistoryColumns, masterjobId);
            }
            catch (Exception exc)
            {
                elrovan = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return elrovan;
        }

        /// <summary>
        /// Restores the job stats rows of one master job from history to the active stats table.
        /// </summary>
        public static Result TryMoveJobStatsFromHistoryToActiveByMasterJobId(IDbClient dbClient, Guid masterjobId)
        {
            Result elrovan;
            try
            {
                JobStats table = new JobStats();
                elrovan = TryMoveDataByMasterJobId(dbClient, Settings.JOBSTATSHISTORY, Settings.JOBSTATS, table.HistoryColumns, masterjobId);
            }
            catch (Exception exc)
            {
                elrovan = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return elrovan;
        }

        /// <summary>
        /// Moves only the master job row to history; the job and stats rows for that id are left
        /// where they are.
        /// </summary>
        public static Result TryMoveRunBookMasterJobToHistory(IDbClient dbClient, Guid runbookMasterjobId)
        {
            Result elrovan;
            try
            {
                MasterJob table = new MasterJob();
                elrovan = TryMoveDataByMasterJobId(dbClient, Settings.MASTERJOB, Settings.MASTERJOBHISTORY, table.HistoryColumns, runbookMasterjobId);
            }
            catch (Exception exc)
            {
                elrovan = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return elrovan;
        }

        /// <summary>
        /// Moves stats, then jobs, then the master job to history, and each step runs only if the
        /// previous one succeeded. A duplicate key at any step counts as success, so the next step
        /// still runs.
        /// </summary>
        public static Result TryMoveMasterJobToHistory(IDbClient dbClient, Guid masterjobId)
        {
            Result elrovan = default(Result);
            try
            {
                MasterJob mjTable = new MasterJob();
                Jobs jTable = default(Jobs);
                JobStats table = default(JobStats);

                jTable = new Jobs();
                table = new JobStats();

                // move job stats data first, because child table have foreign keys to parent tables, delete guarantees same order
                elrovan = TryMoveDataByMasterJobId(dbClient, Settings.JOBSTATS, Settings.JOBSTATSHISTORY, table.HistoryColumns, masterjobId);

                if (elrovan)
                {
                    elrovan = TryMoveDataByMasterJobId(dbClient, Settings.JOB, Settings.JOBSHISTORY, jTable.HistoryColumns, masterjobId);
                }

                if (elrovan)
                {
                    elrovan = TryMoveDataByMasterJobId(dbClient, Settings.MASTERJOB, Settings.MASTERJOBHISTORY, mjTable.HistoryColumns, masterjobId);
                }
            }
            catch (Exception exc)
            {
                elrovan = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            return elrovan;
        }

        /// <summary>
        /// Decides whether a failed insert was a duplicate key violation by inspecting
        /// provider-specific error codes. Any exception while inspecting, including a null or
        /// unexpected exception type, gives false. A warning naming the table is traced whenever
        /// the answer is false.
        /// </summary>
        private static bool duplicateKeyViolationException(DbType dbType, Exception exception, string table)
        {
            bool result = false;

            try
            {
                switch (dbType)
                {
                    // MySQL failures may arrive either from MySqlConnector or through ODBC, so
                    // both types are checked. Each must report native code 1062 together with
                    // SQLSTATE 23000.
                    case DbType.MYSQL:
                        MySqlConnector.MySqlException mySqlException = exception as MySqlConnector.MySqlException;
                        if (mySqlException != null && mySqlException.Number == 1062 && mySqlException.SqlState == "23000")
                        {
                            result = true;
                        }
                        OdbcException theOdbcException = exception as OdbcException;
                        if (theOdbcException != null)
                        {
                            foreach (OdbcError error in theOdbcException.Errors)
                            {
                                if ((error.NativeError == 1062) && (error.SQLState == "23000"))
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                        break;

                    // For Oracle over OLE DB, any error in the collection with SQLSTATE 23000
                    // counts.
                    case DbType.ORACLE:
                        OleDbException oleDbEx = exception as OleDbException;
                        if (oleDbEx != null)
                        {
                            foreach (OleDbError error in oleDbEx.Errors)
                            {
                                if (error.SQLState == "23000")
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                        break;
                    // For DB2, any error in the collection must carry SQLSTATE 23505.
                    case DbType.DB2:
                        OleDbException oleDbEx1 = exception as OleDbException;
                        if (oleDbEx1 != null)
                        {
                            foreach (OleDbError error in oleDbEx1.Errors)
                            {
                                if (error.SQLState == "23505")
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                        break;
                    // All remaining database types are read as SqlClient exceptions, and the check
                    // looks for error number 2627 in the error collection.
                    default:
                        SqlException sqlEx = exception as SqlException;
                        if (sqlEx != null)
                        {
                            foreach (SqlError error in sqlEx.Errors)
                            {
                                if (error.Number == 2627)
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                        break;
                }
            }
            catch
            {
                result = false;
            }
            if (!result)
            {
                ELROVANDiagnostics.TraceWarning("The SQL exception appears not to be caused by a duplicated key error. Table: {0}", table);
            }

            return result;
        }
    }
}
