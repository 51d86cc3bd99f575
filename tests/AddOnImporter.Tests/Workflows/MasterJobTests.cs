/*
 * Tests the master-job workflows against a new JobsDatastore for each test, which holds one module
 * invoked on agent PC1 with its master job set to Queued. The tests report agent job statuses
 * through store.Report, look at the transactions the workflows put on the capturing queue, and
 * then run them with ProcessQueued. Afterwards they read tblMasterJob, srvJob and their history
 * tables. Finishing takes two steps: the completing report only queues a
 * FinishMasterJobTransaction, and processing that transaction moves the rows to history and queues
 * the next transaction. A status read of Unknown means the row is no longer in the table asked
 * for, because the status helpers return -2 when no row is found.
 */
using System;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Workflows
{
    /// <summary>The life of a master job: activated by its first running agent job, finished into the history.</summary>
    public class MasterJobTests
    {
        /// <summary>
        /// Global properties that enable job notifications for the Completed and Failed statuses;
        /// with them saved, finishing the master job in the first test queues a
        /// FinishedMasterJobNotificationsTransaction.
        /// </summary>
        private const string SmtpOnCompletion =
            "<Properties><JobNotificationSMTP Enable=\"yes\"><JobStatus>Completed|Failed</JobStatus><server>127.0.0.1</server><port>1</port>" +
            "<from>am@example.com</from><to>ops@example.com</to></JobNotificationSMTP></Properties>";

        [Fact]
        public void MasterJobIsActivatedThenFinishedIntoHistoryWithItsNotificationQueued()
        {
            using (var store = new JobsDatastore())
            {
                // Saved after the store is built and before any report, so the notification
                // settings are in the datastore by the time the finish transaction is processed.
                Assert.True(SettingDataAccess.TrySaveSetting(store.Client, SettingType.GLOBALPROPERTIES, string.Empty, XmlOperations.CreateDocument(SmtpOnCompletion), Guid.Empty));
                Guid task = Guid.NewGuid();

                // The first Active report of an agent job moves the master job from the Queued
                // status the constructor set to Active.
                Result result = store.Report(JobStatusType.Active, JobStatusType.Active, task, out _);
                Assert.True(result, result.Error);
                Assert.Equal(JobStatusType.Active, store.MasterJobStatus());
                Assert.Equal(JobStatusType.Active, store.AgentJobStatus());

                // A Completed report finishes the agent job at once, but the master job stays put:
                // the workflow only queues exactly one FinishMasterJobTransaction carrying this
                // master job's id.
                result = store.Report(JobStatusType.Completed, JobStatusType.Completed, task, out _);
                Assert.True(result, result.Error);
                Assert.Equal(JobStatusType.Completed, store.AgentJobStatus());
                var finish = Assert.IsType<FinishMasterJobTransaction>(Assert.Single(store.Queued));
                Assert.Equal(store.MasterJobId, finish.MasterJobId);

                // ProcessQueued runs the finish transaction, which moves both the master job and
                // its agent job into the history tables, and the handler then queues the
                // notification transaction; it is the only queued item because ProcessQueued
                // cleared the list before running.
                store.ProcessQueued();
                Assert.Equal(JobStatusType.Unknown, store.MasterJobStatus());
                Assert.Equal(JobStatusType.Completed, store.MasterJobStatus(history: true));
                Assert.Equal(JobStatusType.Completed, store.AgentJobStatus(history: true));
                var notification = Assert.IsType<FinishedMasterJobNotificationsTransaction>(Assert.Single(store.Queued));
                Assert.Equal(store.MasterJobId, notification.MasterJobId);
            }
        }

        [Fact]
        public void AbortedMasterJobFinishesItsWaitingAgentJobsAndGoesToHistory()
        {
            using (var store = new JobsDatastore())
            {
                // Loaded from the live table (false), where the master job is still Queued and its
                // agent job has never reported.
                Assert.True(MasterJob.TryLoad(store.Client, store.MasterJobId, false, out MasterJob masterJob).HasRecordsAffected);

                // The abort leaves the master job in Aborting, finishes its waiting agent job in
                // place, and writes exactly one Audit_Log row keyed by the master job id in the
                // string form ToELROVANString gives.
                Result result = MasterJobWorkflows.TryAbort(store.Client, masterJob);
                Assert.True(result, result.Error);
                Assert.Equal(JobStatusType.Aborting, store.MasterJobStatus());
                // the agent job never ran a task: its finish status is calculated from no task statistics
                Assert.True(store.AgentJobStatus().InFinishedState());
                Assert.Equal(1, Rows.Count("Audit_Log", "ObjectId = @id", "@id", store.MasterJobId.ToELROVANString()));

                // The queued transactions complete the abort: the master job leaves tblMasterJob,
                // and in history it has a finished status equal to the status of its agent job.
                store.ProcessQueued();
                Assert.Equal(JobStatusType.Unknown, store.MasterJobStatus());
                Assert.True(store.MasterJobStatus(history: true).InFinishedState());
                Assert.Equal(store.MasterJobStatus(history: true), store.AgentJobStatus(history: true));
            }
        }

        [Fact]
        public void AgentJobAssignedToAnotherAgentMovesItsMasterJobThere()
        {
            using (var store = new JobsDatastore())
            {
                // The new agent row has no ScheduleGuid; the reassignment is expected to set one,
                // along with moving srvJob's AgentGUID and the master job's Who to PC2.
                Guid otherAgent = Rows.Agent("PC2");

                Result result = AgentJobWorkflows.TryAssignAgent(store.Client, store.AgentJobId, store.MasterJobId, new AgentMetaData(otherAgent, "PC2"));
                Assert.True(result, result.Error);
                // No WHERE clause is needed, since the datastore holds a single agent job and a
                // single master job.
                Assert.Equal(otherAgent.ToString(), Rows.Scalar("SELECT AgentGUID FROM srvJob").ToString());
                Assert.Equal("PC2", Rows.Scalar("SELECT Who FROM tblMasterJob"));
                Assert.NotNull(Rows.Scalar("SELECT ScheduleGuid FROM Agent WHERE Id = @id", "@id", otherAgent));
            }
        }

        [Fact]
        public void FinishedMasterJobIsExportedWithItsAgentJobs()
        {
            using (var store = new JobsDatastore())
            {
                // A Failed report also finishes the job, so after ProcessQueued the master job
                // exists only in history, and TryLoad is told to read it from there (true).
                Assert.True(store.Report(JobStatusType.Active, JobStatusType.Active, Guid.NewGuid(), out _));
                Assert.True(store.Report(JobStatusType.Failed, JobStatusType.Failed, Guid.NewGuid(), out _));
                store.ProcessQueued();
                Assert.True(MasterJob.TryLoad(store.Client, store.MasterJobId, true, out MasterJob masterJob).HasRecordsAffected);

                // The export of the finished job has an ExportMasterJob root and contains both the
                // module name and the agent name.
                Result result = MasterJobWorkflows.TryExport(store.Client, true, true, masterJob, out XmlDocument report);
                Assert.True(result, result.Error);
                Assert.Equal("ExportMasterJob", report.DocumentElement.Name);
                Assert.Contains("Install Office", report.OuterXml);
                Assert.Contains("PC1", report.OuterXml);
            }
        }

        [Fact]
        public void RunbookRunToItsEndIsFinishedInHistoryWithItsStopTime()
        {
            using (var store = new JobsDatastore())
            {
                // RunRunbook invokes a two-module runbook on PC1 and completes each runbook job in
                // turn, processing the queued transactions after each job.
                Guid runbookMasterJob = store.RunRunbook();

                // Both runbook jobs end in history under the runbook master job, and the runbook
                // master job itself is in history as Completed with a stop time.
                Assert.Equal(2, Rows.Count("tblMasterJobHistory", "RunBookJob_Guid = @id", "@id", runbookMasterJob));
                Assert.Equal(1, Rows.Count("tblMasterJobHistory", "Guid = @id AND Status = @status AND StopDateTime IS NOT NULL",
                    "@id", runbookMasterJob, "@status", (int)JobStatusType.Completed));
            }
        }

        [Fact]
        public void FinishedRunbookIsExportedWithItsRunbookJobsAndTheyCanBePutOnHold()
        {
            using (var store = new JobsDatastore())
            {
                Guid runbookMasterJob = store.RunRunbook();
                Assert.True(MasterJob.TryLoad(store.Client, runbookMasterJob, true, out MasterJob masterJob).HasRecordsAffected);

                // The runbook master job is loaded from history, so the export covers the finished
                // runbook and its two finished runbook jobs.
                Result result = MasterJobWorkflows.TryExport(store.Client, true, true, masterJob, out XmlDocument report);
                Assert.True(result, result.Error);
                // the runbook master job, then each runbook job with its agent job
                Assert.Equal(3, report.SelectNodes("//MasterJob").Count);
                // Each of the two runbook jobs lists PC1 in its agent information, so two Agent
                // nodes named PC1 are found under MasterJob elements.
                Assert.Equal(2, report.SelectNodes("//MasterJob/AgentsInformation/Agent[Name='PC1']").Count);
                // the same finished runbook jobs, for a recurring runbook that scheduled nothing
                result = RecurringMasterJobWorkflows.TryPutOnHold(store.Client, Guid.NewGuid(), runbookMasterJob);
                Assert.True(result, result.Error);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RunbookMasterJobCleanupDeletesTheObsoleteRows(bool history)
        {
            using (var store = new JobsDatastore())
            {
                // With history, the master job is first completed and finished, so its row in
                // tblMasterJobHistory is marked obsolete; without history, the still-queued row in
                // tblMasterJob is marked.
                if (history)
                {
                    Assert.True(store.Report(JobStatusType.Active, JobStatusType.Active, Guid.NewGuid(), out _));
                    Assert.True(store.Report(JobStatusType.Completed, JobStatusType.Completed, Guid.NewGuid(), out _));
                    store.ProcessQueued();
                }
                Rows.Execute("UPDATE " + (history ? "tblMasterJobHistory" : "tblMasterJob") + " SET Obsolete = 1");

                // The cleanup removes the obsolete row from the table it was marked in, and the
                // status read then finds no row, giving Unknown.
                Result result = RunbookMasterJobWorkflows.TryCleanupSelectedRunbookMasterJobs(store.Client, Guid.Empty, "cleanup", history);
                Assert.True(result, result.Error);
                Assert.Equal(JobStatusType.Unknown, store.MasterJobStatus(history));
            }
        }

        [Fact]
        public void HistoryCleanupRemovesTheAgentJobsOfFinishedMasterJobs()
        {
            using (var store = new JobsDatastore())
            {
                Assert.True(store.Report(JobStatusType.Active, JobStatusType.Active, Guid.NewGuid(), out _));
                Assert.True(store.Report(JobStatusType.Completed, JobStatusType.Completed, Guid.NewGuid(), out _));
                store.ProcessQueued();
                // The selection step writes master job ids into a work table that the test
                // creates; CHAR(36) fits a Guid in its 36-character text form.
                Rows.Execute("CREATE TABLE cleanup (Guid CHAR(36))");

                // Selecting from history (true) finds the one finished master job, so exactly one
                // id lands in the cleanup table.
                Result result = MasterJobWorkflows.TrySelectMasterJobsToDelete(store.Client, Guid.Empty, "cleanup", 100, true);
                Assert.True(result, result.Error);
                Assert.Equal(1, Rows.Count("cleanup"));
                // Deleting the selected master jobs also removes their agent jobs, which leaves
                // srvJobHistory empty.
                result = MasterJobWorkflows.TryCleanupSelectedMasterJobs(store.Client, Guid.Empty, "cleanup", true);
                Assert.True(result, result.Error);
                Assert.Equal(0, Rows.Count("srvJobHistory"));
            }
        }
    }
}
