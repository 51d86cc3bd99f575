using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Auditing;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using System;

namespace ELROVAN.AutomationManager.Workflows
{
    public static class RecurringMasterJobWorkflows
    {
        /// <summary>Schedule of a recurring job with no next run.</summary>
        public const string NextScheduleTimeNone = "None";

        /// <summary>Schedule of a recurring job driven by its timer rather than by a date.</summary>
        public const string NextScheduleTimeTimedRecurring = "TimedRecurring";

        #region Public Methods

        /// <summary>
        /// Try put job on hold for recurring jobs.
        /// </summary>
        public static Result TryPutOnHold(IDbClient dbClient, Guid recurringJobGuid, Guid runbookJobId)
        {
            var result = MasterJobSchemaDataAccess.TrySetRecurringJobsOnHold(dbClient, recurringJobGuid);
            if (!result)
            {
                return result;
            }

            string jobDescription;
            result = MasterJobDataAccess.TryGetJobDescription(dbClient, recurringJobGuid, out jobDescription);
            if (result.HasRecordsAffected)
            {
                ELROVANDiagnostics.Trace("Recurring job with jobid \'{0}\' and Description '{1}' was put on hold.", recurringJobGuid, jobDescription);
                Auditor.TryAudit(dbClient, AuditClass.CurrentActivity, recurringJobGuid, jobDescription,
                    AuditAction.OnHold, "Recurring job was put on hold.", string.Empty);
            }

            result = MasterJobSchemaDataAccess.TrySetRunbookJobsOnHold(dbClient, runbookJobId);

            return result;
        }
        #endregion Public Methods
    }
}
