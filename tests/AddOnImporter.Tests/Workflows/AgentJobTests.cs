/*
 * Tests `AgentJobWorkflows` on a `JobsDatastore`, which supplies a client, an agent, a master job
 * and an agent job. `store.Report` moves the agent job and one task to a status. Finishing work
 * queues transactions that take effect only when `ProcessQueued` runs. Results are checked with
 * SQL through `Rows`.
 */
using System;
using System.IO;
using ELROVAN.AutomationManager.DataAccess.Files;
using ELROVAN.AutomationManager.Entities.Files;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Workflows
{
    /// <summary>Agent jobs: the agent's updates, their abort, cancel and time-out, and the clean-up of finished jobs.</summary>
    public class AgentJobTests
    {
        /// <summary>
        /// Each way of ending a running agent job is paired with the status it must leave on the
        /// agent job, its task statistic and the master job.
        /// </summary>
        [Theory]
        [InlineData("abort", JobStatusType.Aborted)]
        [InlineData("cancel", JobStatusType.Cancelled)]
        [InlineData("timeout", JobStatusType.Timeout)]
        public void RunningAgentJobEndsWithItsRunningTaskAndFinishesTheMasterJob(string end, JobStatusType expected)
        {
            using (var store = new JobsDatastore())
            {
                Guid task = Guid.NewGuid();
                // The agent job is reported running with one task, whose id is kept to check its
                // statistics row afterwards.
                Assert.True(store.Report(JobStatusType.Active, JobStatusType.Active, task, out AgentJobStatusResult status));
                Assert.Equal(JobStatusType.Active, store.AgentJobStatus());

                Result result;
                switch (end)
                {
                    case "abort":
                        // Aborting takes the whole job entity, including its Tasks XML; this is
                        // read from srvJob with MySQL's `CONVERT ... USING utf16le` to get it as
                        // UTF-16 text.
                        result = AgentJobWorkflows.TryAbort(store.Client, new JobEntity { JobGuid = store.AgentJobId, MasterJobGuid = store.MasterJobId, AgentGuid = store.AgentId,
                            Tasks = XmlOperations.CreateDocument((string)Rows.Scalar("SELECT CONVERT(Tasks USING utf16le) FROM srvJob")) });
                        break;
                    case "cancel":
                        result = AgentJobWorkflows.TryCancel(store.Client, store.AgentJobId, DateTime.UtcNow, false);
                        break;
                    default:
                        result = AgentJobWorkflows.TryTimeout(store.Client, store.AgentJobId, DateTime.UtcNow, false);
                        break;
                }

                Assert.True(result, result.Error);
                Assert.Equal(expected, store.AgentJobStatus());
                // The running task's row in JobStats takes the same ending status as the job.
                Assert.Equal(expected, (JobStatusType)Convert.ToInt32(Rows.Scalar("SELECT Status FROM JobStats WHERE TaskID = @task", "@task", task)));
                // Ending the agent job queues exactly one transaction, the one that finishes the
                // master job; the master job's history status is only set after `ProcessQueued`.
                Assert.IsType<FinishMasterJobTransaction>(Assert.Single(store.Queued));
                store.ProcessQueued();
                Assert.Equal(expected, store.MasterJobStatus(history: true));
            }
        }

        [Fact]
        public void RunningAgentJobOfAnActiveMasterJobIsReportedActive()
        {
            using (var store = new JobsDatastore())
            {
                // A single running report leaves the master job Active and returns
                // `AgentJobStatusResult.Active`.
                Assert.True(store.Report(JobStatusType.Active, JobStatusType.Active, Guid.NewGuid(), out AgentJobStatusResult status));
                Assert.Equal(JobStatusType.Active, store.MasterJobStatus());
                Assert.Equal(AgentJobStatusResult.Active, status);
            }
        }

        [Fact]
        public void FinishedAgentJobsTheirStatisticsAndLogsAreCleanedUp()
        {
            using (var store = new JobsDatastore())
            {
                // The job is reported running and then completed with another task, giving two
                // statistics rows; `ProcessQueued` then finishes the master job.
                Assert.True(store.Report(JobStatusType.Active, JobStatusType.Active, Guid.NewGuid(), out _));
                Assert.True(store.Report(JobStatusType.Completed, JobStatusType.Completed, Guid.NewGuid(), out _));
                store.ProcessQueued();
                var log = new LogEntity { LogGuid = Guid.NewGuid(), JobGuid = store.AgentJobId, TaskGuid = Guid.NewGuid(), FileGuid = Guid.NewGuid(), DateTime = DateTime.UtcNow };
                Assert.True(LogsDataAccess.TryInsertLog(store.Client, log));
                Assert.True(FilesDataAccess.TryStoreFile(store.Client, log.FileGuid, new MemoryStream(new byte[] { 1, 2, 3 })));
                // The cleanup table has one `CHAR(36)` column, which `TrySelectJobs` fills with
                // the GUIDs of the selected jobs.
                Rows.Execute("CREATE TABLE cleanup (JobGUID CHAR(36))");
                // A cut-off of one day ahead makes every finished job older than it, so all of
                // them are selected.
                var filter = new JobResultsSettings { JobType = JobResultsType.All, WhoScope = JobResultsWhoScopeType.All, OlderThanUtcDate = DateTime.UtcNow.AddDays(1) };

                Result result = AgentJobWorkflows.TrySelectJobs(store.Client, Guid.Empty, filter, "cleanup", 100, true);
                Assert.True(result, result.Error);
                Assert.Equal(1, Rows.Count("cleanup"));
                // Both task reports are in the statistics history at this point.
                Assert.Equal(2, Rows.Count("tblJobStatsHistory"));
                // Cleanup runs in steps: statistics, logs, jobs, then files.
                Assert.True(AgentJobWorkflows.TryCleanupSelectedJobStats(store.Client, Guid.Empty, "cleanup", true));
                Assert.Equal(0, Rows.Count("tblJobStatsHistory"));
                Assert.True(AgentJobWorkflows.TryCleanupSelectedLogs(store.Client, Guid.Empty, "cleanup"));
                Assert.Equal(0, Rows.Count("Log"));
                result = AgentJobWorkflows.TryCleanupSelectedJobs(store.Client, Guid.Empty, "cleanup", true);
                Assert.True(result, result.Error);
                Assert.Equal(0, Rows.Count("srvJobHistory"));
                // The log's file block outlives the deleted jobs and logs; only `TryCleanupFiles`
                // removes it.
                Assert.Equal(1, Rows.Count("FileBlock"));
                Assert.True(AgentJobWorkflows.TryCleanupFiles(store.Client, Guid.Empty));
                Assert.Equal(0, Rows.Count("FileBlock"));
            }
        }
    }
}
