-- MariaDB/MySQL schema of the tables the installer's data access reads and writes,
-- written from the SQL of SettingDataAccess, DbLevelDataAccess, TaskletsDataAccess, AddOnsDataAccess,
-- HelpDataAccess, FilesDataAccess, ModuleTasksDataAccess, ModuleDataAccess and AuditsDataAccess.
-- Guids are CHAR(36) (MySqlConnector's default), booleans TINYINT(1), binary data LONGBLOB.

CREATE TABLE IF NOT EXISTS dbinfo (
  dblevel INT NOT NULL
);

-- What the database settings dialog's Test checks (DatabaseClientFactory): the tables WmdbVersion and
-- DatabaseContentGroup, and the MSIInstaller version of the database, at least 5.4.2.2.
CREATE TABLE IF NOT EXISTS WmdbVersion (
  ContentType VARCHAR(50) NOT NULL PRIMARY KEY,
  Version VARCHAR(50) NOT NULL
);

CREATE TABLE IF NOT EXISTS DatabaseContentGroup (
  ContentType VARCHAR(50) NOT NULL PRIMARY KEY
);

INSERT IGNORE INTO WmdbVersion (ContentType, Version) VALUES ('MSIInstaller', '5.4.2.2');

CREATE TABLE IF NOT EXISTS SettingData (
  SettingType INT NOT NULL,
  Target CHAR(36) NOT NULL,
  Value VARCHAR(4000) NULL,
  RowGuid CHAR(36) NULL,
  Data1 LONGBLOB NULL,
  Data2 LONGBLOB NULL,
  BinaryData LONGBLOB NULL,
  PRIMARY KEY (SettingType, Target)
);

-- CurrentDateTime is the server's UTC time at reading.
CREATE OR REPLACE VIEW Setting AS
  SELECT SettingType, Target, Value, RowGuid, Data1, Data2, BinaryData, UTC_TIMESTAMP() AS CurrentDateTime FROM SettingData;

CREATE TABLE IF NOT EXISTS customActionTasklets (
  identifier CHAR(36) NOT NULL PRIMARY KEY,
  name VARCHAR(255) NULL,
  verb VARCHAR(255) NULL,
  category VARCHAR(255) NULL,
  subject VARCHAR(255) NULL,
  version INT NOT NULL DEFAULT 0,
  description TEXT NULL,
  lastModifiedOn DATETIME NULL,
  minimumAutoUpgradableVersion INT NOT NULL DEFAULT 0,
  flags INT NOT NULL DEFAULT 0,
  licenseIconData LONGBLOB NULL,
  licenseIconKey TINYINT(1) NOT NULL DEFAULT 0,
  icon16Key VARCHAR(255) NULL,
  icon16Width INT NULL,
  icon32Key VARCHAR(255) NULL,
  icon32Width TINYINT(1) NOT NULL DEFAULT 0,
  enabled TINYINT(1) NOT NULL DEFAULT 1,
  verborder INT NOT NULL DEFAULT 0,
  settingsXML LONGBLOB NULL,
  settingsBig LONGBLOB NULL,
  actionXML LONGBLOB NULL,
  icon16 LONGBLOB NULL,
  icon32 LONGBLOB NULL,
  addOnGUID CHAR(36) NULL,
  helpFileGUID CHAR(36) NULL,
  helpFileContextID BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Addons (
  AddOnGUID CHAR(36) NOT NULL PRIMARY KEY,
  Name VARCHAR(255) NULL,
  LastModifiedOn DATETIME NULL,
  YearWeek INT NOT NULL DEFAULT 0,
  BuildVersion VARCHAR(50) NULL,
  Size INT NOT NULL DEFAULT 0,
  AddOn LONGTEXT NULL,
  HelpFileGUID CHAR(36) NULL,
  PackName VARCHAR(255) NULL,
  IsCorePackMember TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS HelpFiles (
  HelpFileGUID CHAR(36) NOT NULL PRIMARY KEY,
  FileName VARCHAR(260) NULL,
  CRC32 VARCHAR(8) NULL,
  DateTime VARCHAR(14) NULL,
  FileSize BIGINT NOT NULL DEFAULT 0,
  FileID CHAR(36) NULL
);

CREATE TABLE IF NOT EXISTS FileBlock (
  UniqueID CHAR(36) NOT NULL,
  BlockID INT NOT NULL,
  BlockData LONGBLOB NULL,
  LastBlock CHAR(36) NULL,
  RowIncluded TINYINT(1) NOT NULL DEFAULT 0,
  AgentId CHAR(36) NULL,
  PRIMARY KEY (UniqueID, BlockID)
);

CREATE TABLE IF NOT EXISTS ModuleTasksModule (
  ModuleGuid CHAR(36) NOT NULL,
  TaskTypeId CHAR(36) NOT NULL,
  PRIMARY KEY (ModuleGuid, TaskTypeId)
);

CREATE TABLE IF NOT EXISTS tblModules (
  GUID CHAR(36) NOT NULL PRIMARY KEY,
  strName VARCHAR(255) NULL,
  strDescription TEXT NULL,
  ysnEnabled TINYINT(1) NOT NULL DEFAULT 1,
  imgTasks LONGBLOB NULL,
  FolderGUID CHAR(36) NULL
);

-- The audit trail: [Audit].[Log] (one row per audited action) and [Audit].[Entry] (what was done). MySQL has
-- no schemas: DatabaseTableHelper.MapCommandText maps [Schema].[Table] to the table Schema_Table of this database.
CREATE TABLE IF NOT EXISTS Audit_Log (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  DateTimeUtc DATETIME NOT NULL,
  ObjectId VARCHAR(255) NULL,
  ObjectDescription TEXT NULL,
  WisdomLogin VARCHAR(255) NULL,
  WindowsLogin VARCHAR(255) NULL,
  ComputerName VARCHAR(255) NULL,
  ComputerDomain VARCHAR(255) NULL,
  IPAddresses TEXT NULL,
  MACAddresses TEXT NULL
);

CREATE TABLE IF NOT EXISTS Audit_Entry (
  AuditId CHAR(36) NOT NULL,
  ObjectTypeId INT NOT NULL,
  ActionTypeId VARCHAR(50) NOT NULL,
  ActionText VARCHAR(50) NULL,
  ActionDescription TEXT NULL,
  ActionObject VARCHAR(255) NULL
);

-- Repository: folders ($PREFIX$Folder), resources with their files, the modules of a project.
CREATE TABLE IF NOT EXISTS Folder (
  FolderId CHAR(36) NOT NULL PRIMARY KEY,
  FolderType INT NOT NULL,
  Name VARCHAR(255) NULL,
  ParentId CHAR(36) NULL
);

-- The resource's id is read as ID and as RESOURCEID.
CREATE TABLE IF NOT EXISTS RESOURCES (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  RESOURCEID CHAR(36) AS (ID) VIRTUAL,
  VENDOR VARCHAR(255) NULL,
  PRODUCTNAME VARCHAR(255) NULL,
  MSIPRODUCTCODE VARCHAR(50) NULL,
  COMMENT TEXT NULL,
  FOLDERID CHAR(36) NULL,
  RESOURCETYPE INT NOT NULL DEFAULT 0,
  ENABLED TINYINT(1) NOT NULL DEFAULT 1,
  VERSION VARCHAR(50) NULL,
  INFO LONGBLOB NULL,
  FILEID CHAR(36) NULL
);

CREATE OR REPLACE VIEW RESOURCE_FILE_VIEW AS
  SELECT ID, VENDOR, PRODUCTNAME, MSIPRODUCTCODE, COMMENT, FOLDERID, RESOURCETYPE, ENABLED, VERSION, INFO, FILEID FROM RESOURCES;

-- DATE as the help files' DateTime: yyyyMMddHHmmss.
CREATE TABLE IF NOT EXISTS FILES (
  FILEID CHAR(36) NOT NULL PRIMARY KEY,
  FILENAME VARCHAR(260) NULL,
  DATE VARCHAR(14) NULL,
  FILESIZE BIGINT NOT NULL DEFAULT 0,
  CRC32 VARCHAR(8) NULL,
  ATTRIBUTES INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS PROJECT_MODULES (
  Guid CHAR(36) NOT NULL PRIMARY KEY,
  ProjectGuid CHAR(36) NOT NULL,
  ModuleGuid CHAR(36) NOT NULL,
  `Order` INT NOT NULL DEFAULT 0,
  Enabled TINYINT(1) NOT NULL DEFAULT 1
);

-- Components registry: consoles ([ActivityInterface].[Console]); the members of teams with their explicit and
-- enabled flags (TeamMembersDataAccess; the Components section's tblTeamObject with these two columns).
CREATE TABLE IF NOT EXISTS ActivityInterface_Console (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  LogonDate DATETIME NULL,
  LogoffDate DATETIME NULL,
  Logoff TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tblTeamObject (
  EntityID CHAR(36) NOT NULL PRIMARY KEY,
  TeamID CHAR(36) NOT NULL,
  ObjectID CHAR(36) NOT NULL,
  IsTeam TINYINT(1) NOT NULL DEFAULT 0,
  IsExplicitMember TINYINT(1) NOT NULL DEFAULT 0,
  IsEnabledMember TINYINT(1) NOT NULL DEFAULT 1
);

-- Results of agent jobs: logs with their file reference, query results, web console commands.
-- DateTime as written: yyyyMMdd HH:mm:ss. The file of a log is its FileGuid.
CREATE TABLE IF NOT EXISTS Log (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  JobGuid CHAR(36) NULL,
  DateTime VARCHAR(20) NULL,
  LogGuid CHAR(36) NOT NULL,
  FileSize BIGINT NOT NULL DEFAULT 0,
  FileGuid CHAR(36) NULL,
  TaskGuid CHAR(36) NULL,
  Type INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE VIEW LogFileReference AS SELECT Id, FileGuid AS FileReferenceId FROM Log;

CREATE TABLE IF NOT EXISTS _RESAGENTQUERYRESULTS (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  MasterJobId CHAR(36) NOT NULL,
  AgentID CHAR(36) NULL,
  AgentName VARCHAR(255) NULL,
  QueryID CHAR(36) NULL,
  VAR VARCHAR(256) NULL,
  VAL VARCHAR(256) NULL,
  elementOrder INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS WebConsoleCommands (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  MasterID CHAR(36) NOT NULL,
  Command INT NOT NULL DEFAULT 0,
  HelperInfo LONGBLOB NULL
);

-- Security and trusts: role groups, trusts.
CREATE TABLE IF NOT EXISTS menudisabled (
  groupid INT NOT NULL,
  menuid INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tblTrusts (
  TrustId CHAR(36) NOT NULL PRIMARY KEY,
  SiteId CHAR(36) NOT NULL,
  SiteTypeId INT NOT NULL DEFAULT 0,
  RelatedSiteId CHAR(36) NOT NULL,
  RelatedSiteTypeId INT NOT NULL DEFAULT 0,
  IsActive TINYINT(1) NOT NULL DEFAULT 1
);

-- ===== Data access core (ELROVAN.DataAccess, AM tables manager) =====

-- ===== Components, repository, security (object model) =====

-- Teams (data: the team properties) and their members, agents or teams (TeamDataAccess).
CREATE TABLE IF NOT EXISTS tblTeam (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  name VARCHAR(255) NULL,
  description TEXT NULL,
  isGlobal TINYINT(1) NOT NULL DEFAULT 0,
  isStandard TINYINT(1) NOT NULL DEFAULT 0,
  data LONGBLOB NULL,
  createdByID CHAR(36) NULL,
  FolderGUID CHAR(36) NULL
);

-- Dispatchers (DispatcherDataAccess); the identity check of a dispatcher (DatabaseIdentityProvider) orders by dtmCreationDate.
CREATE TABLE IF NOT EXISTS Dispatchers (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  Name VARCHAR(50) NULL,
  Domain VARCHAR(50) NULL,
  OSName VARCHAR(100) NULL,
  OSVersion VARCHAR(50) NULL,
  ServicePack VARCHAR(50) NULL,
  Language INT NOT NULL DEFAULT 0,
  SystemInfo INT NOT NULL DEFAULT 0,
  SystemType INT NOT NULL DEFAULT 0,
  Validated TINYINT(1) NOT NULL DEFAULT 0,
  Status INT NOT NULL DEFAULT 0,
  CacheSize INT NOT NULL DEFAULT 0,
  FreeCacheSpace BIGINT NOT NULL DEFAULT 0,
  Version VARCHAR(50) NULL,
  IPAddress VARCHAR(255) NULL,
  IsSslUsed TINYINT(1) NOT NULL DEFAULT 0,
  MachineID VARCHAR(255) NULL,
  NetInfo LONGBLOB NULL,
  ProtocolEncryption TINYINT(1) NOT NULL DEFAULT 0,
  OSMinorVersion VARCHAR(10) NULL,
  OSBuildVersion VARCHAR(10) NULL,
  IsActive TINYINT(1) NOT NULL DEFAULT 1,
  DotNetRelease INT NOT NULL DEFAULT 0,
  Roles INT NOT NULL DEFAULT 0,
  WTCOffset INT NOT NULL DEFAULT 0,
  LastUpdated DATETIME NULL,
  Properties LONGBLOB NULL,
  UpdateGuid CHAR(36) NULL
);

ALTER TABLE Dispatchers ADD COLUMN IF NOT EXISTS dtmCreationDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;

-- ===== Master jobs and agent jobs (data access, workflows) =====

-- Repository items a job runs (ProjectDataAccess, RunbookDataAccess): tasks or properties as UTF-16 XML.
CREATE TABLE IF NOT EXISTS tblProjects (
  GUID CHAR(36) NOT NULL PRIMARY KEY,
  strName VARCHAR(255) NULL,
  strDescription TEXT NULL,
  ysnEnabled TINYINT(1) NOT NULL DEFAULT 1,
  imgProperties LONGBLOB NULL,
  FolderGUID CHAR(36) NULL
);

CREATE TABLE IF NOT EXISTS tblRunBooks (
  GUID CHAR(36) NOT NULL PRIMARY KEY,
  strName VARCHAR(255) NULL,
  strDescription TEXT NULL,
  ysnEnabled TINYINT(1) NOT NULL DEFAULT 1,
  imgProperties LONGBLOB NULL,
  FolderGUID CHAR(36) NULL
);

-- The data access pieces name the same rows differently (tblMasterJob/srvMasterJob/..., tblJobs/srvJob/...,
-- Agent/tblAgent/Agents/[core].[Agents]): each is kept once in a base table; the other names are views over it
-- (single-table views are updatable). masterjob_id is the key DbTableManager moves jobs to history by.
-- Agents: one row in Agent (the licensing section's table, with the columns the agent pieces add); its other names
-- tblAgent, Agents and [core].[Agents] are views. Agent.AgentId is the agent's id as the licence counts read it.
CREATE TABLE IF NOT EXISTS Agent (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  AgentId CHAR(36) NULL,
  Name VARCHAR(255) NULL,
  Description TEXT NULL,
  CatalogId INT NULL,
  SystemType INT NOT NULL DEFAULT 0,
  AgentType INT NOT NULL DEFAULT 0,
  Domain VARCHAR(255) NULL,
  Enabled TINYINT(1) NOT NULL DEFAULT 1,
  Licensed TINYINT(1) NOT NULL DEFAULT 1,
  Status INT NOT NULL DEFAULT 0,
  ExpectedInterval INT NOT NULL DEFAULT 0,
  LicenseCount INT NOT NULL DEFAULT 1,
  WTCOffset INT NOT NULL DEFAULT 0,
  CommunicationGUID CHAR(36) NULL,
  ScheduleGuid CHAR(36) NULL,
  AgentLastJob CHAR(36) NULL,
  primaryTeamID CHAR(36) NULL,
  dbVer INT NOT NULL DEFAULT 0,
  license_id INT NOT NULL DEFAULT 0,
  boundaryID INT NOT NULL DEFAULT 0,
  ClientVersion VARCHAR(50) NULL,
  OSName VARCHAR(100) NULL,
  OSVersion VARCHAR(50) NULL,
  ServicePack VARCHAR(50) NULL,
  DotNetRelease INT NOT NULL DEFAULT 0,
  OWNERID CHAR(36) AS (Id) VIRTUAL,
  PROPERTIES LONGBLOB NULL,
  UPDATEGUID CHAR(36) NULL,
  LastContactUTC DATETIME NULL
);

CREATE OR REPLACE VIEW tblAgent AS
  SELECT Id AS ID, Name, Description, Domain, Enabled, Status, CommunicationGUID, primaryTeamID, dbVer, license_id,
         boundaryID, SystemType, WTCOffset FROM Agent;

CREATE OR REPLACE VIEW core_Agents AS
  SELECT Id, Name, Enabled, ExpectedInterval, LicenseCount, WTCOffset, Status, ClientVersion, OSName, OSVersion,
         DotNetRelease, SystemType AS AgentSystemTypeId FROM Agent;

CREATE OR REPLACE VIEW Agents AS
  SELECT Id AS ID, Name, Domain, Enabled, Licensed, Status, WTCOffset, primaryTeamID AS PrimaryTeamGUID, CommunicationGUID,
         ClientVersion, OSName, OSVersion, DotNetRelease, SystemType, LastContactUTC FROM Agent;

CREATE TABLE IF NOT EXISTS tblMasterJob (
  Guid CHAR(36) NOT NULL PRIMARY KEY,
  masterjob_id CHAR(36) AS (Guid) VIRTUAL,
  Name VARCHAR(255) NULL,
  Description VARCHAR(255) NULL,
  RecurringJobSchedule_Guid CHAR(36) NULL,
  ScheduleDateTime VARCHAR(50) NULL,
  IsRecurring TINYINT(1) NOT NULL DEFAULT 0,
  IsNow TINYINT(1) NOT NULL DEFAULT 0,
  IsLocalTime TINYINT(1) NOT NULL DEFAULT 0,
  IsWol TINYINT(1) NOT NULL DEFAULT 0,
  IsRunBook TINYINT(1) NOT NULL DEFAULT 0,
  RecurringSchedule LONGBLOB NULL,
  Who VARCHAR(255) NULL,
  WhoGuids LONGBLOB NULL,
  WhoGroup TINYINT(1) NOT NULL DEFAULT 0,
  Tasks LONGBLOB NULL,
  Module_Guid CHAR(36) NULL,
  Module_Name VARCHAR(255) NULL,
  Status INT NOT NULL DEFAULT 0,
  Active TINYINT(1) NOT NULL DEFAULT 0,
  Enabled TINYINT(1) NOT NULL DEFAULT 1,
  Obsolete TINYINT(1) NOT NULL DEFAULT 0,
  ToBeAborted TINYINT(1) NOT NULL DEFAULT 0,
  Flags INT NOT NULL DEFAULT 0,
  JobInvoker_Guid CHAR(36) NULL,
  JobInvoker INT NOT NULL DEFAULT 0,
  JobInvokerInfo VARCHAR(255) NULL,
  IsProject TINYINT(1) NOT NULL DEFAULT 0,
  IsUseCachedJob TINYINT(1) NOT NULL DEFAULT 0,
  IsUseGroupPolicy TINYINT(1) NOT NULL DEFAULT 0,
  SavedDateTime TINYINT(1) NOT NULL DEFAULT 0,
  OriginalDateTime DATETIME NULL,
  StartDateTime DATETIME NULL,
  StopDateTime DATETIME NULL,
  IsScheduledInParallel TINYINT(1) NOT NULL DEFAULT 0,
  IsTeam TINYINT(1) NOT NULL DEFAULT 0,
  Timeout INT NOT NULL DEFAULT 0,
  IsRunBookJob TINYINT(1) NOT NULL DEFAULT 0,
  RunBookJob_Guid CHAR(36) NULL,
  RunBookProperties LONGBLOB NULL
);

CREATE TABLE IF NOT EXISTS tblJobs (
  JobGUID CHAR(36) NOT NULL PRIMARY KEY,
  MasterJobGUID CHAR(36) NOT NULL,
  masterjob_id CHAR(36) AS (MasterJobGUID) VIRTUAL,
  Guid CHAR(36) AS (JobGUID) VIRTUAL,
  MasterJob CHAR(36) AS (MasterJobGUID) VIRTUAL,
  AgentGUID CHAR(36) NULL,
  AgentName VARCHAR(255) NULL,
  IsObsolete TINYINT(1) NOT NULL DEFAULT 0,
  CSN INT NOT NULL DEFAULT 0,
  JSN INT NOT NULL DEFAULT 0,
  Tasks LONGBLOB NULL,
  StartDateTime DATETIME NULL,
  StopDateTime DATETIME NULL,
  Status INT NOT NULL DEFAULT 0,
  ActiveTaskGUID VARCHAR(38) NULL,
  CurrentActivity VARCHAR(255) NULL
);

-- The history tables take the rows moved from their current tables as they are.
CREATE TABLE IF NOT EXISTS tblMasterJobHistory LIKE tblMasterJob;

CREATE TABLE IF NOT EXISTS tblJobsHistory LIKE tblJobs;

CREATE OR REPLACE VIEW srvJob AS
  SELECT JobGUID, MasterJobGUID, AgentGUID, AgentName, IsObsolete, CSN, JSN, Tasks, StartDateTime, StopDateTime, Status,
         ActiveTaskGUID, CurrentActivity FROM tblJobs;

CREATE OR REPLACE VIEW srvJobHistory AS
  SELECT JobGUID, MasterJobGUID, AgentGUID, AgentName, IsObsolete, CSN, JSN, Tasks, StartDateTime, StopDateTime, Status,
         ActiveTaskGUID, CurrentActivity FROM tblJobsHistory;

CREATE OR REPLACE VIEW srvMasterJob AS
  SELECT Guid AS MasterJobGUID, Name, Description, ScheduleDateTime, IsRecurring, IsNow, IsLocalTime, IsWol, IsRunBook,
         IsProject, IsTeam, Status, Flags, IsScheduledInParallel, JobInvoker, JobInvokerInfo, Module_Guid AS ModuleGUID,
         Module_Name AS ModuleName, RecurringJobSchedule_Guid AS RecurringJobGuid, RunBookJob_Guid AS RunBookJobGuid,
         IsRunBookJob, StartDateTime, StopDateTime, Tasks FROM tblMasterJob;

CREATE OR REPLACE VIEW srvMasterJobHistory AS
  SELECT Guid AS MasterJobGUID, Name, Description, ScheduleDateTime, IsRecurring, IsNow, IsLocalTime, IsWol, IsRunBook,
         IsProject, IsTeam, Status, Flags, IsScheduledInParallel, JobInvoker, JobInvokerInfo, Module_Guid AS ModuleGUID,
         Module_Name AS ModuleName, RecurringJobSchedule_Guid AS RecurringJobGuid, RunBookJob_Guid AS RunBookJobGuid,
         IsRunBookJob, StartDateTime, StopDateTime, Tasks FROM tblMasterJobHistory;

CREATE OR REPLACE VIEW schedulerMasterJobs AS
  SELECT Guid AS MasterJobGuid, Name AS Description, Status, Status AS JobStatus, Enabled, Flags, ScheduleDateTime, IsNow,
         IsLocalTime, IsWol, IsRecurring, RecurringJobSchedule_Guid AS RecurringJobGuid, RecurringSchedule, Who, WhoGuids,
         IsTeam, IsProject, IsRunBook, IsRunBookJob, RunBookJob_Guid AS RunBookJobGuid, IsScheduledInParallel, Timeout,
         Module_Guid AS ModuleGuid, Module_Name AS ModuleName, JobInvoker, JobInvokerInfo, StartDateTime, StopDateTime, Tasks FROM tblMasterJob;

CREATE OR REPLACE VIEW schedulerMasterJobsHistory AS
  SELECT Guid AS MasterJobGuid, Name AS Description, Status, Status AS JobStatus, Enabled, Flags, ScheduleDateTime, IsNow,
         IsLocalTime, IsWol, IsRecurring, RecurringJobSchedule_Guid AS RecurringJobGuid, RecurringSchedule, Who, WhoGuids,
         IsTeam, IsProject, IsRunBook, IsRunBookJob, RunBookJob_Guid AS RunBookJobGuid, IsScheduledInParallel, Timeout,
         Module_Guid AS ModuleGuid, Module_Name AS ModuleName, JobInvoker, JobInvokerInfo, StartDateTime, StopDateTime, Tasks FROM tblMasterJobHistory;

-- The blue prints of the jobs for new agents (the schedule WhenNewAgent writes, WorkflowsStrings.NewAgentJobParameter).
CREATE OR REPLACE VIEW sj_MasterJob AS
  SELECT Guid AS MasterJobGuid, Status AS JobStatus FROM tblMasterJob WHERE ScheduleDateTime = 'agent';

CREATE OR REPLACE VIEW WorkflowMasterJobs AS
  SELECT Guid AS MasterJobId, Status AS StatusId, IsRunBook AS IsRunbook, Obsolete, ToBeAborted FROM tblMasterJob;

-- The agent jobs as [dbo].[Jobs], sj_Job/sj_HistoryJobEntry and aJobAgent name them.
CREATE OR REPLACE VIEW Jobs AS
  SELECT JobGUID AS JobId, MasterJobGUID AS MasterJobId, AgentGUID AS AgentId, Status AS StatusId,
         IF(FALSE, JobGUID, NULL) AS FileUniqueId FROM tblJobs;

CREATE OR REPLACE VIEW sj_Job AS
  SELECT JobGUID AS JobGuid, MasterJobGUID AS MasterJobGuid, AgentGUID AS AgentGuid, Status AS JobStatus,
         IF(FALSE, JobGUID, NULL) AS ParentGuid, StartDateTime FROM tblJobs;

CREATE OR REPLACE VIEW sj_HistoryJobEntry AS
  SELECT JobGUID AS JobGuid, MasterJobGUID AS MasterJobGuid, AgentGUID AS AgentGuid, Status AS JobStatus,
         IF(FALSE, JobGUID, NULL) AS ParentGuid, StartDateTime FROM tblJobsHistory;

CREATE OR REPLACE VIEW ScriptExecution AS
  SELECT JobGUID AS JobGuid, AgentGUID AS AgentGuid FROM tblJobs
  UNION ALL SELECT JobGUID, AgentGUID FROM tblJobsHistory;

-- The agents' boot jobs: those of the master jobs invoked by InvokeBoot (JobInvokerType 8).
CREATE OR REPLACE VIEW aJobAgent AS
  SELECT J.JobGUID AS jobID, J.AgentGUID AS agentID, J.Status AS jasID FROM tblJobs J
  JOIN tblMasterJob M ON M.Guid = J.MasterJobGUID WHERE M.JobInvoker = 8;

-- Properties of agents and teams by key (PropertiesDataAccess).
CREATE TABLE IF NOT EXISTS properties (
  type INT NOT NULL,
  `key` CHAR(36) NOT NULL,
  data LONGBLOB NULL,
  PRIMARY KEY (type, `key`)
);

-- (a table statement's IMAGE is the SQL Server type to MapCommandText: the column image is named by the view)
CREATE TABLE IF NOT EXISTS QueryImages (
  AgentID CHAR(36) NULL,
  MJ_Nr CHAR(36) NULL,
  QueryIMG_Nr CHAR(36) NULL,
  AgentName VARCHAR(255) NULL,
  ACO_ID CHAR(36) NULL,
  ImageData LONGBLOB NULL
);

CREATE OR REPLACE VIEW QueryImage AS
  SELECT AgentID, MJ_Nr, QueryIMG_Nr, AgentName, ACO_ID, ImageData AS image FROM QueryImages;

-- The teams a team master job was scheduled on (TeamJobsDataAccess).
CREATE TABLE IF NOT EXISTS ACOTeams (
  ACO_ID CHAR(36) NOT NULL PRIMARY KEY,
  MJ_Nr CHAR(36) NOT NULL,
  TeamMemberID CHAR(36) NOT NULL
);

-- Task statistics of the agent jobs (JobStatsDataAccess); tblJobStats is the name DbTableManager moves them to
-- history by, with the columns of its table definition.
CREATE TABLE IF NOT EXISTS JobStats (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  JobID CHAR(36) NULL,
  TaskID CHAR(36) NULL,
  AgentID CHAR(36) NULL,
  MasterJobID CHAR(36) NULL,
  Status INT NOT NULL DEFAULT 0,
  EndDateTime DATETIME NULL
);

-- The history keeps the statistics by agent job: MasterJobId of the table definition holds the agent job's id, which
-- the clean-up removes them by (History.HistoryID; PerformanceHistory for the active statistics).
CREATE OR REPLACE VIEW tblJobStats AS
  SELECT MasterJobID AS masterjob_id, JobID AS MasterJobId, Status AS StatusCode, 0 AS Port, 1 AS NrJobs FROM JobStats;

CREATE TABLE IF NOT EXISTS tblJobStatsHistory (
  MasterJobId CHAR(36) NOT NULL,
  StatusCode INT NOT NULL DEFAULT 0,
  Port INT NOT NULL DEFAULT 0,
  NrJobs INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE VIEW History AS
  SELECT MasterJobId AS HistoryID, StatusCode FROM tblJobStatsHistory;

CREATE OR REPLACE VIEW PerformanceHistory AS
  SELECT JobID AS HistoryID, Status FROM JobStats;

CREATE TABLE IF NOT EXISTS JobSummaryTable (
  JobId CHAR(36) NOT NULL,
  Closed TINYINT(1) NOT NULL DEFAULT 0
);

-- Change sets of the agents' job sequences (ChangeSetsDataAccess, AgentDataAccess.TryUpdateChangeSet).
CREATE TABLE IF NOT EXISTS CHANGES (
  RowId CHAR(36) NOT NULL PRIMARY KEY,
  AgentId CHAR(36) NOT NULL,
  CSN INT NOT NULL DEFAULT 0,
  FJSN INT NOT NULL DEFAULT 0,
  LJSN INT NOT NULL DEFAULT 0,
  final_jsn INT NOT NULL DEFAULT 0,
  ParentCSN INT NOT NULL DEFAULT 0,
  ParentLJSN INT NOT NULL DEFAULT 0,
  IsActive TINYINT(1) NOT NULL DEFAULT 0,
  StartDateTime DATETIME NULL,
  StopDateTime DATETIME NULL,
  ProcessGuid CHAR(36) NULL,
  AutomationJobGuid CHAR(36) NULL,
  CurrentProcessGuid CHAR(36) NULL,
  CurrentJobStatus CHAR(36) NULL,
  FinalProcessGuid CHAR(36) NULL
);

CREATE TABLE IF NOT EXISTS CHANGESPROCESSED (
  CSN INT NOT NULL
);

CREATE TABLE IF NOT EXISTS AGENTJOBSTREAMSTATISTICS (
  AutomationJobGuid CHAR(36) NULL,
  FromChangeSetRowId CHAR(36) NULL,
  StartDateTime DATETIME NULL
);

CREATE TABLE IF NOT EXISTS ChangeSet (
  AgentJobId CHAR(36) NOT NULL,
  AgentId CHAR(36) NOT NULL,
  JSN INT NOT NULL DEFAULT 0
);

-- The schemas of runbook jobs and of the runs of recurring jobs (MasterJobSchemaDataAccess): the master jobs'
-- own rows (JobProducer writes a master job's schema to tblMasterJob, MasterJobSchema reads it there), with the
-- two columns only these statements use; a runbook job's parent is its runbook master job.
ALTER TABLE tblMasterJob ADD COLUMN IF NOT EXISTS HeartbeatCount INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS ObsoleteDateTime DATETIME NULL;

CREATE OR REPLACE VIEW JobSchema AS
  SELECT Guid AS Id, RunBookJob_Guid AS ParentId, Status, HeartbeatCount, Tasks AS `Schema`, StartDateTime,
         StopDateTime AS EndDateTime, Obsolete AS IsObsolete, ObsoleteDateTime FROM tblMasterJob;

-- The same once a master job is moved to history: the finished runbook jobs, a runbook master job as it is finished.
CREATE OR REPLACE VIEW JobSchemaHistory AS
  SELECT Guid AS Id, RunBookJob_Guid AS ParentId, Status, Tasks AS `Schema`, StartDateTime, StopDateTime AS EndDateTime,
         Obsolete AS IsObsolete FROM tblMasterJobHistory;

-- The master jobs as AgentDataAccess.TryGetEveryBootJobs names them (EveryBoot: the schedule, as WhenEveryBoot writes it).
CREATE OR REPLACE VIEW mastjob AS
  SELECT Guid AS masterjobguid, Status AS jobstatus, ScheduleDateTime AS EveryBoot, IsTeam AS EveryBootContainsTeams,
         WhoGuids AS EveryBootWho FROM tblMasterJob;

-- Procedures the data access calls by name (the command text is the procedure's name, the parameters its arguments).
CREATE OR REPLACE PROCEDURE sj_MasterJobRecurringMethodGet(IN MasterJobGuid CHAR(36))
  SELECT ScheduleDateTime, RecurringJobSchedule_Guid AS RecurringJobGuid, IsRunBookJob, RunBookJob_Guid AS RunBookJobGuid
  FROM tblMasterJob WHERE Guid = MasterJobGuid;

CREATE OR REPLACE PROCEDURE sj_MasterJobWhoGet(IN MasterJobGuid CHAR(36))
  SELECT Who AS WhoNames, WhoGuids, IsTeam FROM tblMasterJob WHERE Guid = MasterJobGuid;

CREATE OR REPLACE PROCEDURE sj_MasterJobDescriptionGet(IN MasterJobGuid CHAR(36))
  SELECT Name AS Description FROM tblMasterJob WHERE Guid = MasterJobGuid;

CREATE OR REPLACE PROCEDURE sj_MasterJobAgentIdsGet(IN MasterJobGuid CHAR(36))
  SELECT AgentGUID AS AgentId FROM tblJobs WHERE MasterJobGUID = MasterJobGuid;

-- The agent a master job runs on (MasterJobDataAccess.TryUpdateAgent): its who ids (UTF-16) and name.
CREATE OR REPLACE PROCEDURE AutomationManager_UpdateMasterJobAgent(IN MasterJobGuid CHAR(36), IN ModuleGuid LONGBLOB, IN ModuleName VARCHAR(255))
  UPDATE tblMasterJob SET WhoGuids = ModuleGuid, Who = ModuleName WHERE Guid = MasterJobGuid;

-- An agent's deployment (first dispatcher, offline state) and its licence boundary (AgentDataAccess).
CREATE TABLE IF NOT EXISTS tblAgentDeployment (
  AgentID CHAR(36) NOT NULL PRIMARY KEY,
  DeploymentXML LONGBLOB NULL
);

CREATE TABLE IF NOT EXISTS tblLicenseBoundary (
  license_id INT NOT NULL,
  id INT NOT NULL,
  Boundary VARCHAR(255) NULL,
  PRIMARY KEY (license_id, id)
);

-- An agent registered, updated and deleted by the dispatcher (AgentDataAccess: Insert_Agent, Update_Agent, Delete_Agent).
CREATE OR REPLACE PROCEDURE Insert_Agent(IN componentID CHAR(36), IN agentName VARCHAR(50), IN domain VARCHAR(50), IN osName VARCHAR(100),
  IN osMajorVer VARCHAR(50), IN servicePack VARCHAR(50), IN langID INT, IN systemInfo INT, IN systemType INT, IN validated INT, IN enabled INT,
  IN freeSpaceTemp INT, IN freeSpaceProgramFiles INT, IN agentVersion VARCHAR(50), IN dispatcherId CHAR(36), IN isSslUsed INT,
  IN machineID VARCHAR(255), IN osMinorVer VARCHAR(10), IN osBuildVer VARCHAR(10), IN isCrossed INT, IN communicationGUID CHAR(36),
  IN encryptionLevel INT, IN dotNetReleaseNumber INT, IN extendedInfo LONGBLOB)
  INSERT INTO Agent (Id, AgentId, Name, Domain, OSName, OSVersion, ServicePack, SystemType, Enabled, ClientVersion, CommunicationGUID, DotNetRelease)
  VALUES (componentID, componentID, agentName, domain, osName, osMajorVer, servicePack, systemType, enabled, agentVersion, communicationGUID, dotNetReleaseNumber);

CREATE OR REPLACE PROCEDURE Update_Agent(IN componentID CHAR(36), IN agentName VARCHAR(50), IN domain VARCHAR(50), IN osName VARCHAR(100),
  IN osMajorVer VARCHAR(50), IN servicePack VARCHAR(50), IN langID INT, IN systemInfo INT, IN systemType INT, IN freeSpaceTemp INT,
  IN freeSpaceProgramFiles INT, IN agentVersion VARCHAR(50), IN dispatcherId CHAR(36), IN isSslUsed INT, IN machineID VARCHAR(255),
  IN isCrossed INT, IN communicationGUID CHAR(36), IN encryptionLevel INT, IN dotNetReleaseNumber INT, IN extendedInfo LONGBLOB)
  UPDATE Agent SET Name = agentName, Domain = domain, OSName = osName, OSVersion = osMajorVer, ServicePack = servicePack,
    SystemType = systemType, ClientVersion = agentVersion, CommunicationGUID = communicationGUID, DotNetRelease = dotNetReleaseNumber
  WHERE Id = componentID;

CREATE OR REPLACE PROCEDURE Delete_Agent(IN agentID CHAR(36))
  DELETE FROM Agent WHERE Id = agentID;

-- Logins of database (Wisdom) users and their security roles (LoginsDataAccess, RolesDataAccess): PersistedSetting
-- rows "<login>\t\t" -> "<role id>\t...", and "\t\t" -> the role's rights xml.
CREATE TABLE IF NOT EXISTS managementaccess (
  login VARCHAR(255) NOT NULL PRIMARY KEY,
  password VARCHAR(255) NULL,
  type INT NULL,
  flagfield BIGINT NOT NULL DEFAULT 0,
  options LONGBLOB NULL,
  seclastaccess DATETIME NULL
);

CREATE TABLE IF NOT EXISTS PersistedSetting (
  Name VARCHAR(255) NOT NULL,
  Value LONGTEXT NULL
);

-- ===== Licensing and usage =====
-- Licence consumers, as the consumer SQL of the licence counts names them: an agent belongs to a catalog, its
-- product, edition and consumer type (Type = the consumer element type weighed by the count). The usage
-- collection counts the same agents by Id, SystemType and AgentType (0 = agent).
CREATE TABLE IF NOT EXISTS ConsumerType (
  ConsumerTypeId INT NOT NULL PRIMARY KEY,
  Type INT NOT NULL
);

CREATE TABLE IF NOT EXISTS Edition (
  EditionId INT NOT NULL PRIMARY KEY,
  ConsumerTypeId INT NOT NULL
);

CREATE TABLE IF NOT EXISTS Product (
  ProductId INT NOT NULL PRIMARY KEY,
  EditionId INT NOT NULL
);

CREATE TABLE IF NOT EXISTS Catalog (
  CatalogId INT NOT NULL PRIMARY KEY,
  ProductId INT NOT NULL
);

-- Usage collections (UsageDataAccess) and the usage reports made of them (ReportDataAccess); the data and the
-- request and response are UTF-16 text. CurrentUTCDateTime is the server's UTC time at reading.
CREATE TABLE IF NOT EXISTS UsageData (
  RowGUID CHAR(36) NOT NULL PRIMARY KEY,
  Period VARCHAR(20) NOT NULL,
  CollectionDateTime DATETIME NOT NULL DEFAULT UTC_TIMESTAMP(),
  CollectedBy CHAR(36) NULL,
  CollectedByName VARCHAR(255) NULL,
  CollectionData LONGBLOB NULL
);

CREATE TABLE IF NOT EXISTS ReportData (
  RowGUID CHAR(36) NOT NULL PRIMARY KEY,
  CollectionRowGUID CHAR(36) NOT NULL,
  GeneratedDateTime DATETIME NOT NULL DEFAULT UTC_TIMESTAMP(),
  ReportAttempts INT NOT NULL DEFAULT 0,
  ReportedDateTime DATETIME NULL,
  ReportedBy CHAR(36) NULL,
  ReportStatus INT NULL,
  Request LONGBLOB NULL,
  Response LONGBLOB NULL,
  CurrentUTCDateTime DATETIME AS (UTC_TIMESTAMP()) VIRTUAL
);
