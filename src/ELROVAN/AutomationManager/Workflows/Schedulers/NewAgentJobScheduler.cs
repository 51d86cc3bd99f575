using System;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.DataAccess.Reflection.Attributes;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    /// <summary>
    /// New Agent Job Scheduler.
    /// </summary>
    internal class NewAgentJobScheduler : BluePrintJobScheduler
    {
        #region Instance Properties

        /// <summary>
        /// Gets or sets the New Agent settings.
        /// </summary>
        private WhoSettings NewAgent { get; set; }
        
        #endregion

        #region public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NewAgentJobScheduler"/> class.
        /// </summary>
        public NewAgentJobScheduler()
        {
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NewAgentJobScheduler"/> class.
        /// </summary>
        /// <param name="schema">Contains all the information item.</param>
        /// <param name="newAgent">New Agent information.</param>
        private NewAgentJobScheduler(MasterJobSchema schema, WhoSettings newAgent)
            : base(schema)
        {
            NewAgent = newAgent;
        }
        #endregion Constructors

        #region Static Methods

        /// <summary>
        /// Try load a New Agent Job
        /// </summary>
        /// <param name="dbClient">Database client.</param>
        /// <param name="schemaJobId">Identification number of a schema job.</param>
        /// <param name="newAgent">New Agent information.</param>
        /// <param name="scheduler">Schedule new job.</param>
        internal static Result TryLoad(IDbClient dbClient, Guid schemaJobId, WhoSettings newAgent,
            out NewAgentJobScheduler scheduler)
        {
            scheduler = null;

            Result result;
            result = MasterJobSchema.TryLoad(dbClient, schemaJobId, out MasterJobSchema recurringSchema);
            if (result.HasRecordsAffected)
            {
                scheduler = new NewAgentJobScheduler(recurringSchema, newAgent);
            }
            else
            {
                ELROVANDiagnostics.TraceError(
                    String.Format(Resources.SchedulerFailedFindingMasterJobForJobId, schemaJobId.ToELROVANString()));
            }

            return result;
        }
        #endregion Static Methods

        #region Instance Methods

        /// <summary>Try create new entry BluePrint job.</summary>
        /// <param name="dbClient">Database client.</param>
        /// <param name="newSchema">New Schema.</param>
        /// <param name="scheduler">Schedule New Job.</param>
        /// <returns>Returns new job.</returns>
        internal static Result TryCreate(IDbClient dbClient, IJobTemplate newSchema,
             out NewAgentJobScheduler scheduler)
        {
            scheduler = null;

            Result result;
            try
            {
                result = BluePrintJobScheduler.TryCreate<NewAgentJobScheduler>(dbClient, newSchema, out scheduler);

                if (result.HasRecordsAffected)
                {
                    scheduler.NewAgent = newSchema.Who;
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

        #region BluePrintJobScheduler implementation
            /// <summary>
            /// The next job runs the blue print's tasks on the new agent, once.
            /// </summary>
            protected override Result TryGetNextJob(IDbClient dbClient, out IJobTemplate nextJob)
            {
                nextJob = null;

                if (BluePrint == null || !BluePrint.Enabled || NewAgent == null || !NewAgent.HasMembers)
                {
                    return new DataOKResult(0);
                }

                nextJob = CreateImmediateJob(JobInvokerType.InvokeNewAgent, NewAgent);
                return new DataOKResult(1);
            }

            /// <summary>
            /// Validates the schema but comparing to a New Agent type schema.
            /// </summary>
            /// <param name="schema">The schema to be validated.</param>
            /// <exception cref="System.ArgumentException"></exception>
            protected override void ValidateSchema(IJobTemplate schema)
            {
                if (schema.What.IsRunbook)
                {
                    throw new ArgumentException(Resources.InvalidSchemaAssigned);
                }

                if (schema.When.IsRecurring)
                {
                    throw new ArgumentException(Resources.SchemaNotRecurring);
                }

                if (!schema.When.ScheduleDateTime.Equals(Resources.NewAgentJobParameter))
                {
                    throw new ArgumentException(Resources.InvalidNewAgentSchema);
                }
            }
            #endregion

        #endregion Instance Methods
    }
}
