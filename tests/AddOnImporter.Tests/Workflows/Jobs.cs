using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.Cache;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions.Core;
using ELROVAN.AutomationManager.Workflows;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.Workflows
{
    /// <summary>
    /// A datastore with a module invoked on an agent (a master job and its agent job), as the console makes it;
    /// the dispatcher's part (queueing the master job) is done on the rows.
    /// </summary>
    internal sealed class JobsDatastore : IDisposable
    {
        public readonly TestDatabase Database = new TestDatabase();
        public readonly IDbClient Client;
        public readonly Guid AgentId, ModuleId, MasterJobId, AgentJobId;

        /// <summary>Transactions queued (QueueOnly) by the workflows while this datastore is used.</summary>
        public readonly List<BaseTransaction> Queued = new List<BaseTransaction>();

        private sealed class Queue : ITransactionQueue
        {
            private readonly List<BaseTransaction> _queued;
            public Queue(List<BaseTransaction> queued) { _queued = queued; }
            public Result TryAddTransaction(BaseTransaction transaction) { _queued.Add(transaction); return Result.OKResult; }
        }

        public JobsDatastore(bool queued = true)
        {
            // the cached global properties are those of another test's datastore
            Singleton<CachedDataProvider>.Reset();
            AgentId = Rows.Agent("PC1");
            ModuleId = Rows.Module("Install Office");
            Result result = MasterJobWorkflows.TryInvokeProject(ModuleId, AgentId, "PC1", new XmlDocument(), JobInvokerType.InvokeManual, out AgentJobId);
            Assert.True(result, result.Error);
            MasterJobId = Guid.Parse(Rows.Scalar("SELECT MasterJobGUID FROM srvJob WHERE JobGUID = @id", "@id", AgentJobId).ToString());
            if (queued)
                Rows.Execute("UPDATE tblMasterJob SET Status = @status", "@status", (int)JobStatusType.Queued);
            Assert.True(ClientPool.TryGetClient(out Client));
            TransactionProcessor.SetTransactionQueue(new Queue(Queued));
        }

        public JobStatusType MasterJobStatus(bool history = false)
            => (JobStatusType)Convert.ToInt32(Rows.Scalar("SELECT Status FROM " + (history ? "tblMasterJobHistory" : "tblMasterJob") + " WHERE Guid = @id", "@id", MasterJobId) ?? -2);

        public JobStatusType AgentJobStatus(bool history = false)
            => (JobStatusType)Convert.ToInt32(Rows.Scalar("SELECT Status FROM " + (history ? "srvJobHistory" : "srvJob") + " WHERE JobGUID = @id", "@id", AgentJobId) ?? -2);

        /// <summary>The agent reports its job's status and the status of a task.</summary>
        public Result Report(JobStatusType jobStatus, JobStatusType taskStatus, Guid taskId, out AgentJobStatusResult status)
            => Report(AgentJobId, MasterJobId, jobStatus, taskStatus, taskId, out status);

        public Result Report(Guid agentJobId, Guid masterJobId, JobStatusType jobStatus, JobStatusType taskStatus, Guid taskId, out AgentJobStatusResult status)
        {
            var job = new JobEntity { JobGuid = agentJobId, MasterJobGuid = masterJobId, AgentGuid = AgentId, AgentName = "PC1", JobStatus = jobStatus };
            // the job's tasks as the agent sends them: the task with its statistics flag and id
            var tasks = XmlOperations.CreateDocument("<Tasks><Task Status=\"" + taskStatus + "\"><TaskDetails><Statistics>yes</Statistics><TaskGUID>" + taskId +
                                                     "</TaskGUID></TaskDetails></Task></Tasks>");
            var task = new JobTaskEntity { ActiveTaskGuid = taskId, ActiveTaskStatus = taskStatus, Activity = "Running", TasksXml = tasks };
            return AgentJobWorkflows.TryUpdate(Client, job, task, 1, false, jobStatus.InFinishedState(), out status);
        }

        /// <summary>
        /// A runbook of two modules invoked on the agent and run to its end: the agent runs each runbook job, the
        /// queued transactions are processed. The runbook master job's id.
        /// </summary>
        public Guid RunRunbook()
        {
            Guid runbook = Rows.Runbook("Deploy", Rows.Module("Copy Setup"), Rows.Module("Run Setup"));
            Result result = RunbookMasterJobWorkflows.TryInvokeRunbook(runbook, AgentId.ToString(), new XmlDocument(), JobInvokerType.InvokeManual, null, out Guid runbookMasterJobId);
            Assert.True(result, result.Error);
            for (int i = 0; i < 2; i++)
            {
                Guid masterJobId = Guid.Parse(Rows.Scalar("SELECT Guid FROM tblMasterJob WHERE RunBookJob_Guid = @id", "@id", runbookMasterJobId).ToString());
                Guid agentJobId = Guid.Parse(Rows.Scalar("SELECT JobGUID FROM srvJob WHERE MasterJobGUID = @id", "@id", masterJobId).ToString());
                Assert.True(Report(agentJobId, masterJobId, JobStatusType.Active, JobStatusType.Active, Guid.NewGuid(), out _));
                Assert.True(Report(agentJobId, masterJobId, JobStatusType.Completed, JobStatusType.Completed, Guid.NewGuid(), out _));
                ProcessQueued();
            }
            return runbookMasterJobId;
        }

        /// <summary>What the transaction queue's worker does with the queued transactions.</summary>
        public void ProcessQueued()
        {
            var queued = Queued.ToArray();
            Queued.Clear();
            foreach (var transaction in queued)
            {
                Result result = TransactionProcessor.TryProcessTransaction(Client, transaction, TransactionProcessor.ProcessTransactionQueueStrategy);
                Assert.True(result, transaction.GetType().Name + ": " + result.Error);
            }
        }

        public void Dispose()
        {
            TransactionProcessor.SetTransactionQueue(null);
            IDbClient client = Client;
            ClientPool.ReturnClient(ref client);
            Database.Dispose();
        }
    }
}
