/*
 * Drives the job data access through the life of master and agent jobs on an AmDb database. A
 * master job is created, activated, finished and counted. An agent job moves from scheduled to
 * running to finished, and is then read from the history tables after the test copies its rows
 * there. Logs, query results, change sets and web console commands are stored and read back. Two
 * further checks cover a log's time text under another culture and a query image round trip. Rows
 * the data access does not create itself, such as agents, history rows or finished master jobs,
 * are inserted by plain SQL before the calls that read them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Files;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.Entities.Files;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.Query;
using ELROVAN.AutomationManager.Entities.SnapshotIntelligence;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.AmDataAccess
{
    /// <remarks>Each piece of MasterJobDataAccess runs on the tables its own SQL names (the schema's Master jobs section:
    /// the master jobs are kept once, in tblMasterJob, under the names of the other pieces).</remarks>
    public class JobsDataAccessTests
    {
        [Fact]
        public void MasterJobsAreCreatedActivatedFinishedAndCounted()
        {
            using (var db = new AmDb())
            {
                // The schedule text carries a leading and a trailing space, and the row check
                // below expects it stored trimmed.
                var masterJob = new MasterJobEntity
                {
                    MasterJobGuid = Guid.NewGuid(), Description = "Deploy", ScheduleDateTime = " 20240101120000 ", IsNow = true, ModuleGuid = Guid.NewGuid(),
                    ModuleName = "Deploy module", Tasks = XmlOperations.CreateDocument("<Tasks><Task/></Tasks>"), WhoGuids = new List<Guid> { Guid.NewGuid() }, Who = "pc1",
                };
                AmDb.Ok(MasterJobDataAccess.TryCreate(db.Client, masterJob));
                AmDb.Ok(MasterJobDataAccess.TryActivate(db.Client, masterJob.MasterJobGuid));
                // A temporary project is created for the master job's module before the finish;
                // the PROJECT_MODULES count below expects the finish to remove it.
                AmDb.Ok(ProjectModulesDataAccess.TryCreateTemporaryProject(db.Client, masterJob.MasterJobGuid, new[] { masterJob.ModuleGuid }));
                AmDb.Ok(MasterJobDataAccess.TryFinish(db.Client, masterJob.MasterJobGuid, JobStatusType.Completed, true));
                object[] row = db.Rows("SELECT Name, ScheduleDateTime, Status, Active, StartDateTime IS NOT NULL, Who FROM tblMasterJob")[0];
                // The provider returns integer expressions such as StartDateTime IS NOT NULL as
                // long, so longs are narrowed to int before the comparison.
                Assert.Equal(new object[] { "Deploy", "20240101120000", (int)JobStatusType.Completed, true, 1, "pc1" }, row.Select(v => v is long l ? (object)(int)l : v));
                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM PROJECT_MODULES")));   // the temporary project goes with the finished job

                Guid finished = Guid.NewGuid();
                // A master job that exists only in the history table, with status Aborted, is
                // still found by TryGetJobStatus.
                db.Execute($"INSERT INTO tblMasterJobHistory (Guid, Name, Status) VALUES ('{finished}', 'done', {(int)JobStatusType.Aborted})");
                AmDb.Ok(MasterJobDataAccess.TryGetJobStatus(db.Client, finished, out JobStatusType status));
                Assert.Equal(JobStatusType.Aborted, status);
                AmDb.Ok(MasterJobDataAccess.TryGetActiveData(db.Client, masterJob.MasterJobGuid, true, out MasterJobEntity data));
                Assert.Equal(new object[] { "Deploy", "Deploy module", 1, "Tasks" }, new object[] { data.Description, data.ModuleName, data.WhoGuids.Count, data.Tasks.DocumentElement.Name });
                // The count over all stages is 2, the active job plus the history row; the Active
                // stage with the JobStatus = 3 filter counts 0.
                AmDb.Ok(MasterJobDataAccess.TryCountRecords(db.Client, string.Empty, MasterJobDataAccess.JobStageEnum.All, out int all));
                AmDb.Ok(MasterJobDataAccess.TryCountRecords(db.Client, "WHERE JobStatus = 3", MasterJobDataAccess.JobStageEnum.Active, out int aborted));
                Assert.Equal(new[] { 2, 0 }, new[] { all, aborted });
            }
        }

        [Fact]
        public void AgentJobsRunThroughTheirStatesIntoHistory()
        {
            using (var db = new AmDb())
            {
                Guid masterJob = Guid.NewGuid(), agent = Guid.NewGuid(), task = Guid.NewGuid();
                // The master job and agent rows that the new agent job refers to are inserted
                // first.
                db.Execute($"INSERT INTO srvMasterJob (MasterJobGUID, Status, IsLocalTime, IsNow) VALUES ('{masterJob}', 1, 0, 1)");
                db.Execute($"INSERT INTO Agents (ID, Name, WTCOffset) VALUES ('{agent}', 'pc1', 60)");

                // TryCreate returns the new job's id; the job reads as Scheduled and is already
                // counted by the count that includes jobs scheduled now.
                AmDb.Ok(JobsDataAccess.TryCreate(db.Client, new JobEntity { MasterJobGuid = masterJob, AgentGuid = agent, AgentName = "pc1" }, out Guid job));
                AmDb.Ok(JobsDataAccess.TryGetJobStatus(db.Client, job, out JobStatusType status));
                Assert.Equal(JobStatusType.Scheduled, status);
                AmDb.Ok(JobsDataAccess.TryCountActiveJobsInclScheduledNow(db.Client, agent, out int scheduledNow));
                Assert.Equal(1, scheduledNow);

                AmDb.Ok(JobsDataAccess.TryStart(db.Client, job));
                AmDb.Ok(JobsDataAccess.TryCountActiveJobs(db.Client, agent, out int running));
                Assert.Equal(1, running);
                // The task XML with Status 4 is what the history read at the end must return.
                AmDb.Ok(JobsDataAccess.TryUpdateTasks(db.Client, job, new JobTaskEntity { ActiveTaskGuid = task, Activity = "copying", TasksXml = XmlOperations.CreateDocument("<Tasks><Task Status=\"4\"/></Tasks>") }));
                var stats = new JobStatisticEntity { JobGuid = job, MasterJobGuid = masterJob, AgentGuid = agent, TaskGuid = task, TaskStatus = JobStatusType.Active };
                AmDb.Ok(JobStatsDataAccess.TryUpdate(db.Client, stats));          // first report: inserted
                stats.TaskStatus = JobStatusType.Completed;
                AmDb.Ok(JobStatsDataAccess.TryUpdate(db.Client, stats));          // then updated
                // A single group with the final status and count 1 shows that the second report
                // updated the first instead of adding a row.
                Assert.Equal(new object[] { (int)JobStatusType.Completed, 1L }, db.Rows("SELECT Status, COUNT(*) FROM JobStats GROUP BY Status")[0]);

                AmDb.Ok(JobsDataAccess.TryFinish(db.Client, job, JobStatusType.Completed));
                AmDb.Ok(JobsDataAccess.TryGetJobDetails(db.Client, job, false, out JobDetailEntity details));
                // The agent job reads Completed while the master job keeps its inserted status,
                // since only the agent job was finished.
                Assert.Equal(new object[] { JobStatusType.Completed, JobStatusType.Active, agent }, new object[] { details.AgentJobStatus, details.MasterJobStatus, details.AgentGuid });

                // housekeeping moves the finished jobs into the history tables
                db.Execute("INSERT INTO srvJobHistory SELECT * FROM srvJob");
                db.Execute("INSERT INTO srvMasterJobHistory SELECT * FROM srvMasterJob");
                // Once the active rows are deleted, the reads below can only be served from the
                // history tables; srvMasterJob is copied but left in place.
                db.Execute("DELETE FROM srvJob");
                // The status comes from the history row, with the value the finish set.
                AmDb.Ok(JobsDataAccess.TryGetJobStatus(db.Client, job, out status));
                Assert.Equal(JobStatusType.Completed, status);
                AmDb.Ok(JobsDataAccess.TryGetHistoryData(db.Client, job, true, out JobEntity history));
                // The history keeps the agent name, the task XML from TryUpdateTasks, and a stop
                // time set by the finish.
                Assert.Equal(new object[] { "pc1", "4", true }, new object[] { history.AgentName, history.Tasks.SelectSingleNode("Tasks/Task/@Status").Value, history.StopTime.HasValue });
                AmDb.Ok(JobsDataAccess.TryGetAgentsOfMasterJob(db.Client, masterJob, out List<Guid> agents));
                Assert.Equal(agent, Assert.Single(agents));
            }
        }

        [Fact]
        public void LogsQueryResultsChangeSetsAndWebConsoleCommandsAreKept()
        {
            using (var db = new AmDb())
            {
                Guid masterJob = Guid.NewGuid(), agent = Guid.NewGuid(), query = Guid.NewGuid();

                // a log's file is kept in file blocks and restored through its log id
                var log = new LogEntity { LogGuid = Guid.NewGuid(), JobGuid = Guid.NewGuid(), FileGuid = Guid.NewGuid(), DateTime = DateTime.Now, FileSize = 5, Type = 1 };
                // The content is stored under FileGuid first, and the log row then points to it,
                // so TryRestoreLogFile can find the blocks from the log id alone.
                AmDb.Ok(FilesDataAccess.TryStoreFile(db.Client, log.FileGuid, new MemoryStream(new byte[] { 1, 2, 3, 4, 5 })));
                AmDb.Ok(LogsDataAccess.TryInsertLog(db.Client, log));
                using (var target = new MemoryStream())
                {
                    AmDb.Ok(LogsDataAccess.TryRestoreLogFile(db.Client, target, log.LogGuid));
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, target.ToArray());
                }

                // query results of the agent jobs
                AmDb.Ok(QueryResultsDataAccess.TryInsertQueryResult(db.Client, new QueryResultEntity { MasterJobID = masterJob, AgentID = agent, AgentName = "pc1", QueryID = query, Var = "os", Val = "Linux" }, 1));
                // The element order passed as 1 is stored in elementOrder and used here to pick
                // the row.
                Assert.Equal("Linux", db.Scalar("SELECT VAL FROM _RESAGENTQUERYRESULTS WHERE elementOrder = 1"));

                // change sets
                AmDb.Ok(ChangeSetsDataAccess.TryGetNewCSN(db.Client, agent, out int csn));
                // ParentCSN is one below the CSN, which is 0 for the first set.
                var changeSet = new ChangeSetEntity { RowId = Guid.NewGuid(), CSN = csn, ParentCSN = csn - 1, IsActive = true };
                AmDb.Ok(ChangeSetsDataAccess.TryInsertChangeSet(db.Client, agent, changeSet));
                AmDb.Ok(ChangeSetsDataAccess.TryGetNewCSN(db.Client, agent, out int next));
                Assert.Equal(new[] { 1, 2 }, new[] { csn, next });
                AmDb.Ok(ChangeSetsDataAccess.TryGetActiveChangeSet(db.Client, agent, out ChangeSetEntity activeSet));
                Assert.Equal(changeSet.RowId, activeSet.RowId);
                // Closing by row id clears IsActive, yet the closed set is still returned as the
                // agent's last change set.
                AmDb.Ok(ChangeSetsDataAccess.TryCloseChangeSet(db.Client, changeSet.RowId));
                AmDb.Ok(ChangeSetsDataAccess.TryGetChangeSet(db.Client, agent, csn, out ChangeSetEntity closed));
                Assert.False(closed.IsActive);
                AmDb.Ok(ChangeSetsDataAccess.TryGetLastChangeSet(db.Client, agent, out Guid last));
                Assert.Equal(changeSet.RowId, last);

                // web console commands of master jobs
                Guid other = Guid.NewGuid();
                // Two commands for different master jobs are inserted; TryGetWebCommands returns
                // them keyed by master job id, with the XML as the tuple's second item.
                AmDb.Ok(WebConsoleCommandsDataAccess.TryInsertCommand(db.Client, XmlOperations.CreateDocument("<job id=\"1\"/>"), masterJob));
                AmDb.Ok(WebConsoleCommandsDataAccess.TryInsertCommand(db.Client, XmlOperations.CreateDocument("<job id=\"2\"/>"), other));
                AmDb.Ok(WebConsoleCommandsDataAccess.TryGetWebCommands(db.Client, out Dictionary<Guid, Tuple<WebConsoleCommand, XmlDocument>> commands));
                Assert.Equal("1", commands[masterJob].Item2.DocumentElement.GetAttribute("id"));
                // Deleting by both ids leaves the table empty.
                AmDb.Ok(WebConsoleCommandsDataAccess.TryDeleteCommands(db.Client, new[] { masterJob, other }));
                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM WebConsoleCommands")));
            }
        }

        [Fact]
        public void ALogInsertedUnderACultureWithAnotherTimeSeparatorKeepsItsTimeWithColons()
        {
            // The culture is saved before the database is created and restored in finally, so a
            // failing insert cannot leave later code under fi-FI.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            using (var db = new AmDb())
            {
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");   // time separator "."
                    var log = new LogEntity { LogGuid = Guid.NewGuid(), JobGuid = Guid.NewGuid(), FileGuid = Guid.NewGuid(), DateTime = new DateTime(2024, 5, 6, 7, 8, 9), FileSize = 5, Type = 1 };
                    // The log time is written while fi-FI is current, and the text read below must
                    // still use colons.
                    AmDb.Ok(LogsDataAccess.TryInsertLog(db.Client, log));
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                }
                // The column is read as text: the date digits with no separators, a space, then
                // the time with colons.
                Assert.Equal("20240506 07:08:09", db.Scalar("SELECT DateTime FROM Log"));
            }
        }

        [Fact]
        public void QueryImageIsLoadedAsItWasStored()
        {
            using (var db = new AmDb())
            {
                // Nested elements with text make the OuterXml comparison cover structure and
                // content, not only the root.
                var image = XmlOperations.CreateDocument("<Query><Os>Linux</Os><Disk>C:</Disk></Query>");
                // TryInsertQueryImage returns the new row id, which is the only key used to load
                // the image back.
                AmDb.Ok(QueryImageDataAccess.TryInsertQueryImage(db.Client, new QueryImageEntity { MasterJobId = Guid.NewGuid(), QueryId = Guid.NewGuid(), AgentId = Guid.NewGuid(), AgentName = "pc1", Image = image }, out Guid id));
                AmDb.Ok(QueryImageDataAccess.TryGetQueryImage(db.Client, id, out XmlDocument loaded));
                Assert.Equal(image.DocumentElement.OuterXml, loaded.DocumentElement.OuterXml);
            }
        }
    }
}
