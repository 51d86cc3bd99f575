/*
 * Static data access on the Agent table for activation, online state, the WTCOffset value, the
 * DeployedOn time and license seat counts. Each method builds an IDbCommand from the given
 * IDbClient, runs it through TryExecute or TryExecuteReader and returns that Result, or a
 * FailedResult after passing the exception to ExceptionHandler. Out values keep their start values
 * unless a row is read, and methods that open a reader release it through CloseReader in a finally
 * block.
 */
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Resources;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    public static partial class AgentDataAccess
    {
        /// <summary>
        /// Moves DeployedOn of one agent by secondsToAdd seconds; the interval is written into the
        /// SQL text by GetDateAddSql for the database in use, while the agent id is a parameter.
        /// </summary>
        public static Result TryAdjustDeployedOn(IDbClient dbClient, Guid agentId, int secondsToAdd)
        {
            Result result = null;
            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    string sqlQuery = string.Format(@"
                UPDATE
                    Agent
                SET
                    DeployedOn = {0}
                WHERE
                    Agent.Id = @AgentId ",
                        dbClient.GetDateAddSql("DeployedOn", DbIntervalType.Second, secondsToAdd));

                    cmd.AddParameterWithValue("@AgentId", agentId);
                    cmd.CommandText = sqlQuery;
                    cmd.CommandType = CommandType.Text;

                    result = dbClient.TryExecute(cmd);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

		public static Result TryGetWtcOffset(IDbClient dbClient, Guid agentId, out int wtcOffset)
        {
            Result result = null;
            // -1 is what callers get when the agent has no row or the query fails.
            wtcOffset = -1;
            IDataReader dataReader = null;

            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
					cmd.CommandType = CommandType.Text;
                    cmd.AddParameterWithValue("@AgentId", agentId);
                    cmd.CommandText = @"SELECT Top 1 WTCOffset FROM Agent WHERE Agent.Id = @AgentId";

                    result = dbClient.TryExecuteReader(cmd, out dataReader);

                    // Only a found row yields DataOKResult(1); without one, the Result from
                    // TryExecuteReader is returned as is.
                    if (result)
                    {
                        if (dataReader.Read())
                        {
                            wtcOffset = dataReader.GetInt("WTCOffset");
                            result = new DataOKResult(1);
                        }
                        dataReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }

        public static Result TryUpdateWtcOffset(IDbClient dbClient, Guid agentId, int wtcOffset)
        {
            Result result = null;
            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    string sqlQuery = @"UPDATE Agent SET WTCOffset = @WTCOffset WHERE Id = @AgentId";

                    cmd.CommandType = CommandType.Text;
                    cmd.AddParameterWithValue("@AgentId", agentId);
                    cmd.AddParameterWithValue("@WTCOffset", wtcOffset);
                    cmd.CommandText = sqlQuery;

                    result = dbClient.TryExecute(cmd);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

		/// <summary>
		/// Marks the agent online under dispatcherId and stores its activation time;
		/// LastStatusUpdate takes the database server's GETDATE(), while LastActivation takes
		/// agentActivation.UTCDateTime from the caller.
		/// </summary>
		public static Result TryActivate(IDbClient dbClient, Guid dispatcherId, AgentActivationInfo agentActivation)
        {
            Result result = null;
            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    string typeUpdate = string.Empty;
                    // Only non-workstation agents get Client, SystemType and SSL written, e.g. a
                    // Server activation sets Client = 1 and SystemType = (int)SystemType.Server;
                    // for a Workstation these columns keep their stored values.
                    if (agentActivation.SystemType != AutomationManager.Enums.SystemType.Workstation)
                    {
                        typeUpdate = ", Client = 1, SystemType = @SystemType, SSL = @SSL";
                    }

                    string sql =
                    @"
                UPDATE 
                    Agent
                SET 
                IsOnline=1,LastStatusUpdate=GETDATE(),
                DispatcherId = @DispatcherID,
                LastActivation = @LastActivation " + typeUpdate +
                    @" WHERE 
                    Id=@AgentId";

                    cmd.CommandType = CommandType.Text;
                    cmd.AddParameterWithValue("@AgentId", agentActivation.AgentId);

                    cmd.AddParameterWithValue("@LastActivation", agentActivation.UTCDateTime);

                    cmd.CommandText = sql;
                    cmd.AddParameterWithValue("@IsOnline", 1);
                    cmd.AddParameterWithValue("@DispatcherId", dispatcherId);

                    // The two extra parameters are added only when their placeholders are in the
                    // statement.
                    if (!string.IsNullOrEmpty(typeUpdate))
                    {
                        cmd.AddParameterWithValue("@SystemType", (int)agentActivation.SystemType);
                        cmd.AddParameterWithValue("@SSL", agentActivation.SSL); 
                    }
                    result = dbClient.TryExecute(cmd);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }


        /// <summary>
        /// Sets isOnline to 0 on every agent whose LastActivation meets the GetUTCDateDiffSql
        /// condition built from interval and intervalType; nothing here sets an agent back online,
        /// TryActivate does that.
        /// </summary>
        public static Result TryCheckActive(IDbClient dbClient, int interval, DbIntervalType intervalType)
        {
            Result result = null;

            try
            {
                string dateDiffSQL = dbClient.GetUTCDateDiffSql("agent.LastActivation", DbOperatorType.GreaterThan, interval, intervalType);

                string checkAllSQL = @"
                UPDATE 
                    agent
                SET 
                    isOnline = 0
                FROM agent
                WHERE
                    " + dateDiffSQL;

                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = checkAllSQL;

                    result = dbClient.TryExecute(cmd);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

		/// <summary>
		/// Collects the CoreInformation XML of the job's agents through JobAgent, leaving out
		/// agents whose IsOnline is -1.
		/// </summary>
		public static Result TryGetAgentsInfoForJob(IDbClient dbClient, Guid masterJobId, out List<XmlDocument> agentInfoDocuments)
        {
            Result result = null;
            agentInfoDocuments = null;
            IDataReader dataReader = null;

            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText =
                        @"SELECT
                            agent.CoreInformation
                        FROM 
                            agent 
                        INNER JOIN JobAgent ON JobAgent.AgentId = agent.Id
                        WHERE agent.IsOnline != -1 AND JobAgent.JobId = @JobId";

                    cmd.AddParameterWithValue("@JobId", masterJobId);

                    result = dbClient.TryExecuteReader(cmd, out dataReader);

                    if (result)
                    {
                        // The list exists only when the query ran; it stays null on failure.
                        agentInfoDocuments = new List<XmlDocument>();
                        while (dataReader.Read())
                        {
                            var resultDoc = dataReader.GetXmlDocument("CoreInformation", XmlEncodingType.UTF_16);

                            // Rows with no XML, or XML without a root element, are skipped, so the
                            // DataOKResult count is the number of documents kept, not of rows
                            // read.
                            if (null != resultDoc && null != resultDoc.DocumentElement)
                            {
                                agentInfoDocuments.Add(resultDoc);
                            }
                        }

                        result = new DataOKResult(agentInfoDocuments.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }

        /// <summary>
        /// Counts seats among agents with AgentType 0, one row per SystemType.
        /// </summary>
        public static Result TryGetCurrentLicenseUsage(IDbClient dbClient, out int desktopCount, out int serverCount)
        {
            Result result = null;
            desktopCount = 0;
            serverCount = 0;
            IDataReader dataReader = null;

            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText =
                        @"SELECT
                          COUNT(agent.Id) as AgentSystemCount,
                          agent.SystemType
                          FROM 
                          agent 
                        WHERE AgentType = 0 GROUP BY agent.SystemType";

                    result = dbClient.TryExecuteReader(cmd, out dataReader);

                    if (result)
                    {
                        while (dataReader.Read())
                        {
                            var count = dataReader.GetInt("AgentSystemCount");

                            //find what platform it is and add how many seats are in use.
                            var systemType = dataReader.GetIntAsEnum("SystemType", SystemType.Workstation);
                            // Workstation and OSXClient count as desktops; Server, TerminalServer,
                            // Linux and OSXServer as servers; other types are ignored. E.g. rows
                            // (Workstation 5), (OSXClient 2), (Linux 3) give desktopCount 7 and
                            // serverCount 3.
                            switch (systemType)
                            {
                                case SystemType.Workstation:
                                case SystemType.OSXClient:
                                    desktopCount += count;
                                    break;
                                case SystemType.Server:
                                case SystemType.TerminalServer:
                                case SystemType.Linux:
                                case SystemType.OSXServer:
                                    serverCount += count;
                                    break;

                            }
                        }

                        dataReader.Close();

                        // OKResult carries no record count; if reading throws midway, the counts
                        // summed so far remain alongside the FailedResult.
                        result = Result.OKResult;

                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }
	}
}
