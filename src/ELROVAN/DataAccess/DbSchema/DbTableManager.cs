/*
 * Gathers the TTableAttribute instances that ReflectionHelper returns for DbTableDefinition, once
 * and under a lock, and then checks the whole schema against a database client. TryCheck reads the
 * stored database level, checks each mapped table, runs the data-update hook, and saves
 * RequiredDatabaseLevel when the stored level was lower, stopping at the first failed Result.
 * Progress is counted in steps held in two fields, and each stage reports a percentage with a
 * progress info object to the caller's callback. Subclasses supply how the level is read and
 * saved, and they may add data-update steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvoMex;
using GalvoMex.Reflection;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.Properties;

namespace ELROVAN.DataAccess.DbSchema
{
    public abstract partial class DbTableManager<TTableAttribute> : IDbSchemaCreator, ITableNameProvider
        where TTableAttribute : DbTableAttribute
    {
        private readonly object _initializationLock = new object();
        private readonly List<string> _tableNames = new List<string>();
        private readonly Dictionary<Type, TTableAttribute> _classTypeMappings = new Dictionary<Type, TTableAttribute>();
        /// <summary>
        /// These counters are reset at the start of each TryCheck and read by
        /// CalculatePercentageCompleted, so overlapping checks on one instance share them.
        /// </summary>
        private int _checkTablesCurrentStep;
        private int _checkTablesTotalSteps;
        private bool _isInitialized;

        protected abstract int RequiredDatabaseLevel { get; }
        protected abstract Result TryGetCurrentDatabaseLevel(IDbClient dbClient, out int currentDatabaseLevel);
        protected abstract Result TrySaveDatabaseLevel(IDbClient dbClient, int databaseLevel);

        public int TableCount
        {
            get
            {
                Initialize();
                return _classTypeMappings.Count;
            }
        }

        private void Initialize()
        {
            // Double-checked: the test without the lock skips locking once setup is done. The test
            // inside the lock stops a thread that was waiting on the lock from scanning again.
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

                foreach (TTableAttribute tableAttribute in ReflectionHelper.GetELROVANAttributes<TTableAttribute>(typeof(DbTableDefinition)))
                {
                    string tableName = tableAttribute.TableName;
                    Type technicalClass = tableAttribute.TechnicalClassType;
                    // A table name used by two attributes throws and leaves _isInitialized false,
                    // but names already added stay in the list. A repeated TechnicalClassType
                    // likewise makes Dictionary.Add throw.
                    if (_tableNames.Contains(tableName))
                    {
                        throw new Exception(Properties.Resources.ErrorTableNameMultiuse);
                    }
                    _tableNames.Add(tableName);
                    _classTypeMappings.Add(technicalClass, tableAttribute);
                }
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Returns the completed share of steps as 0 to 100 using integer division; for example,
        /// step 2 of 5 gives 40. A zero total is caught and gives 0, and the clamps keep the value
        /// in range if the current step ever passes the total.
        /// </summary>
        private int CalculatePercentageCompleted()
        {
            int percentCompleted = 0;
            try
            {
                percentCompleted = (_checkTablesCurrentStep * 100) / _checkTablesTotalSteps;
            }
            catch (Exception e)
            {
                ELROVANDiagnostics.TraceError("Progress {0} exception: {1}", e.Message);
            }
            percentCompleted = Math.Max(percentCompleted, 0);
            percentCompleted = Math.Min(percentCompleted, 100);
            return percentCompleted;

        }

        #region IDbSchemaCreator Members

        /// <summary>
        /// Creating runs exactly the same path as checking.
        /// </summary>
        public Result TryCreate(IDbClient dbClient)
        {
            return this.TryCheck(dbClient);

        }

        public Result TryCreate(IDbClient dbClient, ReportProgress progressCallBack)
        {
            return this.TryCheck(dbClient, progressCallBack);
        }

        public Result TryCheck(IDbClient dbClient)
        {
            // An empty lambda satisfies the overload below, which rejects a null callback.
            return this.TryCheck(dbClient, (x, y) => { });
        }

        public Result TryCheck(IDbClient dbClient, ReportProgress progressCallBack)
        {

            Result result = null;
            DbProgessInfo dbProgessInfo = null;
            if (progressCallBack == null)
            {
                // This check runs before the try block, so the exception reaches the caller
                // instead of becoming a FailedResult.
                throw new ArgumentNullException("progressCallBack");
            }

            this.Initialize();
            try
            {
                int currentDbLevel;

                // Total steps = 1 for reading the level, plus one per table, plus
                // UpdateDataItemsCount, plus 1 for saving the level. For example, 3 tables and no
                // update items give 5 steps.
                this._checkTablesCurrentStep = 0;
                this._checkTablesTotalSteps = 0;
                this._checkTablesTotalSteps++;
                this._checkTablesTotalSteps += this._classTypeMappings.Count;
                this._checkTablesTotalSteps += this.UpdateDataItemsCount;
                this._checkTablesTotalSteps++;
                dbProgessInfo = new DbProgessInfo(Resources.CheckingCurrentDatabaseLevel);
                this.FireProgress(progressCallBack, dbProgessInfo);
                result = this.TryGetCurrentDatabaseLevel(dbClient, out currentDbLevel);
                this.IncreaseProgress();
                // When no save will be needed, its step is counted now so the percentage can still
                // reach 100.
                if (currentDbLevel >= this.RequiredDatabaseLevel)
                {
                    this.IncreaseProgress();
                }
                dbProgessInfo.Result = result;
                this.FireProgress(progressCallBack, dbProgessInfo);

                // If the level could not be read, no table is touched and that failed Result is
                // returned.
                if (result)
                {
                    // Stays true only if every table check reports a new table, which tells the
                    // update hook the whole database was just created.
                    bool isNewDatabase = true;

                    foreach (var item in this._classTypeMappings.Values)
                    {

                        // Each definition is built through its public parameterless constructor. A
                        // missing constructor or a missing DbTableAttribute throws, and the catch
                        // below handles it.
                        DbTableDefinition dbTable = (DbTableDefinition)Activator.CreateInstance(item.TechnicalClassType);
                        bool isNewTable;

                        result = this.TryCheckTable(dbClient, dbTable, currentDbLevel, out isNewTable, progressCallBack);
                        if (!result)
                        {
                            return result;
                        }
                        if (!isNewTable)
                        {
                            isNewDatabase = false;
                        }
                    }

                    result = this.TryUpdateData(dbClient, currentDbLevel, isNewDatabase, progressCallBack);
                    if (!result)
                    {
                        return result;
                    }

                    // The level is saved only after every table check and the data updates have
                    // succeeded, so a run that fails earlier leaves the stored level unchanged.
                    if (currentDbLevel < this.RequiredDatabaseLevel)
                    {
                        dbProgessInfo = new DbProgessInfo(Resources.SavingDatabaseLevel);
                        this.FireProgress(progressCallBack, dbProgessInfo);
                        result = this.TrySaveDatabaseLevel(dbClient, this.RequiredDatabaseLevel);
                        this.IncreaseProgress();
                        dbProgessInfo.Result = result;
                        this.FireProgress(progressCallBack, dbProgessInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a table constructor, is passed to
                // ExceptionHandler and returned as a failed Result.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Exceptions from the callback are swallowed, so a throwing progress callback cannot stop
        /// the schema check.
        /// </summary>
        private void FireProgress(ReportProgress progressCallBack, IProgressInfo progressInfo)
        {
            try
            {
                if (progressCallBack != null)
                {
                    progressCallBack(CalculatePercentageCompleted(), progressInfo);
                }

            }
            catch (Exception) { }
        }



        /// <summary>
        /// Increases progress.
        /// </summary>
        protected void IncreaseProgress()
        {
            _checkTablesCurrentStep++;
        }

        /// <summary>
        /// This count is added to the step total, so it needs to match how often an override of
        /// TryUpdateData calls IncreaseProgress.
        /// </summary>
        protected virtual int UpdateDataItemsCount
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Runs after every table check has succeeded and before the level is saved; the base
        /// version does nothing.
        /// </summary>
        protected virtual Result TryUpdateData(IDbClient dbClient, int currentDbLevel, bool isNewDatabase, ReportProgress progressCallBack)
        {
            return Result.OKResult;
        }

        #endregion

        #region ITableNameProvider Members

        /// <summary>
        /// Runs discovery on first use and returns the internal list itself, not a copy.
        /// </summary>
        public List<string> TableNames
        {
            get
            {
                Initialize();
                return _tableNames;
            }
        }

        #endregion
    }
}
