/*
 * Writes agent rows to the database and checks one agent's unfinished jobs, each method building a
 * text command from the passed IDbClient and running it through that client. TryInsert and
 * TryUpdate bind nearly the same entity fields, plus dispatcher, SSL, crossing, communication GUID
 * and crypto settings. Both then call FormatExtendedInfo, which merges the entity's network and
 * extended info into one XML document. That document is stored as UTF-16 bytes, or as a binary
 * null when it has no root. TryDelete and TryCheckHasNotFinishedEveryBootJobs catch exceptions,
 * report them to ExceptionHandler and return a FailedResult, while the insert and update let
 * exceptions reach the caller.
 */
using System;
using System.Data;
using DbType = System.Data.DbType;
using System.Text;
using System.Xml;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    public static partial class AgentDataAccess
    {
        /// <summary>
        /// Sends the entity's fields as parameters of the Insert_Agent command. A new row starts
        /// with validated 0 and enabled 1, and the minor and build OS versions are sent as prepared
        /// empty strings. Booleans go out as 1 or 0 and enums as their int values. No exception is
        /// caught here, so a failure while reading the entity or running the command reaches the
        /// caller.
        /// </summary>
        public static Result TryInsert(IDbClient dbClient, AgentFullEntity entity, Guid dispatcherId, bool sslRequired, bool isCrossed, Guid communicationGUID, CryptoType cryptoType)
        {
            Result result;
            using (var dataCommand = dbClient.GetCommand())
            {
                dataCommand.CommandType = CommandType.Text;
                dataCommand.CommandText = "Insert_Agent";

                dataCommand.AddParameterWithValue("@componentID", entity.IdentityInfo.ComponentId);
                // Each text value passes through PrepareSQL with a per-column number: 50 here, 100
                // for the OS name, 255 for the machine ID and 10 for the two empty version
                // strings.
                dataCommand.AddParameterWithValue("@agentName", dbClient.PrepareSQL(entity.Name, 50));
                dataCommand.AddParameterWithValue("@domain", dbClient.PrepareSQL(entity.Domain, 50));
                dataCommand.AddParameterWithValue("@osName", dbClient.PrepareSQL(entity.OSInfo.OSName, 100));
                dataCommand.AddParameterWithValue("@osMajorVer", dbClient.PrepareSQL(entity.OSInfo.Version, 50));
                dataCommand.AddParameterWithValue("@servicePack", dbClient.PrepareSQL(entity.OSInfo.ServicePack, 50));
                dataCommand.AddParameterWithValue("@langID", entity.OSInfo.Language);
                dataCommand.AddParameterWithValue("@systemInfo", entity.SystemInfo.Info);
                dataCommand.AddParameterWithValue("@systemType", (int)entity.SystemInfo.SystemType);
                dataCommand.AddParameterWithValue("@validated", 0);
                dataCommand.AddParameterWithValue("@enabled", 1);
                dataCommand.AddParameterWithValue("@freeSpaceTemp", entity.FreeSpaceTemp);
                dataCommand.AddParameterWithValue("@freeSpaceProgramFiles", entity.FreeSpaceProgramFiles);
                dataCommand.AddParameterWithValue("@agentVersion", dbClient.PrepareSQL(entity.Version, 50));
                dataCommand.AddParameterWithValue("@dispatcherId", dispatcherId);
                dataCommand.AddParameterWithValue("@isSslUsed", sslRequired ? 1 : 0);
                dataCommand.AddParameterWithValue("@machineID", dbClient.PrepareSQL(entity.IdentityInfo.UniqueId, 255));
                dataCommand.AddParameterWithValue("@osMinorVer", dbClient.PrepareSQL(string.Empty, 10));
                dataCommand.AddParameterWithValue("@osBuildVer", dbClient.PrepareSQL(string.Empty, 10));
                dataCommand.AddParameterWithValue("@isCrossed", isCrossed ? 1 : 0);
                dataCommand.AddParameterWithValue("@communicationGUID", communicationGUID);
                dataCommand.AddParameterWithValue("@encryptionLevel", (int)cryptoType);
                dataCommand.AddParameterWithValue("@dotNetReleaseNumber", entity.OSInfo.DotNetReleaseNumber);

                // The XML is sent only when the network info produced a root element. Otherwise
                // the parameter is added with DbType.Binary and DBNull.Value. Encoding.Unicode
                // yields UTF-16 little-endian bytes, so whoever reads the column back must decode
                // with the same encoding.
                XmlDocument extendedInfo = FormatExtendedInfo(entity);
                if (extendedInfo.DocumentElement != null)
                    dataCommand.AddParameterWithValue("@extendedInfo", System.Text.Encoding.Unicode.GetBytes(extendedInfo.OuterXml));
                else
                    dataCommand.AddParameterWithValue("@extendedInfo", DbType.Binary, DBNull.Value);

                result = dbClient.TryExecute(dataCommand, true);
            }

            return result;
        }

        /// <summary>
        /// Binds the same fields as TryInsert except validated, enabled and the minor and build OS
        /// versions, so those values are not sent on update. Like TryInsert, it catches nothing.
        /// </summary>
        public static Result TryUpdate(IDbClient dbClient, AgentFullEntity entity, Guid dispatcherId, bool sslRequired, bool isCrossed, Guid communicationGUID, CryptoType cryptoType)
        {
            Result result;
            using (var dataCommand = dbClient.GetCommand())
            {
                dataCommand.CommandType = CommandType.Text;
                dataCommand.CommandText = "Update_Agent";

                dataCommand.AddParameterWithValue("@componentID", entity.IdentityInfo.ComponentId);
                dataCommand.AddParameterWithValue("@agentName", dbClient.PrepareSQL(entity.Name, 50));
                dataCommand.AddParameterWithValue("@domain", dbClient.PrepareSQL(entity.Domain, 50));
                dataCommand.AddParameterWithValue("@osName", dbClient.PrepareSQL(entity.OSInfo.OSName, 100));
                dataCommand.AddParameterWithValue("@osMajorVer", dbClient.PrepareSQL(entity.OSInfo.Version, 50));
                dataCommand.AddParameterWithValue("@servicePack", dbClient.PrepareSQL(entity.OSInfo.ServicePack, 50));
                dataCommand.AddParameterWithValue("@langID", entity.OSInfo.Language);
                dataCommand.AddParameterWithValue("@systemInfo", entity.SystemInfo.Info);
                dataCommand.AddParameterWithValue("@systemType", (int)entity.SystemInfo.SystemType);
                dataCommand.AddParameterWithValue("@freeSpaceTemp", entity.FreeSpaceTemp);
                dataCommand.AddParameterWithValue("@freeSpaceProgramFiles", entity.FreeSpaceProgramFiles);
                dataCommand.AddParameterWithValue("@agentVersion", dbClient.PrepareSQL(entity.Version, 50));
                dataCommand.AddParameterWithValue("@dispatcherId", dispatcherId);
                dataCommand.AddParameterWithValue("@isSslUsed", sslRequired ? 1 : 0);
                dataCommand.AddParameterWithValue("@machineID", dbClient.PrepareSQL(entity.IdentityInfo.UniqueId, 255));
                dataCommand.AddParameterWithValue("@isCrossed", isCrossed ? 1 : 0);
                dataCommand.AddParameterWithValue("@communicationGUID", communicationGUID);
                dataCommand.AddParameterWithValue("@encryptionLevel", (int)cryptoType);
                dataCommand.AddParameterWithValue("@dotNetReleaseNumber", entity.OSInfo.DotNetReleaseNumber);

                // Same extended-info handling as in TryInsert: UTF-16 bytes when a root exists, a
                // typed binary null otherwise.
                XmlDocument extendedInfo = FormatExtendedInfo(entity);
                if (extendedInfo.DocumentElement != null)
                    dataCommand.AddParameterWithValue("@extendedInfo", System.Text.Encoding.Unicode.GetBytes(extendedInfo.OuterXml));
                else
                    dataCommand.AddParameterWithValue("@extendedInfo", DbType.Binary, DBNull.Value);

                result = dbClient.TryExecute(dataCommand, true);
            }

            return result;
        }

        /// <summary>
        /// Runs Delete_Agent with the agent ID. Any exception from getting or running the command
        /// is passed to ExceptionHandler and turned into a FailedResult, so callers get a Result
        /// instead of an exception.
        /// </summary>
        public static Result TryDelete(IDbClient dbClient, Guid agentId)
        {
            Result result = null;

            try
            {
                using (var dataCommand = dbClient.GetCommand())
                {
                    dataCommand.CommandType = CommandType.Text;
                    dataCommand.CommandText = "Delete_Agent";

                    dataCommand.AddParameterWithValue("@agentID", agentId);

                    result = dbClient.TryExecute(dataCommand, true);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;              
        }

        /// <summary>
        /// Starts from the network info document. When it has a root, the extended info node is
        /// imported and appended under that root, with OrganisationalUnitId set to the system info
        /// value, and a FirstDispatcher value is set on the root. ImportNode with a deep copy is
        /// needed because the node belongs to another document. A document without a root is
        /// returned unchanged, and both callers then store null.
        /// </summary>
        private static XmlDocument FormatExtendedInfo(AgentFullEntity entity)
        {
            XmlDocument tmpExtended = entity.NetworkInfo.ToXmlDocument();
            if (tmpExtended.DocumentElement != null)
            {
                var xmlExtendedInfo = entity.ExtendedInfo.ToXmlNode();
                XmlOperations.SetIntNodeValue(xmlExtendedInfo, "OrganisationalUnitId", entity.SystemInfo.Info);
                tmpExtended.DocumentElement.AppendChild(tmpExtended.ImportNode(xmlExtendedInfo, true));
                XmlOperations.SetNodeValue(tmpExtended.DocumentElement, "FirstDispatcher", entity.FirstDispatcher);
            }

            return tmpExtended;
        }

        /// <summary>
        /// Counts this agent's rows in aJobAgent whose jasID falls in the set from
        /// JobStatusHelper.NotFinishedStateSql. The out flag is true when the count is above zero,
        /// and the count is returned in a DataOKResult. Example: three unfinished rows give true
        /// and DataOKResult(3); none give false and DataOKResult(0).
        /// </summary>
        public static Result TryCheckHasNotFinishedEveryBootJobs(IDbClient dbClient, Guid agentId, out bool hasNotFinishedEveryBootJobs)
        {
            hasNotFinishedEveryBootJobs = false;

            IDataReader dataReader = null;

            try
            {
                Result result;
                int countEveryBootJobs;
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    // The status set is formatted into the SQL text, while the agent ID is bound
                    // as a parameter.
                    dbCommand.CommandText = string.Format("SELECT COUNT(*) AS Column1 FROM aJobAgent WHERE agentID=@agentId AND jasID IN {0}", JobStatusHelper.NotFinishedStateSql);
                    dbCommand.AddParameterWithValue("@agentId", agentId);

                    result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
                    // A failed reader result is returned as is, leaving the flag false.
                    if (result)
                    {
                        countEveryBootJobs = 0;
                        // COUNT(*) yields one row; if none is read, the count stays 0.
                        if (dataReader.Read())
                        {
                            countEveryBootJobs = dataReader.GetInt("Column1");
                        }
                        dataReader.Close();
                    }
                    else
                        return result;
                }

                hasNotFinishedEveryBootJobs = countEveryBootJobs > 0;

                return new DataOKResult(countEveryBootJobs);
            }
            catch (Exception ex)
            {
                Result result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
                return result;
            }
            finally
            {
                // Runs on every exit, including the early return and the catch path, so the reader
                // is released even when the Close above was skipped by an exception.
                dbClient.CloseReader(ref dataReader);
            }
        }
    }
}
