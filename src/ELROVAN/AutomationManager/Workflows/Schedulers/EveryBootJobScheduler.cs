/*
 * Creates and drives jobs for a blueprint that runs at each boot. The TryCreate overload that
 * takes a job template builds the scheduler, resolves the blueprint's Who list to agents and saves
 * one job per agent. The overload that takes an id loads a MasterJobSchema and keeps the given
 * WhoSettings. TryGetNextJob later uses those WhoSettings to produce a boot-invoked job.
 * ValidateSchema checks a template's Who, What and When parts and throws ArgumentException on the
 * first check that fails.
 */
using System;

using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.ObjectModel.Scheduling;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    /// <summary>
    /// Schedules jobs that run once per boot.
    /// </summary>
    class EveryBootJobScheduler : BluePrintJobScheduler
    {
        /// <summary>
        /// Set by the private constructor or from outside; TryGetNextJob yields no job while this
        /// is null or has no members.
        /// </summary>
        public WhoSettings WhoSettings { get; set; }

        public EveryBootJobScheduler() {}

        /// <summary>
        /// Hides the base class's static TryCreate. Each step runs only when the previous result
        /// reports affected records, so a zero-record result ends the chain and is returned
        /// unchanged.
        /// </summary>
        internal static new Result TryCreate(IDbClient dbClient, IJobTemplate newSchema, out EveryBootJobScheduler scheduler)
        {
            scheduler = null;
            Result result;

            try
            {
                // The generic base helper builds the scheduler instance; BluePrint is read from it
                // in the steps below.
                result = TryCreate<EveryBootJobScheduler>(dbClient, newSchema, out scheduler);

                if (result.HasRecordsAffected)
                {
                    // Resolve all agents in this member list
                    MemberList allAgents;
                    result = WhoResolver.TryResolve(dbClient, scheduler.BluePrint.Who, out allAgents);

                    if (result.HasRecordsAffected)
                    {
                        AgentMemberList allAgentsResolved;
                        // Expands the resolved member list into the individual agents that receive
                        // jobs.
                        result = allAgents.TryGetResultingAgents(dbClient, out allAgentsResolved);

                        if (result.HasRecordsAffected)
                        {
                            // For each agent, create a job with the schedule
                            foreach (ITeamMember agent in allAgentsResolved)
                            {
                                Guid jobId;

                                // Create the job by copying values from the blueprint
                                var newJob = new JobEntity
                                {
                                     JobGuid = Guid.NewGuid()
                                    ,MasterJobGuid = scheduler.BluePrint.JobID
                                    ,AgentGuid = agent.MemberID
                                    ,AgentName = agent.Name
                                    ,Tasks = scheduler.BluePrint.Tasks
                                };

                                // Save the new job
                                result = JobsDataAccess.TryCreate(dbClient, newJob, out jobId);

                                // Stops at the first failed save and returns that failure; jobs
                                // already saved stay saved. For example, with three agents and a
                                // failing second save, one job exists, the third is never tried,
                                // and the failure is returned.
                                if (!result)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception becomes a FailedResult for the caller and is also passed to the
                // shared handler, so callers see a result rather than a throw.
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        private EveryBootJobScheduler(MasterJobSchema schema, WhoSettings whoSettings) : base(schema)
        {
            this.WhoSettings = whoSettings;
        }

        /// <summary>
        /// Leaves scheduler null unless the schema load reports affected records; otherwise it
        /// traces the bad id and returns the load result as is.
        /// </summary>
        internal static Result TryCreate(IDbClient dbClient, Guid schemaJobId, WhoSettings whoSettings, out EveryBootJobScheduler scheduler)
        {
            scheduler = null;

            MasterJobSchema newSchema;
            Result result = MasterJobSchema.TryLoad(dbClient, schemaJobId, out newSchema);

            if (result.HasRecordsAffected)
            {
                scheduler = new EveryBootJobScheduler(newSchema, whoSettings);
            }
            else
            {
                ELROVANDiagnostics.TraceError("Master job id '{0}' is not valid.", schemaJobId.ToELROVANString());
            }

            return result;
        }

        /// <summary>
        /// The next job runs the blue print's tasks on the agent that booted.
        /// </summary>
        protected override Result TryGetNextJob(IDbClient dbClient, out IJobTemplate nextJob)
        {
            nextJob = null;

            // A missing or disabled blueprint, or no members to run on, yields a successful result
            // counting zero jobs with nextJob null.
            if (BluePrint == null || !BluePrint.Enabled || WhoSettings == null || !WhoSettings.HasMembers)
            {
                return new DataOKResult(0);
            }

            // The job is invoked by boot, and the returned count of 1 matches the single job
            // produced.
            nextJob = CreateImmediateJob(JobInvokerType.InvokeBoot, WhoSettings);
            return new DataOKResult(1);
        }

        /// <summary>
        /// The checks run in a fixed order, so a schema that breaks several of them reports only
        /// the first.
        /// </summary>
        protected override void ValidateSchema(IJobTemplate schema)
        {
            if (! schema.Who.HasMembers )
            {
                throw new ArgumentException( string.Format("Mater job '{0}': A list of member to apply the script to is required for EveryBoot jobs.", schema.MasterJobId.ToELROVANString()) );
            }
            else if (schema.What.IsRunbook)
            {
                throw new ArgumentException( string.Format("Mater job '{0}': Only runbooks are valid targets of boot-based jobs.", schema.MasterJobId.ToELROVANString()) );
            }
            else if (schema.When.IsRecurring)                                            {
                throw new ArgumentException(string.Format("Mater job '{0}': Run-once-per-Boot jobs MUST be recurring.", schema.MasterJobId.ToELROVANString()));
            }
            else if ( ! schema.When.ScheduleDateTime.StartsWith("AtEveryBoot") )
            {
                // Reached only when the checks above pass and ScheduleDateTime does not begin with
                // "AtEveryBoot".
                throw new ArgumentException(string.Format("Mater job '{0}': Run-once-per-Boot jobs MUST start with (AtEveryBoot).", schema.MasterJobId.ToELROVANString()));
            }  
        }
    }
}
