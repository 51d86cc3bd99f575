-- MariaDB/MySQL schema of the tables the installer's data access reads and writes,
-- written from the SQL of SettingDataAccess, DbLevelDataAccess, TaskletsDataAccess, AddOnsDataAccess,
-- HelpDataAccess, FilesDataAccess, ModuleTasksDataAccess, ModuleDataAccess and AuditsDataAccess.
-- Guids are CHAR(36) (MySqlConnector's default), booleans TINYINT(1), binary data LONGBLOB.

CREATE TABLE IF NOT EXISTS dbinfo (
  dblevel INT NOT NULL
);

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

-- Repository: folders ($PREFIX$Folder), projects, runbooks, resources with their files, the modules of a project.
CREATE TABLE IF NOT EXISTS Folder (
  FolderId CHAR(36) NOT NULL PRIMARY KEY,
  FolderType INT NOT NULL,
  Name VARCHAR(255) NULL,
  ParentId CHAR(36) NULL
);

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

-- Components registry: dispatchers, agents (the Agents table of the Components.1 AgentDataAccess piece),
-- consoles ([ActivityInterface].[Console]), teams and their members.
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

CREATE TABLE IF NOT EXISTS Agents (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  Name VARCHAR(50) NULL,
  Domain VARCHAR(50) NULL,
  Licensed TINYINT(1) NOT NULL DEFAULT 0,
  Status INT NOT NULL DEFAULT 0,
  WTCOffset INT NOT NULL DEFAULT 0,
  Version VARCHAR(50) NULL,
  Build VARCHAR(50) NULL,
  Department VARCHAR(255) NULL,
  Location VARCHAR(255) NULL,
  TeamId CHAR(36) NULL,
  OS VARCHAR(100) NULL,
  OSVer VARCHAR(50) NULL,
  OSSP VARCHAR(50) NULL,
  OSLang INT NOT NULL DEFAULT 0,
  SysInfo INT NOT NULL DEFAULT 0,
  SysType INT NOT NULL DEFAULT 0,
  SysVendor VARCHAR(255) NULL,
  SysModel VARCHAR(255) NULL,
  WMICpu VARCHAR(255) NULL,
  WMIMem VARCHAR(255) NULL,
  WMISwap VARCHAR(255) NULL,
  WMIHdd VARCHAR(255) NULL,
  BiosSerial VARCHAR(255) NULL,
  BiosVer VARCHAR(255) NULL,
  BiosReleaseDate VARCHAR(50) NULL,
  IpAddr VARCHAR(255) NULL,
  IpGw VARCHAR(255) NULL,
  NetCard VARCHAR(255) NULL,
  Fqdn VARCHAR(255) NULL,
  NetDomain VARCHAR(255) NULL,
  MACAddr VARCHAR(255) NULL,
  ExtendedInfo LONGBLOB NULL,
  NetworkInfo LONGBLOB NULL,
  FreeSpaceProgramFiles INT NOT NULL DEFAULT 0,
  FreeSpaceTEMP INT NOT NULL DEFAULT 0,
  ProgrammingRevision INT NOT NULL DEFAULT 0,
  IP VARCHAR(255) NULL,
  LastContactUTC DATETIME NULL,
  LastContactUTCPrev DATETIME NULL,
  LastDispatcher VARCHAR(255) NULL,
  FirstDispatcher VARCHAR(255) NULL,
  Cipher CHAR(36) NULL,
  DepMethod VARCHAR(255) NULL,
  DepBy VARCHAR(255) NULL,
  DepOnUTC DATETIME NULL,
  WdAvailable TINYINT(1) NOT NULL DEFAULT 0,
  TstCodeTeam CHAR(36) NULL,
  TstSrvSh DATETIME NULL,
  ModPolicies CHAR(36) NULL,
  ModTeams CHAR(36) NULL,
  ModSrvSh CHAR(36) NULL,
  EncCipher INT NOT NULL DEFAULT 0,
  PrimaryTeamGUID CHAR(36) NULL
);

CREATE TABLE IF NOT EXISTS ActivityInterface_Console (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  LogonDate DATETIME NULL,
  LogoffDate DATETIME NULL,
  Logoff TINYINT(1) NOT NULL DEFAULT 0
);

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

CREATE TABLE IF NOT EXISTS tblTeamObject (
  EntityID CHAR(36) NOT NULL PRIMARY KEY,
  TeamID CHAR(36) NOT NULL,
  ObjectID CHAR(36) NOT NULL,
  IsTeam TINYINT(1) NOT NULL DEFAULT 0,
  IsExplicitMember TINYINT(1) NOT NULL DEFAULT 0,
  IsEnabledMember TINYINT(1) NOT NULL DEFAULT 1
);

-- Master jobs and agent jobs, each DAL piece on the tables its SQL names (not tblMasterJob: the AM tables manager
-- defines it otherwise): schedulerMasterJobs(History) (status, data, counts), srvJob(History) with srvMasterJob(History)
-- (agent jobs), JobStats, logs with their file reference, query results, change sets, web console commands.
CREATE TABLE IF NOT EXISTS schedulerMasterJobs (
  MasterJobGuid CHAR(36) NOT NULL PRIMARY KEY,
  JobStatus INT NOT NULL DEFAULT 0,
  Status INT NOT NULL DEFAULT 0,
  Description VARCHAR(255) NULL,
  ScheduleDateTime VARCHAR(50) NULL,
  IsLocalTime TINYINT(1) NOT NULL DEFAULT 0,
  IsNow TINYINT(1) NOT NULL DEFAULT 0,
  IsRecurring TINYINT(1) NOT NULL DEFAULT 0,
  RecurringJobGuid CHAR(36) NULL,
  RecurringSchedule LONGBLOB NULL,
  Who VARCHAR(255) NULL,
  WhoGuids LONGBLOB NULL,
  IsWOL TINYINT(1) NOT NULL DEFAULT 0,
  ModuleGuid CHAR(36) NULL,
  ModuleName VARCHAR(255) NULL,
  IsTeam TINYINT(1) NOT NULL DEFAULT 0,
  IsProject TINYINT(1) NOT NULL DEFAULT 0,
  Tasks LONGBLOB NULL,
  StartDateTime DATETIME NULL,
  StopDateTime DATETIME NULL,
  Enabled TINYINT(1) NOT NULL DEFAULT 1,
  IsRunBook TINYINT(1) NOT NULL DEFAULT 0,
  IsRunBookJob TINYINT(1) NOT NULL DEFAULT 0,
  RunBookJobGuid CHAR(36) NULL,
  Flags INT NOT NULL DEFAULT 0,
  IsScheduledInParallel TINYINT(1) NOT NULL DEFAULT 0,
  Timeout INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS schedulerMasterJobsHistory LIKE schedulerMasterJobs;

CREATE TABLE IF NOT EXISTS srvMasterJob (
  MasterJobGUID CHAR(36) NOT NULL PRIMARY KEY,
  Status INT NOT NULL DEFAULT 0,
  Description VARCHAR(255) NULL,
  ScheduleDateTime VARCHAR(50) NULL,
  IsLocalTime TINYINT(1) NOT NULL DEFAULT 0,
  IsNow TINYINT(1) NOT NULL DEFAULT 0,
  IsRecurring TINYINT(1) NOT NULL DEFAULT 0,
  RecurringJobGuid CHAR(36) NULL,
  Flags INT NOT NULL DEFAULT 0,
  IsScheduledInParallel TINYINT(1) NOT NULL DEFAULT 0,
  JobInvoker INT NOT NULL DEFAULT 0,
  JobInvokerInfo TEXT NULL,
  ModuleName VARCHAR(255) NULL,
  RunBookJobGuid CHAR(36) NULL
);

CREATE TABLE IF NOT EXISTS srvMasterJobHistory LIKE srvMasterJob;

CREATE TABLE IF NOT EXISTS srvJob (
  JobGUID CHAR(36) NOT NULL PRIMARY KEY,
  MasterJobGUID CHAR(36) NOT NULL,
  AgentGUID CHAR(36) NULL,
  AgentName VARCHAR(255) NULL,
  IsObsolete TINYINT(1) NOT NULL DEFAULT 0,
  CSN INT NOT NULL DEFAULT 0,
  JSN INT NOT NULL DEFAULT 0,
  Tasks LONGBLOB NULL,
  StartDateTime DATETIME NULL,
  StopDateTime DATETIME NULL,
  Status INT NOT NULL DEFAULT 0,
  ActiveTaskGUID CHAR(36) NULL,
  CurrentActivity VARCHAR(255) NULL
);

CREATE TABLE IF NOT EXISTS srvJobHistory LIKE srvJob;

CREATE TABLE IF NOT EXISTS JobStats (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  JobID CHAR(36) NOT NULL,
  TaskID CHAR(36) NOT NULL,
  AgentID CHAR(36) NULL,
  MasterJobID CHAR(36) NULL,
  Status INT NOT NULL DEFAULT 0,
  EndDateTime DATETIME NULL
);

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

-- The query results as the master job reads them: executions of the agent jobs (Job) of the agents (Agent).
CREATE TABLE IF NOT EXISTS Job (
  JobID CHAR(36) NOT NULL PRIMARY KEY,
  MasterJobId CHAR(36) NOT NULL,
  AgentId CHAR(36) NULL
);

-- Agent is also the licence consumers' table (Licensing and usage, below): the same columns and AgentName.
CREATE TABLE IF NOT EXISTS Agent (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  AgentId CHAR(36) NULL,
  Name VARCHAR(255) NULL,
  Description TEXT NULL,
  CatalogId INT NULL,
  SystemType INT NOT NULL DEFAULT 0,
  AgentType INT NOT NULL DEFAULT 0,
  AgentName VARCHAR(255) NULL
);

CREATE TABLE IF NOT EXISTS Execution (
  JobID CHAR(36) NOT NULL,
  AgentID CHAR(36) NOT NULL,
  QueryID CHAR(36) NULL,
  Var VARCHAR(256) NULL,
  Val VARCHAR(256) NULL,
  Ret VARCHAR(256) NULL,
  DateTime DATETIME NULL
);

CREATE TABLE IF NOT EXISTS CHANGES (
  RowId CHAR(36) NOT NULL PRIMARY KEY,
  AgentId CHAR(36) NOT NULL,
  CSN INT NOT NULL DEFAULT 0,
  FJSN INT NOT NULL DEFAULT 0,
  LJSN INT NOT NULL DEFAULT 0,
  ParentCSN INT NOT NULL DEFAULT 0,
  ParentLJSN INT NOT NULL DEFAULT 0,
  IsActive TINYINT(1) NOT NULL DEFAULT 0,
  StartDateTime DATETIME NULL,
  StopDateTime DATETIME NULL,
  ProcessGuid CHAR(36) NULL,
  final_jsn INT NULL
);

CREATE TABLE IF NOT EXISTS WebConsoleCommands (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  MasterID CHAR(36) NOT NULL,
  Command INT NOT NULL DEFAULT 0,
  HelperInfo LONGBLOB NULL
);

-- Security and trusts: roles kept as persisted settings ($PREFIX$PersistedSetting), logins, role groups, trusts.
CREATE TABLE IF NOT EXISTS PersistedSetting (
  Name VARCHAR(255) NOT NULL PRIMARY KEY,
  Value TEXT NULL
);

CREATE TABLE IF NOT EXISTS managementaccess (
  login VARCHAR(255) NOT NULL PRIMARY KEY,
  password VARCHAR(255) NULL,
  type INT NULL,
  flagfield BIGINT NOT NULL DEFAULT 0,
  options LONGBLOB NULL,
  seclastaccess DATETIME NULL
);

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

-- ===== Master jobs and agent jobs (data access, workflows) =====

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

CREATE TABLE IF NOT EXISTS Agent (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  AgentId CHAR(36) NULL,
  Name VARCHAR(255) NULL,
  Description TEXT NULL,
  CatalogId INT NULL,
  SystemType INT NOT NULL DEFAULT 0,
  AgentType INT NOT NULL DEFAULT 0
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
