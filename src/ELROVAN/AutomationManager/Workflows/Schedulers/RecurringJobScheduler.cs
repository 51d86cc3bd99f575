using System;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.DataAccess.Reflection.Attributes;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    /// <summary>
    /// Recurring Job Scheduler.
    /// </summary>
    public class RecurringJobScheduler : BluePrintJobScheduler
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [is called from console].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is called from console]; otherwise, <c>false</c>.
        /// </value>
        public bool IsCalledFromConsole { get; set; }

        #endregion Properties

        #region Instance Properties

        /// <summary>
        /// Gets or sets the recurring schedule.
        /// </summary>
        private RecurringSchedule Schedule { get; set; }

        /// <summary>
        /// Gets the previous schedule date and time.
        /// </summary>
        /// <value>
        /// The previous schedule date and time.
        /// </value>
        private DateTime? PreviousScheduleDateTime { get; set; }

        #endregion Instance Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RecurringJobScheduler"/> class.
        /// </summary>
        /// <param name="schema">Contains all the information item.</param>
        /// <param name="previousScheduleDateTime">The previous schedule date and time (used to determine the
        /// next schedule).</param>
        private RecurringJobScheduler(MasterJobSchema schema, DateTime previousScheduleDateTime)
            : base(schema)
        {
            IsCalledFromConsole = false;
            PreviousScheduleDateTime = previousScheduleDateTime;
            Schedule = new RecurringSchedule(BluePrint.RecurringSchedule, BluePrint.IsLocalTime);
        }

        #endregion Constructors

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RecurringJobScheduler"/> class.
        /// </summary>
        public RecurringJobScheduler()
        {}

        #endregion

        #region Static Methods

        /// <summary>
        /// Try assign.
        /// </summary>
        /// <param name="dbClient">Database client.</param>
        /// <param name="recurringMasterJobId">Identification number of a recurring master job.</param>
        /// <param name="previousScheduleDateTime">The previous schedule date and time.</param>
        /// <param name="recurringJobScheduler">Schedule new job.</param>
        internal static Result TryCreate(IDbClient dbClient, Guid recurringMasterJobId,
            DateTime previousScheduleDateTime, out RecurringJobScheduler recurringJobScheduler)
        {
            recurringJobScheduler = null;

            Result result;
            try
            {
                result = MasterJobSchema.TryLoad(dbClient, recurringMasterJobId, out MasterJobSchema recurringSchedule);
                if (result.HasRecordsAffected)
                {
                    if (!recurringSchedule.IsRecurring)
                    {
                        string errorMessage = string.Format(Resources.MasterJobSchemaWithIdIsNotRecurring,
                            recurringSchedule.JobID.ToELROVANString(), recurringSchedule.Description);
                        result = new FailedResult(errorMessage);
                        ELROVANDiagnostics.TraceError(errorMessage);
                        return result;
                    }

                    recurringJobScheduler = new RecurringJobScheduler(recurringSchedule, previousScheduleDateTime);
                }
                else
                {
                    ELROVANDiagnostics.TraceError(
                        String.Format(Resources.SchedulerFailedFindingMasterJobForJobId,
                        recurringMasterJobId.ToELROVANString()));
                }
            }
            #region catch all Exception

                // catch all exception 
                catch (Exception e)
                {
                    result = new FailedResult(e);
                    ExceptionHandler.HandleException(e);
                }

            #endregion catch all Exception

            return result;
        }

        /// <summary>
        /// Try transform a BluePrint job into new entry BluePrint job.
        /// </summary>
        /// <param name="dbClient">Database client.</param>
        /// <param name="newSchema">New Schema.</param>
        /// <param name="scheduler">Schedule New Job.</param>
        /// <returns>Returns new job.</returns>
        internal static Result TryCreate(IDbClient dbClient, IJobTemplate newSchema,
            out RecurringJobScheduler scheduler)
        {
            scheduler = null;

            Result result;
            try
            {
                result = BluePrintJobScheduler.TryCreate<RecurringJobScheduler>(dbClient, newSchema, out scheduler);

                if (result.HasRecordsAffected)
                {
                    scheduler.IsCalledFromConsole = false;
                    scheduler.PreviousScheduleDateTime = null;
                    scheduler.Schedule = new RecurringSchedule(scheduler.BluePrint.RecurringSchedule,
                        scheduler.BluePrint.IsLocalTime);
                }
            }

            #region catch all Exception

            // catch all exception 
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            #endregion catch all Exception

            return result;
        }

        #endregion Static Methods

        #region BluePrintJobScheduler implementation

        /// <summary>
        /// Validates the schema but comparing to a recurring type schema.
        /// </summary>
        /// <param name="schema">The schema to be validated.</param>
        /// <exception cref="System.ArgumentException"></exception>
        protected override void ValidateSchema(IJobTemplate schema)
        {
            if (!schema.When.IsRecurring)
            {
                throw new ArgumentException(Resources.InvalidRecurringSchemaAssigned);
            }
        }

        #endregion BluePrintJobScheduler implementation

        #region Instance Methods

        /// <summary>
        /// Checks if the specified recurring schedule is valid.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="isValid">Set to true if the recurring schedule is valid.</param>
        /// <returns>
        ///   Returns OK Result instance if the recurring schedule is valid (isValid is True).
        ///   Returns OK Result instance if the recurring schedule is not valid (isValid is False).
        ///   Returns failed Result instance if database query failed.
        /// </returns>
        private Result TryCheckIsValid(IDbClient dbClient, out bool isValid)
        {
            isValid = false;
            Result result = MasterJobDataAccess.TryGetJobStatus(dbClient, BluePrint.JobID, out JobStatusType jobStatus);
            if (result.HasRecordsAffected)
            {
                bool isJobQueued = jobStatus == JobStatusType.Scheduled;
                if (IsCalledFromConsole)
                {
                    isJobQueued |= jobStatus == JobStatusType.Disabled;
                }

                isValid = isJobQueued && BluePrint.IsRecurring && BluePrint.Enabled && Schedule != null;
            }

            return result;
        }

        /// <summary>
        /// Tries to get the next job.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="nextJob">The next job schema assigned if any.</param>
        /// <returns>
        ///   Returns OK Result instance if the next job was found.
        ///   Returns OK Result instance if the next job was not found.
        ///   Returns failed Result instance in case of an exception.
        /// </returns>
        protected override Result TryGetNextJob(IDbClient dbClient, out IJobTemplate nextJob)
        {
            nextJob = null;

            Result result = TryCheckIsValid(dbClient, out bool isValid);
            if (result)
            {
                if (!isValid)
                {
                    return new DataOKResult(0);
                }

                DateTime? nextRecurringDate = Schedule.GetNextRecurringScheduleDate(PreviousScheduleDateTime);
                if (nextRecurringDate == null)
                {
                    return new DataOKResult(0);
                }

                JobInvoker invoker = new JobInvoker(JobInvokerType.InvokeRecurring, BluePrint.JobID);
                WhenSettings when = new WhenScheduled((DateTime)nextRecurringDate, BluePrint.IsLocalTime,
                    BluePrint.IsWOL);
                WhatSettings what = new WhatSettings(BluePrint.ModuleId, BluePrint.ModuleName, BluePrint.Tasks,
                    BluePrint.IsRunbook, BluePrint.IsProject);
                WhoSettings who = BluePrint.Who;
                string description = BluePrint.Description;
                MasterJobFlags flags = BluePrint.Flags;
                int timeout = BluePrint.Timeout;
                bool parallel = BluePrint.ScheduleInParallel;
                nextJob = new JobTemplate(description, invoker, what, when, who, flags, null,
                    parallelGroupId: BluePrint.JobID, timeout: timeout, scheduleInParallel: parallel);
                result = new DataOKResult(1);
            }
            return result;
        }

        /// <summary>Try schedule or queue next job.</summary>
        /// <param name="dbClient">Database client.</param>
        /// <param name="nextJob">Schedule new job.</param>
        /// <param name="strategy">Process transaction strategy.</param>
        /// <returns>Returns schedule or queue next job.</returns>
        protected override Result TryScheduleOrQueueNextJob(IDbClient dbClient, IJobTemplate nextJob,
            ITransactionProcessStrategy strategy)
        {

            if (nextJob.What.IsRunbook)
            {
                CreateRunbookMasterJobTransaction createRunbookMasterJobTransaction =
                    new CreateRunbookMasterJobTransaction(nextJob);
                return TransactionProcessor.TryProcessTransaction(dbClient, createRunbookMasterJobTransaction, strategy);
            }
            CreateMasterJobTransaction createMasterJobTransaction = new CreateMasterJobTransaction(nextJob);
            return TransactionProcessor.TryProcessTransaction(dbClient, createMasterJobTransaction, strategy);
        }

        #endregion Instance Methods
    }
}
