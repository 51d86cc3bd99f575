/*
 * Defines the shared create-and-upgrade sequence for one database table, with each subclass
 * supplying a create statement and, optionally, indexes, level-tagged revisions and defaults.
 * Creating a table runs the create statement, reads the current database level, creates the
 * indexes allowed at that level and then applies defaults, stopping at the first failed step.
 * Upgrading runs, in list order, each revision whose level is above the given level, then applies
 * defaults and returns how many revisions ran. Progress goes through one static event shared by
 * all table classes.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    abstract class DbTableBase
    {
        public string TableName { get; private set; }

        /// <summary>
        /// The name of the clustered index of the table.
        /// </summary>
        protected string ClusteredIndexName { get { return "CIX_" + TableName; } }
        protected abstract DbCreateTable CreateTableSql { get; }
        
        /// <summary>
        /// The lookup uses the runtime type, so the DbTable attribute on the derived class supplies
        /// the name, e.g. "tblFiles" for Files; a missing, empty or whitespace name makes
        /// construction throw.
        /// </summary>
        protected DbTableBase()
        {
            string tableName = DbTableManager.LookupTableNameFromType(GetType());
            if (!String.IsNullOrWhiteSpace(tableName))
            {
                TableName = tableName;
            }
            else
            {
                throw new ApplicationException("tableName is not found in DbTable attribute of ");
            }
        }
        public Result TryExists(IDbClient dbClient, out bool exists) { return dbClient.TryTableExists(TableName, out exists); }


        public Result TryCreateTable(IDbClient dbClient, string existingTable = "")
        {
            SetProgress(DbProgressSeverity.Info, String.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.CreatingTable, TableName));
            int curDBLevel = 0;

            Result result = !String.IsNullOrEmpty(existingTable) ? CreateTableFromExistingTableDefinitionSql(dbClient, existingTable).TryExecute(dbClient) : CreateTableSql.TryExecute(dbClient);

            if (result)
            {
                // The level read here decides which level-gated indexes get created, and it is
                // also passed on to TrySetDefaults.
                result = DbLevelDataAccess.TryGetCurrentDbLevel(dbClient, out curDBLevel);
            }

            if (result)
            {
                result = TryCreateIndexes(dbClient, curDBLevel);
            }
            if (result)
            {
                result = TrySetDefaults(dbClient, curDBLevel);
            }

            // Whichever step failed, its error goes to progress listeners before the failed Result
            // is returned.
            if(!result)
            {
                SetProgress(DbProgressSeverity.Error, result.Error);
            }

            return result;
        }


        /// <summary>
        /// Return a sql CreateTable that may ignore existingTable.
        /// </summary>
        protected virtual DbCreateTable CreateTableFromExistingTableDefinitionSql(IDbClient dbClient, string existingTable)
        {
            return CreateTableSql;
        }


        private Result TryCreateIndexes(IDbClient dbClient, int curDBLevel)
        {
            Result result = Result.OKResult;
            if (GetTableIndexesSql != null)
            {
                bool executeStatement = true;
                foreach (DbCreateTableIndex ttmi in GetTableIndexesSql)
                {
                    executeStatement = true;
                    // An index is skipped only when its minimum and the current level are both
                    // nonzero and the current level is lower. For example, minimum 61 at level 55
                    // is skipped, while a current level of 0 or a minimum of 0 always runs.
                    if (ttmi.MinimumDBLevel != 0 && curDBLevel != 0 && curDBLevel < ttmi.MinimumDBLevel)
                    {
                        executeStatement = false;
                    }

                    if (!executeStatement)
                    {
                        continue;
                    }

                    SetProgress(DbProgressSeverity.Info, String.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.CreatingTableIndex, ttmi.IndexName, ttmi.TableName));
                    // The first failing index ends the loop, so later indexes are not created and
                    // that failure is returned.
                    result = ttmi.TryExecute(dbClient);

                    if (!result)
                    {
                        SetProgress(DbProgressSeverity.Error, result.Error);
                        break;
                    }
                }
            }

            return result;
        }

        protected virtual IEnumerable<DbCreateTableIndex> GetTableIndexesSql => null;


        /// <summary>
        /// Example: with revisions at levels 14, 22 and 30 and currentDbLevel 22, only the level-30
        /// revision runs. A successful call then returns a DataOKResult holding 1 instead of the
        /// plain OK result.
        /// </summary>
        public Result TryUpdateTable(IDbClient dbClient, int currentDbLevel)
        {
            Result result = Result.OKResult;
            int numScripts = 0;

            if (GetTableRevisions != null)
            {
                bool checkedForNoUpdates = true;
                // Read once into a local because the shown overrides build a new list on each
                // read.
                IEnumerable<DbTableRevision> revisions = GetTableRevisions;
                foreach (DbTableRevision ttmr in revisions)
                {
                    // The update message is sent once, on the first listed revision, even if every
                    // revision is then skipped as already applied.
                    if (checkedForNoUpdates)
                    {
                        SetProgress(DbProgressSeverity.Info, string.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.UpdatingTableDefinition, TableName));
                        checkedForNoUpdates = false;
                    }

                    // Revisions at or below the current level count as applied. The list is walked
                    // in its own order, not sorted by level.
                    if (ttmr.DbLevel <= currentDbLevel)
                    {
                        continue;
                    }

                    result = ttmr.TryExecute(dbClient);

                    if (!result)
                    {
                        SetProgress(DbProgressSeverity.Error, result.Error);
                        break;
                    }

                    numScripts++;
                }
            }

            if (result)
            {
                // Defaults run even when no revision was executed, using the level from before the
                // update.
                result = TrySetDefaults(dbClient, currentDbLevel);
            }

            if (result)
            {
                result = new DataOKResult(numScripts);
            }

            return result;
        }


        protected virtual IEnumerable<DbTableRevision> GetTableRevisions => null;


        protected virtual Result TrySetDefaults(IDbClient dbClient, int currentDbLevel)
        {
            return Result.OKResult;
        }


        protected static void SetProgress(DbProgressSeverity severity, string info)
        {
            if (ProgressEvent != null)
            {
                var args = new DbProgressEventArgs(severity, info, 0);
                // Listeners get a null sender and a fixed 0 as the third argument; with no
                // subscribers the message is dropped.
                ProgressEvent(null, args);
            }
        }


        private static EventHandler<DbProgressEventArgs> ProgressEvent;

        /// <summary>
        /// Progress of creating and updating the tables.
        /// </summary>
        internal static event EventHandler<DbProgressEventArgs> Progress
        {
            add { ProgressEvent += value; }
            remove { ProgressEvent -= value; }
        }
    }
}
