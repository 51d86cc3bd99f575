using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.Updater.TaskletUploader;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using Xunit;
using static ELROVAN.DataAccess.Datastore;

namespace AddOnImporter.Tests.AmDataAccess
{
    /// <summary>
    /// A test database from the shipped schema with a pooled client of the product; the DB level (dbinfo) is set and
    /// read back through the installer's own gate (TaskletUpdaterHelper.IsDBLevelOKForAddOns).
    /// </summary>
    internal sealed class AmDb : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();
        private IDbClient _client;

        public IDbClient Client { get { return _client; } }

        public AmDb(int dbLevel = 64)
        {
            Assert.True(ClientPool.TryGetClient(out _client));
            Execute("INSERT INTO dbinfo (dblevel) VALUES (" + dbLevel + ")");
            new TaskletUpdaterHelper().IsDBLevelOKForAddOns(_client);
        }

        /// <summary>
        /// Tables and views of the schema file's "Master jobs and agent jobs" section (issue 9's part), as far as these tests
        /// use them, made only where the schema file doesn't have them yet: the master jobs are kept once (tblMasterJob)
        /// and read under the names of the other data access pieces (schedulerMasterJobs, srvMasterJob).
        /// </summary>
        public void AddJobsSectionTables()
        {
            const string masterJob = "Guid CHAR(36) NOT NULL PRIMARY KEY, Name VARCHAR(255), Description VARCHAR(255), RecurringJobSchedule_Guid CHAR(36), " +
                "ScheduleDateTime VARCHAR(50), IsRecurring BOOL NOT NULL DEFAULT 0, IsNow BOOL NOT NULL DEFAULT 0, IsLocalTime BOOL NOT NULL DEFAULT 0, " +
                "IsWol BOOL NOT NULL DEFAULT 0, IsRunBook BOOL NOT NULL DEFAULT 0, RecurringSchedule LONGBLOB, Who VARCHAR(255), WhoGuids LONGBLOB, " +
                "WhoGroup BOOL NOT NULL DEFAULT 0, Tasks LONGBLOB, Module_Guid CHAR(36), Module_Name VARCHAR(255), Status INT NOT NULL DEFAULT 0, " +
                "Active BOOL NOT NULL DEFAULT 0, Enabled BOOL NOT NULL DEFAULT 1, Flags INT NOT NULL DEFAULT 0, JobInvoker_Guid CHAR(36), " +
                "JobInvoker INT NOT NULL DEFAULT 0, JobInvokerInfo VARCHAR(255), IsProject BOOL NOT NULL DEFAULT 0, IsUseCachedJob BOOL NOT NULL DEFAULT 0, " +
                "IsUseGroupPolicy BOOL NOT NULL DEFAULT 0, SavedDateTime BOOL NOT NULL DEFAULT 0, OriginalDateTime DATETIME, StartDateTime DATETIME, " +
                "StopDateTime DATETIME, IsScheduledInParallel BOOL NOT NULL DEFAULT 0, IsTeam BOOL NOT NULL DEFAULT 0, Timeout INT NOT NULL DEFAULT 0, " +
                "IsRunBookJob BOOL NOT NULL DEFAULT 0, RunBookJob_Guid CHAR(36), RunBookProperties LONGBLOB";
            const string scheduler = "SELECT Guid AS MasterJobGuid, Name AS Description, Status, Status AS JobStatus, Enabled, Flags, ScheduleDateTime, IsNow, " +
                "IsLocalTime, IsWol AS IsWOL, IsRecurring, RecurringJobSchedule_Guid AS RecurringJobGuid, RecurringSchedule, Who, WhoGuids, IsTeam, IsProject, " +
                "IsRunBook, IsRunBookJob, RunBookJob_Guid AS RunBookJobGuid, IsScheduledInParallel, Timeout, Module_Guid AS ModuleGuid, Module_Name AS ModuleName, " +
                "StartDateTime, StopDateTime, Tasks FROM ";
            const string srv = "SELECT Guid AS MasterJobGUID, Description, ScheduleDateTime, IsRecurring, IsNow, IsLocalTime, Status, Flags, IsScheduledInParallel, " +
                "JobInvoker, JobInvokerInfo, Module_Name AS ModuleName, RecurringJobSchedule_Guid AS RecurringJobGuid, RunBookJob_Guid AS RunBookJobGuid FROM ";
            const string job = "JobGUID CHAR(36) NOT NULL PRIMARY KEY, MasterJobGUID CHAR(36) NOT NULL, AgentGUID CHAR(36), AgentName VARCHAR(255), " +
                "IsObsolete BOOL NOT NULL DEFAULT 0, CSN INT NOT NULL DEFAULT 0, JSN INT NOT NULL DEFAULT 0, Tasks LONGBLOB, StartDateTime DATETIME, " +
                "StopDateTime DATETIME, Status INT NOT NULL DEFAULT 0, ActiveTaskGUID CHAR(36), CurrentActivity VARCHAR(255)";
            foreach (string sql in new[]
            {
                "CREATE TABLE IF NOT EXISTS tblMasterJob (" + masterJob + ")", "CREATE TABLE IF NOT EXISTS tblMasterJobHistory (" + masterJob + ")",
                "CREATE VIEW IF NOT EXISTS schedulerMasterJobs AS " + scheduler + "tblMasterJob", "CREATE VIEW IF NOT EXISTS schedulerMasterJobsHistory AS " + scheduler + "tblMasterJobHistory",
                "CREATE VIEW IF NOT EXISTS srvMasterJob AS " + srv + "tblMasterJob", "CREATE VIEW IF NOT EXISTS srvMasterJobHistory AS " + srv + "tblMasterJobHistory",
                "CREATE TABLE IF NOT EXISTS srvJob (" + job + ")", "CREATE TABLE IF NOT EXISTS srvJobHistory (" + job + ")",
                "CREATE TABLE IF NOT EXISTS JobStats (ID CHAR(36) NOT NULL PRIMARY KEY, JobID CHAR(36), TaskID CHAR(36), AgentID CHAR(36), MasterJobID CHAR(36), Status INT NOT NULL DEFAULT 0, EndDateTime DATETIME)",
                "CREATE TABLE IF NOT EXISTS CHANGES (RowId CHAR(36) NOT NULL PRIMARY KEY, AgentId CHAR(36) NOT NULL, CSN INT NOT NULL DEFAULT 0, FJSN INT NOT NULL DEFAULT 0, " +
                    "LJSN INT NOT NULL DEFAULT 0, ParentCSN INT NOT NULL DEFAULT 0, ParentLJSN INT NOT NULL DEFAULT 0, IsActive BOOL NOT NULL DEFAULT 0, StartDateTime DATETIME, StopDateTime DATETIME, ProcessGuid CHAR(36))",
                "CREATE TABLE IF NOT EXISTS tblProjects (GUID CHAR(36) NOT NULL PRIMARY KEY, strName VARCHAR(255), strDescription TEXT, ysnEnabled BOOL NOT NULL DEFAULT 1, imgProperties LONGBLOB, FolderGUID CHAR(36))",
                "CREATE TABLE IF NOT EXISTS tblRunBooks (GUID CHAR(36) NOT NULL PRIMARY KEY, strName VARCHAR(255), strDescription TEXT, ysnEnabled BOOL NOT NULL DEFAULT 1, imgProperties LONGBLOB, FolderGUID CHAR(36))",
                "CREATE TABLE IF NOT EXISTS managementaccess (login VARCHAR(255) NOT NULL PRIMARY KEY, password VARCHAR(255), type INT, flagfield BIGINT NOT NULL DEFAULT 0, options LONGBLOB, seclastaccess DATETIME)",
                "CREATE TABLE IF NOT EXISTS PersistedSetting (Name VARCHAR(255) NOT NULL, Value LONGTEXT)",
            })
            {
                Execute(sql);
            }
        }

        /// <summary>Asserts a result of the data access succeeded, with its error as the message.</summary>
        public static void Ok(Result result)
        {
            Assert.True(result, result == null ? "null result" : result.Error);
        }

        /// <summary>A SQL literal of the text's UTF-16 bytes, as the product stores its XML blobs.</summary>
        public static string Utf16(string text)
        {
            return "0x" + BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes(text)).Replace("-", "");
        }

        public void Execute(string sql)
        {
            using (IDbCommand command = _client.GetCommand())
            {
                command.CommandText = sql;
                Result result = _client.TryExecute(command);
                Assert.True(result, sql + ": " + result.Error);
            }
        }

        public List<object[]> Rows(string sql)
        {
            var rows = new List<object[]>();
            using (IDbCommand command = _client.GetCommand())
            {
                command.CommandText = sql;
                Result result = _client.TryExecuteReader(command, out IDataReader reader);
                Assert.True(result, sql + ": " + result.Error);
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                _client.CloseReader(ref reader);
            }
            return rows;
        }

        public object Scalar(string sql)
        {
            List<object[]> rows = Rows(sql);
            return rows.Count == 0 ? null : rows[0][0];
        }

        public void Dispose()
        {
            ClientPool.ReturnClient(ref _client);
            _database.Dispose();
        }
    }
}
