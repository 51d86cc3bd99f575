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

-- Agents as the agent list and the team members are read (AgentDataAccess.TryGetListByNameFilter, TeamDataAccess).
CREATE TABLE IF NOT EXISTS Agents (
  ID CHAR(36) NOT NULL PRIMARY KEY,
  Name VARCHAR(50) NULL,
  Licensed TINYINT(1) NOT NULL DEFAULT 0,
  Status INT NOT NULL DEFAULT 0,
  WTCOffset INT NOT NULL DEFAULT 0,
  LastContactUTC DATETIME NULL
);

-- [core].[Agents] (AgentDataAccess.TryGetData) holds the same agents: the agent entity takes Enabled as "not licensed",
-- ExpectedInterval as the WTC offset and LicenseCount as the status.
CREATE OR REPLACE VIEW core_Agents AS
  SELECT ID AS Id, Name, NOT Licensed AS Enabled, WTCOffset AS ExpectedInterval, Status AS LicenseCount FROM Agents;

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

CREATE TABLE IF NOT EXISTS tblTeamObject (
  EntityID CHAR(36) NOT NULL PRIMARY KEY,
  TeamID CHAR(36) NOT NULL,
  ObjectID CHAR(36) NOT NULL,
  IsTeam TINYINT(1) NOT NULL DEFAULT 0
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
