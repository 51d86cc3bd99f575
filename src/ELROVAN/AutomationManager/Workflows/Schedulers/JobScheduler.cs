/*
 * Gives each scheduler one flow for taking the next pending job template and handing it on as a
 * master job creation transaction. Subclasses supply TryGetNextJob and may override how a template
 * is processed and what happens when nothing is pending. The pooled overload borrows a database
 * client for the call, and the other overload reports the created master job id.
 */
using System;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    public abstract class JobScheduler
    {
        protected abstract Core.Result TryGetNextJob(IDbClient dbClient,
            out IJobTemplate nextJob);

        /// <summary>
        /// Borrows a pooled client for the call; the client is returned to the pool even when
        /// scheduling throws.
        /// </summary>
        public Core.Result TryScheduleOrQueueNextJob(out Guid masterjobId, ITransactionProcessStrategy strategy)
        {
            Core.Result result;
            IDbClient dbClient = null;
            
            // Set before the try so the out value is Guid.Empty when getting a client fails or an
            // exception occurs.
            masterjobId = Guid.Empty;

            try
            {
                result = ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryScheduleOrQueueNextJob(dbClient, out masterjobId, strategy);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        public Core.Result TryScheduleOrQueueNextJob(IDbClient dbClient, out Guid masterJobGuid,
            ITransactionProcessStrategy strategy)
        {
            masterJobGuid = Guid.Empty;

            IJobTemplate nextJob;

            var result = this.TryGetNextJob(dbClient, out nextJob);

            if (result)
            {
                // HasRecordsAffected from TryGetNextJob signals whether a template was produced;
                // with none, only the TryFinish hook runs.
                var neededRun = result.HasRecordsAffected;

                if (neededRun)
                {
                    result = TryScheduleOrQueueNextJob(dbClient, nextJob, strategy);

                    if (result)
                    {
                        // The id is reported only when the transaction succeeded, so callers see
                        // Guid.Empty on failure.
                        masterJobGuid = nextJob.MasterJobId;
                    }
                }
                else
                {
                    // there was nothing to do, check for any needed cleanup
                    result = TryFinish(dbClient, strategy);

                    if (result)
                    {
                        // A successful finish is reported as zero affected records, which callers
                        // can tell apart from a scheduled job.
                        result = new DataOKResult(0);
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Wraps the template in a CreateMasterJobTransaction and lets the given strategy decide
        /// whether it runs now or is queued.
        /// </summary>
        protected virtual Core.Result TryScheduleOrQueueNextJob(IDbClient dbClient,
            IJobTemplate jobTemplate, ITransactionProcessStrategy strategy)
        {
            var next = new CreateMasterJobTransaction(jobTemplate);

            return TransactionProcessor.TryProcessTransaction(dbClient, next, strategy);
        }

        /// <summary>
        /// By default there is nothing to clean up, so the idle path just reports success.
        /// </summary>
        protected virtual Core.Result TryFinish(IDbClient dbClient, ITransactionProcessStrategy strategy)
        {
            return Core.Result.OKResult;
        }
    }
}
