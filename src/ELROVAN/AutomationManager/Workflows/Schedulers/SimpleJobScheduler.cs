/*
 * Holds one fixed template for plain one-off jobs. Each call to TryGetNextJob returns that same
 * template with a count of 1. The constructor rejects templates that belong to other schedulers,
 * and templates without members, by throwing.
 */
using System;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    internal class SimpleJobScheduler : JobScheduler
    {
        #region Public methods

        /// <summary>
        /// Checks run in order. The null check comes first because every later check dereferences
        /// the template. The first matching condition decides which exception is thrown.
        /// </summary>
        public SimpleJobScheduler(IJobTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("Can't have a null jobschema");
            }
            else if (template.When.IsRecurring)
            {
                throw new ArgumentException("SimpleJobScheduler can not create a JobScheduler for a 'Recurring' job, should be a 'Calendar Job'");
            }
            else if (template.What.IsRunbook)
            {
                throw new ArgumentException("SimpleJobScheduler can only create a JobScheduler for a 'Runbook', not an indirect job");
            }
            else if (template.When.ScheduleDateTime.Equals("agent"))
            {
                throw new ArgumentException("SimpleJobScheduler can not create a JobScheduler for 'When a new device is registered', should be a 'NewAgentJobScheduler'");
            }
            else if (template.When.ScheduleDateTime.StartsWith("AtEveryBoot"))
            {
                throw new ArgumentException("SimpleJobScheduler can not create a JobScheduler for 'Every boot', should be a 'EveryBootJobScheduler'");
            }
            else if (template.Who == null || template.Who.HasMembers == false)
            {
                throw new ArgumentException("SimpleJobScheduler can not create a JobScheduler for a job without member-(s).");
            }

            JobTemplate = template;
        }
        #endregion

        #region Private Methods

        protected override Result TryGetNextJob(IDbClient dbClient, out IJobTemplate nextJob)
        {
            // No state moves forward, so repeated calls keep producing the same template.
            nextJob = JobTemplate;
            return new DataOKResult(1);
        }
        #endregion

        #region Variables & Properties

        private IJobTemplate JobTemplate { get; set; } = null;
        #endregion
    }
}
