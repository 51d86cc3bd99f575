/*
 * Keeps the datastore tables at the required revision level and moves a finished master job into
 * the history tables. TryCheckTables attaches a handler to the static DbTableBase.Progress event
 * and resets the _checkTablesCurrentItemNr and _checkTablesTotalItemsCount counters that handler
 * shares. It then checks each mapped table, converts older data and stores the new level.
 * TryMoveMasterJobToHistory stops at the first step that fails.
 */
using System;
using System.Text.RegularExpressions;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;

namespace ELROVAN.AutomationManager.DataAccess.Tables
{
    public static partial class DbTableManager
    {
        /// <summary>
        /// Creates the missing tables, updates the existing ones to the required revision level, converts the data of
        /// older levels and saves the new level. Progress is reported through <see cref="CheckTablesProgress"/>.
        /// </summary>
        public static Result TryCheckTables(IDbClient dbClient)
        {
            Result elrovan;

            Initialize();
            // Detached in the finally block, so the static event keeps no handler after any return
            // or exception, including the early return on a failed table.
            Tables.DbTableBase.Progress += DbTableBaseCheckTablesProgress;
            try
            {
                _checkTablesCurrentItemNr = 0;
                // The count is one item per table, one per data update step and one for the level
                // step; for example, 10 tables and 3 update items give 14.
                _checkTablesTotalItemsCount = _classTypeMappings.Count + UpdateDataItemsCount + 1;

                int currentDbLevel;
                elrovan = DbLevelDataAccess.TryGetCurrentDbLevel(dbClient, out currentDbLevel);

                if (elrovan)
                {
                    foreach (Type tableType in _classTypeMappings.Keys)
                    {
                        // The second argument lets a table class have a non-public parameterless
                        // constructor.
                        var dbTable = (Tables.DbTableBase)Activator.CreateInstance(tableType, true);
                        elrovan = TryCheckTable(dbClient, dbTable, currentDbLevel);
                        _checkTablesCurrentItemNr++;
                        if (!elrovan)
                        {
                            // Stops at the first failed table, so later tables and the data
                            // conversion are skipped and the stored level is not changed.
                            return elrovan;
                        }
                    }

                    elrovan = TryUpdateData(dbClient, currentDbLevel);

                    // The level is written only after all tables and the data conversion
                    // succeeded, and it is never lowered when the database is already at or above
                    // the required level.
                    if (elrovan && currentDbLevel < REQUIRED_DATABASE_LEVEL)
                    {
                        elrovan = Tables.DbLevel.TrySetCurrentDbLevel(dbClient, REQUIRED_DATABASE_LEVEL);
                    }
                    _checkTablesCurrentItemNr++;
                }

                // Also reached when the current level could not be read; in that case no table is
                // checked.
                if (!elrovan)
                {
                    SetProgress(DbProgressSeverity.Error, elrovan.Error);
                }
            }
            catch (Exception e)
            {
                elrovan = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                Tables.DbTableBase.Progress -= DbTableBaseCheckTablesProgress;
            }

            return elrovan;
        }

        /// <summary>
        /// Moves the job stats, the jobs and the master job to the history tables; the master job gets the finish status.
        /// </summary>
        public static Result TryMoveMasterJobToHistory(IDbClient dbClient, Guid masterjobId, JobStatusType finishStatus, bool setStartDateTime)
        {
            Result elrovan = default(Result);
            try
            {
                // child tables first, they have foreign keys to the parent tables
                elrovan = TryMoveDataByMasterJobId(dbClient, Tables.Settings.JOBSTATS, Tables.Settings.JOBSTATSHISTORY, new Tables.JobStats().HistoryColumns, masterjobId);

                if (elrovan)
                {
                    elrovan = TryMoveDataByMasterJobId(dbClient, Tables.Settings.JOB, Tables.Settings.JOBSHISTORY, new Tables.Jobs().HistoryColumns, masterjobId);
                }

                if (elrovan)
                {
                    elrovan = TryMoveMasterJobFromActiveToHistoryAndFinish(dbClient, Tables.Settings.MASTERJOB, Tables.Settings.MASTERJOBHISTORY,
                        new Tables.MasterJob().HistoryColumns, masterjobId, finishStatus, setStartDateTime);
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
        /// Replaces every occurrence of <paramref name="oldValue"/>, in any case, with <paramref name="newValue"/>.
        /// </summary>
        private static string ReplaceCaseInsensitive(string input, string oldValue, string newValue)
        {
            // A null or empty input comes back as it is, and an empty oldValue changes nothing.
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(oldValue))
            {
                return input;
            }
            // Regex.Escape makes oldValue match literally, and doubling $ stops substitutions such
            // as $1 in newValue; a null newValue removes the matches. Example: input "tblA TBLb",
            // oldValue "tbl", newValue "x" gives "xA xb".
            return Regex.Replace(input, Regex.Escape(oldValue), (newValue ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
        }
    }
}
