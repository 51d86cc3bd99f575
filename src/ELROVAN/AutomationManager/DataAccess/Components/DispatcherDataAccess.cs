/*
 * Reads and writes dispatcher rows in the Dispatchers table, plus a few rows in the Setting table,
 * through an IDbClient that the caller supplies. The one exception is a TryGetList overload that
 * borrows its client from Datastore.ClientPool. Most methods follow one pattern: build a text
 * command with named parameters, run it through TryExecuteReader or TryExecute, map any rows into
 * entities or out values, and report the outcome as a Result. Readers are handed to CloseReader in
 * finally blocks, and caught exceptions are wrapped in a FailedResult and passed to
 * ExceptionHandler rather than rethrown. Liveness is judged by comparing LastUpdated with the
 * database server's own current time against a five-minute window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Entities.Telemetry;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Common.Security.Encrypto;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System.Xml;
using ELROVAN.OperatingSystem.Networking;
namespace ELROVAN.AutomationManager.DataAccess.Components
{
    /// <summary>
    /// Data access object for <see cref="DispatcherEntity"/>
    /// </summary>
    public static class DispatcherDataAccess
    {
        /// <summary>
        /// Checks if DefaultProtocolEncryption option is turned on
        /// </summary>
        public static bool DefaultProtocolEncryptionEnabled
        {
            get 
            {
                // Only the Aes256 crypto type counts as enabled; any other value from
                // EncryptionKeyProvider.Instance gives false. TryInsert turns this into 1 or 0 for
                // the ProtocolEncryption column of a new row.
                if (EncryptionKeyProvider.Instance.CryptoType == global::ELROVAN.AutomationManager.Enums.CryptoType.Aes256)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Gets the information of the specified dispatcher instance from the database.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId">Database id of the dispatcher.</param>
        /// <returns></returns>
        public static Result TryGetData(IDbClient dbClient,
                                        Guid dispatcherId,
                                        out DispatcherEntity dispatcherEntity)
        {
            // The entity starts as null, so a caller that ignores the result still sees null
            // whenever no row was mapped.
            Result result = Result.NotOKResult;
            dispatcherEntity = null;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue("@dispatcherID", dispatcherId);
                    command.CommandText = "SELECT Name, Domain, Version FROM Dispatchers WHERE ID = @dispatcherID";
                    // The reader comes back as an out value and is handed to CloseReader in the
                    // finally block, however the try block ends.
                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        // Only the first row read is mapped, and a mapped row reports a count of
                        // 1.
                        if (reader.Read())
                        {
                            dispatcherEntity = new DispatcherEntity();

                            // The identity is built from the requested ID rather than read back,
                            // because the query does not select the ID column.
                            dispatcherEntity.IdentityInfo = new IdentityInfo(dispatcherId);
                            dispatcherEntity.Name = reader.GetString("Name");
                            dispatcherEntity.Domain = reader.GetString("Domain");
                            dispatcherEntity.Version = reader.GetString("Version");

                            result = new DataOKResult(1);
                        }
                        else
                        {
                            // A missing dispatcher is not a failure: the call succeeds with a
                            // count of 0 and dispatcherEntity stays null.
                            result = new DataOKResult(0);
                        }

                        // This closes the reader on the normal path. The finally block still
                        // passes the reader to CloseReader, which also covers an exception thrown
                        // while reading columns.
                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is not rethrown; the caller sees only the FailedResult, while
                // ExceptionHandler receives the exception itself.
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Gets the list of all dispatchers
        /// </summary>
        /// <param name="dispatcherList"></param>
        /// <returns></returns>
        public static Result TryGetList(out DispatcherList dispatcherList)
        {
            Result result = Result.NotOKResult;
            dispatcherList = null;

            IDbClient dbClient = null;
            try
            {
                // Borrows a pooled client and delegates to the overload that takes a client. The
                // borrowed client goes back to the pool in the finally block.
                result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TryGetList(dbClient, out dispatcherList);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
                result = new FailedResult(exc);
            }
            finally
            {
                // Runs on every path, including when TryGetClient did not succeed, in which case
                // dbClient holds whatever TryGetClient left in it.
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Gets the list of all dispatchers
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherList"></param>
        /// <returns></returns>
        public static Result TryGetList(IDbClient dbClient, out DispatcherList dispatcherList)
        {
            Result result = Result.NotOKResult;
            dispatcherList = null;

            IDataReader reader = null;
            try
            {
                // The number 17 is concatenated into the SQL text, so rows whose SystemType equals
                // 17 are left out. The remaining rows come back sorted by Name.
                string query = "SELECT Name, IPAddress, ID, Status, Roles FROM Dispatchers WHERE SystemType <> " + 17 + " ORDER BY Name";

                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = query;

                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        // The list is created only after the reader opens. On failure
                        // dispatcherList stays null, while a query with no matching rows yields an
                        // empty list and a count of 0.
                        dispatcherList = new DispatcherList();

                        while (reader.Read())
                        {
                            // The five locals hold Name, IPAddress, ID, Status and Roles in that
                            // order, and are passed to DispatcherListEntity in the same order.
                            string name = reader.GetString("Name");
                            string version = reader.GetString("IPAddress");
                            Guid id = reader.GetGuid("ID");
                            int type = reader.GetInt("Status");
                            int os = reader.GetInt("Roles");

                            DispatcherListEntity entity = new DispatcherListEntity(name, version, id, type, os);
                            dispatcherList.Add(entity);
                        }
                        reader.Close();

                        // The count equals the number of rows mapped; for example, 3 rows read
                        // gives DataOKResult(3).
                        result = new DataOKResult(dispatcherList.Count);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Gets the list of all dispatchers with specified DispatcherRoleType
        /// </summary>
        /// <returns></returns>
        public static Result TryGetDispatchersWithRole(IDbClient dbClient, DispatcherRoleType role, out DispatcherList dispatcherList)
        {
            Result result = Result.NotOKResult;
            dispatcherList = null;

            IDataReader reader = null;
            try
            {
                // Picks the SQL expression for the server's current time by database type. ORACLE
                // and DB2 use CURRENT_TIMESTAMP, and every other type falls to GETUTCDATE().
                // Taking the time from the server keeps the five-minute check below on the same
                // clock that sets LastUpdated in TryUpdate and TryUpdateStatus, not this machine's
                // clock.
                string currentDbDateTimeFnct = string.Empty;
                switch (dbClient.Type)
                {
                    case global::ELROVAN.DataAccess.DbType.ORACLE:
                        currentDbDateTimeFnct = "CURRENT_TIMESTAMP";
                        break;
                    case global::ELROVAN.DataAccess.DbType.DB2:
                        currentDbDateTimeFnct = "CURRENT_TIMESTAMP";
                        break;
                    default:
                        currentDbDateTimeFnct = "GETUTCDATE()";
                        break;
                }

                // The role filter is a bitmask test: a row matches when every bit of @role is set
                // in Roles. For example, Roles 6 (binary 110) matches role 2 because 6 & 2 = 2,
                // but not role 1 because 6 & 1 = 0. A role of 0 matches every row, since x & 0 =
                // 0. The time expression is formatted into the SQL text, while the role travels as
                // a parameter.
                string query = string.Format("SELECT Name, IPAddress, ID, Status, Roles, LastUpdated, {0} AS CurrentUTCDateTime FROM Dispatchers WHERE (Roles & @role) = @role", currentDbDateTimeFnct);
                
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The enum is converted to its integer value so the bitwise test compares
                    // plain numbers.
                    command.AddParameterWithValue("@role", Convert.ToInt32(role));
                    command.CommandText = query;

                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        dispatcherList = new DispatcherList();

                        DateTime now;
                        TimeSpan diff;

                        while (reader.Read())
                        {
                            string name = reader.GetString("Name");
                            string version = reader.GetString("IPAddress");
                            Guid id = reader.GetGuid("ID");
                            int type = reader.GetInt("Status");
                            int os = reader.GetInt("Roles");

                            DispatcherListEntity entity = new DispatcherListEntity(name, version, id, type, os);

                            // Staleness is checked only for entities that report Online, so
                            // LastUpdated and the server time are read just in this branch.
                            if (entity.Online == true)
                            {
                                DateTime updated = reader.GetDateTime("LastUpdated");
                                now = reader.GetDateTime("CurrentUTCDateTime");
                                diff = now.Subtract(updated);

                                // Worked example: LastUpdated 10:00 and CurrentUTCDateTime 10:07
                                // give 7 minutes, which is above 5, so the entity is shown
                                // offline. At 10:04 the gap is 4 minutes and the entity stays
                                // online. A gap of exactly 5 minutes also keeps it online, because
                                // the test is strictly greater than.
                                if (diff.TotalMinutes > 5)
                                {
                                    /* the status is only used in the controls, so it is not changed in the database */
                                    entity.Online = false;
                                }
                            }
                            // Every row that matched the role is added, stale or not, so the count
                            // includes dispatchers that were just marked offline.
                            dispatcherList.Add(entity);
                        }
                        reader.Close();

                        result = new DataOKResult(dispatcherList.Count);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Checks if the role service is already assigned to another dispatcher
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="role"></param>
        /// <param name="dispatcherGuid"></param>
        /// <param name="isAssigned"></param>
        /// <returns></returns>
        public static Result IsRoleAssignedToDispatcher(IDbClient dbClient, DispatcherRoleType role, Guid dispatcherGuid, out bool isAssigned)
        {
            // isAssigned only turns true when the query returns a row.
            Result result = EmptyResult.Empty;
            isAssigned = false;
            
            IDataReader reader = null;
            try
            {
                string currentDbDateTimeFnct = string.Empty;
                switch (dbClient.Type)
                {
                    case global::ELROVAN.DataAccess.DbType.ORACLE:
                        currentDbDateTimeFnct = "CURRENT_TIMESTAMP";
                        break;
                    case global::ELROVAN.DataAccess.DbType.DB2:
                        currentDbDateTimeFnct = "CURRENT_TIMESTAMP";
                        break;
                    default:
                        currentDbDateTimeFnct = "GETUTCDATE()";
                        break;
                }

                // Matches only the given dispatcher, and only when its Roles hold every bit of
                // @role. isAssigned therefore reflects the role bits alone, with no five-minute
                // check as in TryGetDispatchersWithRole.
                string query = string.Format("SELECT ID, LastUpdated, {0} AS CurrentUTCDateTime FROM Dispatchers WHERE ID = @dispatcherGuid AND (Roles & @role) = @role", currentDbDateTimeFnct);

                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue("@role", Convert.ToInt32(role));
                    command.AddParameterWithValue("@dispatcherGuid", dispatcherGuid);
                    command.CommandText = query;

                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            isAssigned = true;
                        }
                        reader.Close();

                        // Any query that ran reports DataOKResult(1), whether or not a row came
                        // back. The answer is in isAssigned, not in the count.
                        result = new DataOKResult(1);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Gets dispatcher properties.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <param name="currentUpdateGuid"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static Result TryGetDispatcherProperties(IDbClient dbClient, Guid dispatcherId, Guid currentUpdateGuid, out PropertiesEntity properties)
        {
            Result result = Result.NotOKResult;
            properties = null;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    // The base query selects by ID. An UpdateGuid clause is added only when
                    // currentUpdateGuid passes IsValid.
                    string query = "SELECT Properties, UpdateGuid FROM Dispatchers WHERE ID = @dispatcherID";

                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue("@dispatcherID", dispatcherId);
                    if (currentUpdateGuid.IsValid())
                    {
                        // With a current GUID supplied, a row whose stored UpdateGuid equals it is
                        // filtered out. A caller that already holds the latest properties
                        // therefore gets no row back.
                        query += " AND UpdateGuid <> @updateGuid";
                        command.AddParameterWithValue("@updateGuid", currentUpdateGuid);
                    }

                    command.CommandText = query;
                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        if (reader.Read())
                        {
                            properties = new PropertiesEntity
                            {
                                OwnerID = dispatcherId,
                                PropertiesXml = reader.GetBlob("Properties"),
                                UpdateGuid = reader.GetGuid("UpdateGuid")
                            };
                        }
                        else
                        {
                            // With no row, whether the dispatcher is absent or unchanged, the
                            // entity has only OwnerID set. PropertiesXml and UpdateGuid keep their
                            // defaults, so the caller must inspect the entity rather than the
                            // result.
                            properties = new PropertiesEntity {OwnerID = dispatcherId};
                        }
                        reader.Close();

                        // Both branches report DataOKResult(1), so the count never separates a
                        // fresh read from an empty one.
                        result = new DataOKResult(1);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Updates all dispatchers with same name with new values
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherEntity"></param>
        /// <param name="netInfo"></param>
        /// <returns></returns>
        public static Result TryUpdate(IDbClient dbClient,
            DispatcherEntity dispatcherEntity,
            NetworkInterfaceInfo netInfo)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    // The WHERE clause uses IdentityInfo.ComponentId, so only the row with that ID
                    // is changed. If no such row exists, nothing is written; TryInsert is the path
                    // that creates rows.
                    command.AddParameterWithValue("@componentID", dispatcherEntity.IdentityInfo.ComponentId);
                    // Text values go through PrepareSQL with a size argument: 50 for name, domain,
                    // OS version, service pack and version; 100 for the OS name; 255 for the IP
                    // address list and machine ID.
                    command.AddParameterWithValue("@dispatcherName", dbClient.PrepareSQL(dispatcherEntity.Name, 50));
                    command.AddParameterWithValue("@domain", dbClient.PrepareSQL(dispatcherEntity.Domain, 50));
                    command.AddParameterWithValue("@osName", dbClient.PrepareSQL(dispatcherEntity.OSInfo.OSName, 100));
                    command.AddParameterWithValue("@osMajorVer", dbClient.PrepareSQL(dispatcherEntity.OSInfo.Version, 50));
                    command.AddParameterWithValue("@servicePack", dbClient.PrepareSQL(dispatcherEntity.OSInfo.ServicePack, 50));
                    command.AddParameterWithValue("@langID", dispatcherEntity.OSInfo.Language);
                    command.AddParameterWithValue("@systemInfo", dispatcherEntity.SystemInfo.Info);
                    command.AddParameterWithValue("@systemType", (int)dispatcherEntity.SystemInfo.SystemType);
                    // Each update resets Validated to 0 and sets Status and IsActive to 1.
                    // LastUpdated is set from the server's GETUTCDATE() in the SQL, so the row
                    // counts as fresh for the five-minute checks.
                    command.AddParameterWithValue("@validated", 0);
                    command.AddParameterWithValue("@status", 1);
                    command.AddParameterWithValue("@version", dbClient.PrepareSQL(dispatcherEntity.Version, 50));
                    command.AddParameterWithValue("@ipAddress", dbClient.PrepareSQL(netInfo.IPAddresses.ToString(255), 255));
                    // IsSslUsed takes the client's ProtocolEncryption value; the
                    // ProtocolEncryption column itself is not part of this update.
                    command.AddParameterWithValue("@isSslUsed", dbClient.ProtocolEncryption);
                    command.AddParameterWithValue("@machineID", dbClient.PrepareSQL(dispatcherEntity.IdentityInfo.UniqueId, 255));
                    command.AddParameterWithValue("@netInfo", netInfo.ToBytes());
                    command.AddParameterWithValue("@isActive", 1);
                    command.AddParameterWithValue("@dotNetReleaseNumber", dispatcherEntity.OSInfo.DotNetReleaseNumber);

                    // Roles, WTCOffset, ProtocolEncryption, CacheSize and FreeCacheSpace are not
                    // in the SET list, so the values stored by the other setters survive a call to
                    // TryUpdate.
                    command.CommandText = "UPDATE Dispatchers SET Name = @dispatcherName, Domain = @domain, OSName = @osName, OSVersion = @osMajorVer, ServicePack = @servicePack, Language = @langID, SystemInfo = @systemInfo, SystemType = @systemType, Validated = @validated, Status = @status, Version = @version, IPAddress = @ipAddress, IsSslUsed = @isSslUsed, MachineID = @machineID, NetInfo = @netInfo, IsActive = @isActive, DotNetRelease = @dotNetReleaseNumber, LastUpdated = GETUTCDATE() WHERE ID = @componentID";
                    
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Inserts a new dispatcher.
        /// </summary>
        /// <returns></returns>
        public static Result TryInsert(IDbClient dbClient,
            DispatcherEntity dispatcherEntity,
            NetworkInterfaceInfo netInfo)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    // Binds the same values as TryUpdate plus the columns set only at creation.
                    // Each parameter name must match a placeholder in the VALUES list below.
                    command.AddParameterWithValue("@componentID", dispatcherEntity.IdentityInfo.ComponentId);
                    command.AddParameterWithValue("@dispatcherName", dbClient.PrepareSQL(dispatcherEntity.Name, 50));
                    command.AddParameterWithValue("@domain", dbClient.PrepareSQL(dispatcherEntity.Domain, 50));
                    command.AddParameterWithValue("@osName", dbClient.PrepareSQL(dispatcherEntity.OSInfo.OSName, 100));
                    command.AddParameterWithValue("@osMajorVer", dbClient.PrepareSQL(dispatcherEntity.OSInfo.Version, 50));
                    command.AddParameterWithValue("@servicePack", dbClient.PrepareSQL(dispatcherEntity.OSInfo.ServicePack, 50));
                    command.AddParameterWithValue("@langID", dispatcherEntity.OSInfo.Language);
                    command.AddParameterWithValue("@systemInfo", dispatcherEntity.SystemInfo.Info);
                    command.AddParameterWithValue("@systemType", (int)dispatcherEntity.SystemInfo.SystemType);
                    command.AddParameterWithValue("@validated", 0);
                    command.AddParameterWithValue("@status", 1);
                    // A new row starts with CacheSize and FreeCacheSpace at 0 until
                    // TrySetCacheSize stores real figures.
                    command.AddParameterWithValue("@cacheSize", 0);
                    command.AddParameterWithValue("@freeCacheSpace", 0);
                    command.AddParameterWithValue("@version", dbClient.PrepareSQL(dispatcherEntity.Version, 50));
                    command.AddParameterWithValue("@ipAddress", dbClient.PrepareSQL(netInfo.IPAddresses.ToString(255), 255));
                    command.AddParameterWithValue("@isSslUsed", dbClient.ProtocolEncryption);
                    command.AddParameterWithValue("@machineID", dbClient.PrepareSQL(dispatcherEntity.IdentityInfo.UniqueId, 255));
                    command.AddParameterWithValue("@netInfo", netInfo.ToBytes());
                    // ProtocolEncryption starts at 1 when the Aes256 crypto type is active and at
                    // 0 otherwise; TryUpdateProtocolEncryption can change it later.
                    command.AddParameterWithValue("@protocolEncryption", DefaultProtocolEncryptionEnabled ? 1 : 0);
                    // The OS minor and build versions are stored as PrepareSQL of an empty string
                    // with size 0.
                    command.AddParameterWithValue("@osMinorVer", dbClient.PrepareSQL(string.Empty, 0));
                    command.AddParameterWithValue("@osBuildVer", dbClient.PrepareSQL(string.Empty, 0));
                    command.AddParameterWithValue("@isActive", 1);
                    command.AddParameterWithValue("@dotNetReleaseNumber", dispatcherEntity.OSInfo.DotNetReleaseNumber);

                    // Roles and WTCOffset are written as literal 0. A new dispatcher therefore has
                    // no role bits and matches no nonzero role in TryGetDispatchersWithRole, and
                    // it has no offset until TryUpdateWtcOffset runs. LastUpdated uses the
                    // server's GETUTCDATE().
                    command.CommandText = "INSERT INTO Dispatchers (ID, Name, Domain, OSName, OSVersion, ServicePack, Language, SystemInfo, SystemType, Validated, Status, CacheSize, FreeCacheSpace, Version, IPAddress, IsSslUsed, MachineID, NetInfo, ProtocolEncryption, OSMinorVersion, OSBuildVersion, IsActive, DotNetRelease, Roles, WTCOffset, LastUpdated) VALUES (@componentID, @dispatcherName, @domain, @osName, @osMajorVer, @servicePack, @langID, @systemInfo, @systemType, @validated, @status, @cacheSize, @freeCacheSpace, @version, @ipAddress, @isSslUsed, @machineID, @netInfo, @protocolEncryption, @osMinorVer, @osBuildVer, @isActive, @dotNetReleaseNumber, 0, 0, GETUTCDATE())";
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Deletes the dispatcher
        /// </summary>
        /// <param name="dispatcherId"></param>
        /// <returns></returns>
        public static Result TryDelete(IDbClient dbClient, Guid dispatcherId)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    // Deletes only from the Dispatchers table, matching by ID.
                    command.CommandText = "DELETE FROM Dispatchers WHERE ID = @componentID";
                    command.AddParameterWithValue("@componentID", dispatcherId);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Sets the dispatcher status to offline in cases of shutdown.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        public static Result TryLogoff(IDbClient dbClient, Guid dispatcherId)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    // Sets Status to 0 without touching LastUpdated. TryCheckIsOnline then reports
                    // offline through its Status test, whatever the age of the row.
                    command.CommandText = "UPDATE Dispatchers SET Status = 0 WHERE ID = @dispatcherID";
                    command.AddParameterWithValue("@dispatcherID", dispatcherId);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Checks if the dispatcher subsystem is online
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="online"></param>
        /// <returns></returns>
        public static Result TryCheckIsOnline(IDbClient dbClient, Guid dispatcherId, out bool online)
        {
            Result result = Result.NotOKResult;
            online = false;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    // Status, LastUpdated and the server's current UTC time come back in one row,
                    // so the age is measured against a single clock.
                    command.CommandText = "SELECT Status, LastUpdated, GETUTCDATE() AS CurrentUTCDateTime FROM Dispatchers WHERE ID = @dispatcherID";
                    command.AddParameterWithValue("@dispatcherID", dispatcherId);
                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            // A dispatcher is online only when Status is above 0 and its last
                            // update is at most 5 minutes old. For example, LastUpdated 12:00 and
                            // server time 12:05 give exactly 5 minutes, which passes; 12:05:30
                            // gives 5.5 minutes, and online stays false.
                            if (reader.GetInt("Status") > 0)
                            {
                                DateTime updated = reader.GetDateTime("LastUpdated");
                                DateTime now = reader.GetDateTime("CurrentUTCDateTime");
                                TimeSpan diff = now.Subtract(updated);

                                if (diff.TotalMinutes <= 5)
                                {
                                    online = true;
                                }
                            }

                            // A found row reports a count of 1 whether or not the dispatcher is
                            // online; a missing row reports 0 with online false.
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Updates the status of dispatchers
        /// </summary>
        /// <returns></returns>
        public static Result TryUpdateStatus(IDbClient dbClient,
            Guid dispatcherId,
            int newStatus,
            NetworkInterfaceInfo netInfo,
            ConnectionInfo connectionInfo)
        {
            Result result = Result.NotOKResult;

            try
            {
                // Starts from the network interface XML and grafts the connection info's child
                // nodes under its root element.
                XmlDocument xmlDoc = netInfo.ToXmlDocument();

                foreach (XmlNode node in connectionInfo.ToXmlNode().ChildNodes)
                {
                    if (xmlDoc.DocumentElement != null)
                    {
                        // ImportNode with deep set to true copies each node and its descendants
                        // into xmlDoc, because XmlDocument rejects appending a node that belongs
                        // to another document. Importing copies rather than moves, so the source
                        // ChildNodes collection does not change during the loop.
                        xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(node, true));
                    }
                }

                byte[] netbytes = null;

                if (xmlDoc.DocumentElement != null)
                {
                    // The root element's OuterXml is stored as UTF-16 bytes via Encoding.Unicode.
                    // Without a root element, netbytes stays null and that null is bound as
                    // @netInfo.
                    netbytes = Encoding.Unicode.GetBytes(xmlDoc.DocumentElement.OuterXml);
                }

                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    // Each status update also refreshes LastUpdated from the server clock. This
                    // keeps a reporting dispatcher inside the five-minute window used by
                    // TryCheckIsOnline and TryGetDispatchersWithRole.
                    command.CommandText = "UPDATE Dispatchers SET Status = @status, NetInfo = @netInfo, LastUpdated = GETUTCDATE() WHERE ID = @dispatcherID";
                    command.AddParameterWithValue("@dispatcherID", dispatcherId);
                    command.AddParameterWithValue("@status", newStatus);
                    command.AddParameterWithValue("@netInfo", netbytes);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Gets status of dispatchers
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static Result TryGetStatus(IDbClient dbClient, Guid dispactherId, out int status)
        {
            Result result = Result.NotOKResult;
            // -1 marks that no value was read. It stays -1 when the row is missing or the query
            // fails.
            status = -1;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue("@dispatcherID", dispactherId);
                    command.CommandText = "SELECT Status FROM Dispatchers WHERE ID = @dispatcherID";
                    result = dbClient.TryExecuteReader(command, out reader);

                    if (result)
                    {
                        if (reader.Read())
                        {
                            status = reader.GetInt("Status");
                            // When no row matches, result keeps whatever TryExecuteReader returned
                            // rather than a count, and status keeps -1.
                            result = new DataOKResult(1);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Updates the db server offset from utc time.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <param name="wtcOffset"></param>
        /// <returns></returns>
        public static Result TryUpdateWtcOffset(IDbClient dbClient, Guid dispatcherId, int wtcOffset)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = "UPDATE Dispatchers SET WTCOffset = @wtcOffset WHERE ID = @dispatcherID";
                    command.AddParameterWithValue("@dispatcherID", dispatcherId);
                    // The offset is stored as given, with no range check here.
                    command.AddParameterWithValue("@wtcOffset", wtcOffset);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Udpates the protocol encryption
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <param name="hasEncryption"></param>
        /// <returns></returns>
        public static Result TryUpdateProtocolEncryption(IDbClient dbClient, Guid dispatcherId, bool hasEncryption)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = "UPDATE Dispatchers SET ProtocolEncryption = @protocolEncryption WHERE ID = @dispatcherID";
                    command.AddParameterWithValue("@dispatcherID", dispatcherId);
                    // The bool is bound directly, while TryInsert writes this column as the
                    // integer 1 or 0.
                    command.AddParameterWithValue("@protocolEncryption", hasEncryption);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        #region Admin task related

        /// <summary>
        /// Gets the last time stamp of the last sent telemetry
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="lastTelemetrySend"></param>
        /// <returns></returns>
        public static Result TryGetLastTelemetrySend(IDbClient dbClient, out DateTime lastTelemetrySend)
        {
            Result result = Result.OKResult;

            // lastTelemetrySend stays DateTime.MinValue whenever no valid time could be read.
            lastTelemetrySend = DateTime.MinValue;

            ELROVANDiagnostics.TraceInfo("Getting the time the telemetry was last sent");
                        
            try
            {
                IDataReader reader = null;
                try
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        // The time lives in the Data1 blob of the Setting row whose SettingType is
                        // TELEMETRY_COLLECTOR. TrySetLastTelemetrySendToNow writes it.
                        command.CommandText = "SELECT Data1 FROM Setting WHERE SettingType = @SettingType";
                        command.AddParameterWithValue("@SettingType", SettingType.TELEMETRY_COLLECTOR);
                        result = dbClient.TryExecuteReader(command, out reader);

                        if (result)
                        {
                            if (reader.Read())
                            {
                                byte[] value = reader.GetImage("Data1");
                                if (value != null)
                                {
                                    // Data1 is decoded as UTF-16 text and parsed with
                                    // DateTime.TryParse under the current culture; text that does
                                    // not parse falls back to MinValue. The writer uses
                                    // DateTime.UtcNow.ToString(), which also depends on the
                                    // culture, so the value round-trips when both sides run under
                                    // the same culture. The parsed value's Kind is Unspecified
                                    // even though it was written from UTC.
                                    if (DateTime.TryParse(Encoding.Unicode.GetString(value), out lastTelemetrySend) == false)
                                    {
                                        lastTelemetrySend = DateTime.MinValue;
                                    }
                                }

                                // A row with a null or unparsable Data1 still reports a count of 1
                                // with MinValue; a missing row reports 0.
                                result = new DataOKResult(1);
                            }
                            else
                            {
                                result = new DataOKResult(0);
                            }

                            reader.Close();
                        }
                    }
                }
                catch (Exception exc)
                {
                    result = new FailedResult(exc);
                    ExceptionHandler.HandleException(exc);
                }
                finally
                {
                    dbClient.CloseReader(ref reader);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Updates the last sent telemetry to current time
        /// </summary>
        /// <param name="dbClient"></param>
        /// <returns></returns>
        public static Result TrySetLastTelemetrySendToNow(IDbClient dbClient)
        {
            Result result = Result.OKResult;

            try
            {
                ELROVANDiagnostics.Trace("Setting the time the telemetry was last sent to now");
                
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    // This only updates. If no TELEMETRY_COLLECTOR row exists, nothing is written,
                    // and TryGetLastTelemetrySend keeps returning MinValue.
                    command.CommandText = "UPDATE Setting SET Data1 = @Data1 WHERE SettingType = @SettingType";
                    // Writes the current UTC time as UTF-16 bytes of its default string form,
                    // which is the text TryGetLastTelemetrySend decodes and parses.
                    command.AddParameterWithValue("@Data1", Encoding.Unicode.GetBytes(DateTime.UtcNow.ToString()));
                    command.AddParameterWithValue("@SettingType", SettingType.TELEMETRY_COLLECTOR);

                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Sets the dispatcher as the provider of the specified role service
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <returns></returns>
        public static Result TrySetAsRoleServiceProvider(IDbClient dbClient, Guid dispatcherId, string oldValue, SettingType roleService, bool settingExists)
        {
            Result result = Result.NotOKResult;

            try
            {
                // settingExists picks the path: update the existing Setting row for this role
                // service, or insert a new one.
                if (settingExists)
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.AddParameterWithValue("@Value", dispatcherId.ToELROVANString());
                        command.AddParameterWithValue("@settingType", roleService);
                        command.AddParameterWithValue("@OldValue", oldValue);
                        // The update matches only while Value still equals oldValue. If another
                        // dispatcher changed the provider after oldValue was read, no row matches.
                        // For example, if oldValue holds dispatcher A's string but the row now
                        // holds B's, the WHERE clause fails and B stays the provider.
                        command.CommandText = "UPDATE Setting SET Value = @Value WHERE SettingType = @settingType AND Value = @OldValue";

                        result = dbClient.TryExecute(command, true);
                    }
                }
                else
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        // A new setting row gets Guid.Empty as Target, a fresh RowGuid, and this
                        // dispatcher's ID string as Value.
                        command.AddParameterWithValue("@Target", Guid.Empty);
                        command.AddParameterWithValue("@settingType", roleService);
                        command.AddParameterWithValue("@Value", dispatcherId.ToELROVANString());
                        command.AddParameterWithValue("@RowGuid", Guid.NewGuid());
                        command.CommandText = "INSERT INTO Setting (Target, SettingType, Value, RowGuid) VALUES (@Target, @settingType, @Value, @RowGuid)";
                        result = dbClient.TryExecute(command, true);
                    }
                }
            }            
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Removes the role service setting
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="dispatcherId"></param>
        /// <param name="roleService"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        public static Result TryUnSetAsRoleServiceProvider(IDbClient dbClient, Guid dispatcherId, SettingType roleService, SettingType trigger)
        {
            Result result = Result.NotOKResult;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    // Clears Value only if it still names this dispatcher, so this call cannot
                    // remove a role that another dispatcher now provides.
                    command.AddParameterWithValue("@Value", string.Empty);
                    command.AddParameterWithValue("@settingType", roleService);
                    command.AddParameterWithValue("@OldValue", dispatcherId.ToELROVANString());
                    command.CommandText = "UPDATE Setting SET Value = @Value WHERE SettingType = @settingType AND Value = @OldValue";
                    result = dbClient.TryExecute(command, true);

                    // The trigger is bumped only when a row actually changed and trigger is above
                    // 0, so a SettingType of 0 skips it. The trigger call's own result is ignored;
                    // the method returns the UPDATE's result.
                    if (result.HasRecordsAffected)
                    {
                        if (trigger > 0)
                        {
                            SettingDataAccess.TryUpdateTrigger(dbClient, trigger);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Saves the size of the dispatcher's resource cache and the free space left for it.
        /// </summary>
        public static Result TrySetCacheSize(IDbClient dbClient, Guid dispatcherId, int currentCacheSize, long freeCacheSpace)
        {
            // Starts as a FailedResult, so the result reads as failed unless the update ran.
            Result result = new FailedResult("Not executed");
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The current size is stored as an int and the free space as a long. Both are
                    // written as given, with no bounds check.
                    command.CommandText = "UPDATE Dispatchers SET CacheSize = @cacheSize, FreeCacheSpace = @freeCacheSpace WHERE ID = @dispatcherID";
                    command.AddParameterWithValue("@dispatcherID", dispatcherId);
                    command.AddParameterWithValue("@cacheSize", currentCacheSize);
                    command.AddParameterWithValue("@freeCacheSpace", freeCacheSpace);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            return result;
        }

        /// <summary>
        /// Checks if any of the dispatchers is still listed as active
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="interval"></param>
        /// <param name="intervalType"></param>
        /// <returns></returns>
        public static Result TryCheckActive(IDbClient dbClient, int interval, DbIntervalType intervalType)
        {
            Result result = Result.NotOKResult;

            try
            {
                // GetUTCDateDiffSql builds a condition that the UTC difference from LastUpdated is
                // greater than interval units of intervalType. The returned text is appended to
                // the SQL after AND.
                string dateDiffFunction = dbClient.GetUTCDateDiffSql("LastUpdated", DbOperatorType.GreaterThan, interval, intervalType);
                // Only rows with Status exactly 1 are switched to 0; stale rows with other nonzero
                // statuses are left alone.
                string query = "UPDATE Dispatchers SET Status = 0 WHERE Status = 1 AND " + dateDiffFunction;

                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = query;
                    result = dbClient.TryExecute(command, true);

                    // When at least one dispatcher was marked offline, the DISPATCHERLISTGUID
                    // trigger is bumped. Its result is not checked, and the UPDATE's result is
                    // returned.
                    if (result.HasRecordsAffected)
                    {
                        SettingDataAccess.TryUpdateTrigger(dbClient, SettingType.DISPATCHERLISTGUID);
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }

            return result;
        }

        /// <summary>
        /// Gets the telemetry info
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="telemetry"></param>
        /// <returns></returns>
        public static Result TryGetTelemetryList(IDbClient dbClient, out DispatchersTelemetryEntity telemetry)
        {
            Result result = Result.NotOKResult;

            telemetry = null;

            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    // The query has no WHERE clause, so every Dispatchers row is included, unlike
                    // TryGetList, which skips SystemType 17.
                    string query = "SELECT Version, OSVersion, DotNetRelease, OSName FROM Dispatchers";

                    command.CommandType = CommandType.Text;
                    command.CommandText = query;
                    result = dbClient.TryExecuteReader(command, out reader);
                    if (result)
                    {
                        List<ComponentTelemetry> dispatchers = new List<ComponentTelemetry>();
                        
                        while (reader.Read())
                        {
                            // Each row becomes a ComponentTelemetry tagged as a Dispatcher,
                            // carrying the version, OS version, .NET release number and OS name.
                            var dispatcher = new ComponentTelemetry
                                                 {
                                                     Version = reader.GetString("Version"),
                                                     OSVersion = reader.GetString("OSVersion"),
                                                     DotNetRelease = reader.GetInt("DotNetRelease"),
                                                     OSName = reader.GetString("OSName"),
                                                     Type = TelemetryComponentType.Dispatcher
                                                 };

                            dispatchers.Add(dispatcher);
                        }

                        reader.Close();

                        // The entity is created only after all rows are read, so on any failure
                        // telemetry stays null.
                        telemetry = new DispatchersTelemetryEntity();

                        telemetry.Dispatchers = dispatchers;

                        // Success is reported as a plain OKResult rather than a DataOKResult with
                        // a count; the number of rows is telemetry.Dispatchers.Count.
                        result = Result.OKResult;
                    }
                }
            }
            catch (Exception exc)
            {
                result = new FailedResult(exc);
                ExceptionHandler.HandleException(exc);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        #endregion
    }
}
