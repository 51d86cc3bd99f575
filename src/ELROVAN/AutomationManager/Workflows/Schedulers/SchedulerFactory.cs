/*
 * Picks and builds the job scheduler for a template by checking the template's traits in a fixed
 * order. Recurring comes first, then runbook, then a schedule of "agent", then a schedule starting
 * with "ateveryboot" (both compared case-insensitively). Everything else gets a simple scheduler.
 * Because the checks run in order, a recurring runbook goes to the recurring scheduler. One
 * overload borrows a pooled database client for the call and returns it to the pool afterwards.
 */
using System;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    public static class SchedulerFactory
    {
        #region Public Methods

        public static Result TryCreateScheduler(IJobTemplate template, out JobScheduler scheduler)
        {
            scheduler = null;
            Result result;
            IDbClient dbClient = null;

            try
            {
                // Only a successful result carries a client. A failed result is returned as it is.
                result = ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryCreateScheduler(dbClient, template, out scheduler);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs on every path, including a failed rental or an exception. The client is
                // passed by ref, so the pool can take it back and reset the local variable.
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        public static Result TryCreateScheduler(IDbClient dbClient, IJobTemplate template, out JobScheduler scheduler)
        {
            Result result;
            scheduler = null;

            try
            {
                if (template.When.IsRecurring)
                {
                    result = RecurringJobScheduler.TryCreate(dbClient, template, out RecurringJobScheduler recurringJobScheduler);
                    scheduler = recurringJobScheduler;
                }
                else if (template.What.IsRunbook)
                {
                    result = RunbookJobScheduler.TryCreate(dbClient, template, out RunbookJobScheduler runbookJobScheduler);
                    scheduler = runbookJobScheduler;
                }
                else if (template.When.ScheduleDateTime.ToLower().Equals("agent"))
                {
                    result = NewAgentJobScheduler.TryCreate(dbClient, template, out NewAgentJobScheduler newAgent);
                    scheduler = newAgent;
                }
                else if (template.When.ScheduleDateTime.ToLower().StartsWith("ateveryboot"))
                {
                    result = EveryBootJobScheduler.TryCreate(dbClient, template, out EveryBootJobScheduler everyBoot);
                    scheduler = everyBoot;
                }
                else
                {
                    // Unlike the other branches, this one touches no database, so it reports one
                    // record without any storage.
                    scheduler = new SimpleJobScheduler(template);
                    result = new DataOKResult(1);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
        #endregion
    }
}
