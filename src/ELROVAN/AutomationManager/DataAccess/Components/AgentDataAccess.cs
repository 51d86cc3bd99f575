/*
 * Reads agent data from the core.Agents table with READUNCOMMITTED hints, so the queries take no
 * shared locks and may see rows that are not yet committed. Lookups by ID, by name or by a set of
 * IDs turn rows into AgentMetaData or AgentBaseEntity objects, and a full scan builds telemetry
 * entries. The ID-only TryGetMetaData overload borrows a client from ClientPool and delegates to
 * the overload that takes a client. Each querying method sets its out value to null first,
 * releases the reader in a finally block and turns exceptions into FailedResult after passing them
 * to ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Telemetry;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    /// <summary>
    /// Provides methods for retrieving agent-related data from the database.
    /// </summary>
    public static partial class AgentDataAccess
    {
        #region Static Methods

        /// <summary>
        /// Gets agent meta data by identifier.
        /// </summary>
        /// <param name="agentId">The agent identifier.</param>
        /// <param name="agentMetaData">An instance of <see cref="IAgentMetaData" />, containing the agent meta data, or null.</param>
        /// <returns>
        /// An instance of <seealso cref="Result" />.
        /// </returns>
        public static Result TryGetMetaData(Guid agentId, out IAgentMetaData agentMetaData)
        {
            // dbClient starts null because the finally block passes it to ReturnClient on every
            // path, including when TryGetClient fails or throws.
            IDbClient dbClient = null;
            agentMetaData = null;
            Result result;
            try
            {
                var tryAcquireLockResult = ClientPool.TryGetClient(out dbClient);
                // A failed pool result is returned as is, leaving agentMetaData null.
                if (tryAcquireLockResult)
                {
                    result = TryGetMetaData(dbClient, agentId, out agentMetaData);
                }
                else
                {
                    result = tryAcquireLockResult;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Gets all the relevant information about a given agent.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="agentId">The agent identifier.</param>
        /// <param name="agentMetaData">An instance of <see cref="IAgentMetaData" />, containing the agent meta data, or null.</param>
        /// <returns>
        /// An instance of <see cref="Result" />, denoting whether the method passed or failed.
        /// </returns>
        public static Result TryGetMetaData(IDbClient dbClient, Guid agentId, out IAgentMetaData agentMetaData)
        {
            Result result;
            agentMetaData = null;
            IDataReader reader = null;
            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    string agentName;
                    command.CommandText = @"SELECT [Name]
                                                    FROM [core].[Agents] WITH (READUNCOMMITTED)
                                                    WHERE [Id] = @agent_id";
                    command.AddParameterWithValue(@"@agent_id", agentId);
                    // When the reader succeeds, a found row gives DataOKResult(1) and a missing
                    // one gives DataOKResult(0). Callers can therefore tell "not found" from a
                    // failure by the count.
                    if ((result = dbClient.TryExecuteReader(command, out reader, true)))
                    {
                        if (reader.Read())
                        {
                            agentName = reader.GetString(@"Name");
                            result = new DataOKResult(1);
                            // The metadata pairs the requested ID with the stored name, since only
                            // Name is selected.
                            agentMetaData = new AgentMetaData(agentId, agentName);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                // Runs on every path, so the reader is released even if an exception skipped the
                // Close above.
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        /// <summary>
        /// Tries to get the metadata for the given agent.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="agentName">Name of the agent.</param>
        /// <param name="agentMetaData">An instance of <see cref="IAgentMetaData" />, containing the agent meta data, or null.</param>
        /// <returns>
        /// An instance of <seealso cref="T:GalvoMex.Result" />.
        /// </returns>
        public static Result TryGetMetaData(IDbClient dbClient, string agentName, out IAgentMetaData agentMetaData)
        {
            Result result;
            agentMetaData = null;
            IDataReader reader = null;
            try
            {
                // A null or empty name skips the query and returns DataOKResult(0) with
                // agentMetaData null.
                if (!string.IsNullOrEmpty(agentName))
                {
                    // IndexOf finds the first dot, and everything from it onward is dropped.
                    // Example: "Host01.corp.local" becomes "Host01", which is sent as "host01". A
                    // name without a dot is used whole.
                    var lastIndexOf = agentName.IndexOf(@".");
                    if (lastIndexOf >= 0)
                    {
                        agentName = agentName.Substring(0, lastIndexOf);
                    }

                    using (var command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = @"SELECT [id],
                                                    [Name]
                                                    FROM [core].[Agents] WITH (READUNCOMMITTED)
                                                    WHERE lower([Name]) = @name";
                        // Both the column and the parameter are lowercased, so the match ignores
                        // case. If several names match, only the first returned row is used.
                        command.AddParameterWithValue(@"@name", agentName.ToLower());
                        if ((result = dbClient.TryExecuteReader(command, out reader, true)))
                        {
                            if (reader.Read())
                            {
                                result = new DataOKResult(1);
                                var agentId = reader.GetGuid(@"id");
                                var name = reader.GetString(@"Name");
                                agentMetaData = new AgentMetaData(agentId, name);
                            }
                            else
                            {
                                result = new DataOKResult(0);
                            }
                            reader.Close();
                        }
                    }
                }
                else
                {
                    // An empty name is reported as "nothing found", not as a failure.
                    result = new DataOKResult(0);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs on every path, including the empty-name one, where no reader was opened.
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        /// <summary>
        /// Gets all the relevant information about a given agent.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="agentId">The agent identifier.</param>
        /// <param name="agent">An instance of <see cref="AgentBaseEntity" />, containing the agent data, or null.</param>
        /// <returns>
        /// An instance of <see cref="Result" />, denoting whether the method passed or failed.
        /// </returns>
        public static Result TryGetData(IDbClient dbClient, Guid agentId, out AgentBaseEntity agent)
        {
            Result result;
            agent = null;
            IDataReader reader = null;
            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The parameter is bound before the command text is set; the text is only read
                    // when the command executes.
                    command.AddParameterWithValue(@"@agent_id", agentId);
                    command.CommandText = @"SELECT [Name],
                                               [Enabled],
                                               [ExpectedInterval],
                                               [LicenseCount]
                                               FROM [core].[Agents] WITH (READUNCOMMITTED)
                                               WHERE [Id] = @agent_id";
                    if ((result = dbClient.TryExecuteReader(command, out reader, true)))
                    {
                        // A found row gives DataOKResult(1). With no row, agent stays null and the
                        // successful reader result is returned instead of DataOKResult(0), unlike
                        // in TryGetMetaData.
                        if (reader.Read())
                        {
                            var name = reader.GetString(@"Name");
                            // The Enabled column is negated before it is passed as the third
                            // constructor argument.
                            var disabled = !reader.GetBoolean(@"Enabled");
                            var expectedInterval = reader.GetInt(@"ExpectedInterval");
                            var licenseCount = reader.GetInt(@"LicenseCount");

                            agent = new AgentBaseEntity(agentId, name, disabled, expectedInterval, licenseCount);
                            result = new DataOKResult(1);
                        }
                        reader.Close();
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
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        /// <summary>
        /// Tries to get list of agents.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="agentIds">The agent unique identifiers.</param>
        /// <param name="agents">The agents.</param>
        /// <returns>
        /// An instance of <seealso cref="Result" />.
        /// </returns>
        public static Result TryGetList(IDbClient dbClient, IEnumerable<Guid> agentIds, out IEnumerable<AgentBaseEntity> agents)
        {
            Result result;
            agents = null;
            IDataReader reader = null;
            try
            {
                using (var command = dbClient.GetCommand())
                {
                    // Builds a quoted list of GUIDs, each followed by a comma. Example: two IDs
                    // give "'a','b',", and Shorten is then called with the length minus one. A
                    // null sequence makes Aggregate throw, which the catch turns into a
                    // FailedResult.
                    var agentIdString = agentIds.Aggregate(string.Empty, (current, agentId) => current + $@"'{agentId}',");
                    // An empty sequence returns an empty list and DataOKResult(0) without
                    // querying. The finally block still runs with no reader opened.
                    if (agentIdString.Length == 0)
                    {
                        agents = new List<AgentBaseEntity>();
                        return new DataOKResult(0);
                    }
                    // The IDs are written into the SQL text as literals, so this command carries
                    // no parameters.
                    var sqlText = $@"SELECT [id],
                                       [Name],
                                       [Enabled],
                                       [ExpectedInterval],
                                       [LicenseCount]        
                                       FROM [core].[Agents] WITH (READUNCOMMITTED)
                                       WHERE Id in ({agentIdString.Shorten(agentIdString.Length - 1)})";

                    command.CommandType = CommandType.Text;
                    command.CommandText = sqlText;
                    if ((result = dbClient.TryExecuteReader(command, out reader, true)))
                    {
                        var agentEntities = new List<AgentBaseEntity>();
                        while (reader.Read())
                        {
                            var agentId = reader.GetGuid(@"id");
                            var agentName = reader.GetString(@"Name");
                            // The Enabled value is negated here too, matching what TryGetData
                            // passes as the third constructor argument.
                            var agentEnabled = !reader.GetBoolean(@"Enabled");
                            var agentExpectedInterval = reader.GetInt(@"ExpectedInterval");
                            var agentLicenseCount = reader.GetInt(@"LicenseCount");
                            var agent = new AgentBaseEntity(agentId, agentName, agentEnabled, agentExpectedInterval, agentLicenseCount);
                            agentEntities.Add(agent);
                        }

                        reader.Close();
                        agents = agentEntities;
                        // The count is the number of rows read. It can be smaller than the number
                        // of requested IDs when some are missing, and a repeated ID still yields
                        // only one row because IN matches each row once.
                        result = new DataOKResult(agentEntities.Count);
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
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Tries to get list of telemetry entities.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="telemetry">The telemetry.</param>
        /// <returns>
        /// An instance of <seealso cref="Result" />.
        /// </returns>
        public static Result TryGetTelemetryList(IDbClient dbClient, out AgentsTelemetryEntity telemetry)
        {
            Result result;
            telemetry = null;
            IDataReader reader = null;
            try
            {
                using (var command = dbClient.GetCommand())
                {
                    // Reads every column of every agent row, but only ClientVersion, OSVersion,
                    // DotNetRelease, OSName and AgentSystemTypeId are used.
                    var sqlStatement = @"SELECT *
                    FROM [core].[Agents] WITH (READUNCOMMITTED)"; 

                    command.CommandType = CommandType.Text;
                    command.CommandText = sqlStatement;
                    if ((result = dbClient.TryExecuteReader(command, out reader, true)))
                    {
                        var agents = new List<ComponentTelemetry>();
                        while (reader.Read())
                        {
                            var agent = new ComponentTelemetry
                            {
                                Version = reader.GetString("ClientVersion"),
                                OSVersion = reader.GetString("OSVersion"),
                                DotNetRelease = reader.GetInt("DotNetRelease"),
                                OSName = reader.GetString("OSName")
                            };

                            // The system type decides the telemetry type first; the version format
                            // is consulted only for systems other than Linux and OS X.
                            var agentType = reader.GetIntAsEnum<SystemType>("AgentSystemTypeId");
                            
                            //If operating system is Linux than it has to be a Linux agent
                            if (agentType == SystemType.Linux)
                            {
                                agent.Type = TelemetryComponentType.LinuxAgent;
                            }
                            //If it's OS X
                            else if(agentType == SystemType.OSXClient || agentType == SystemType.OSXServer)
                            {
                                agent.Type = TelemetryComponentType.MacAgent;
                            }
                            else
                            {
                                //A version number made of three parts denotes a VB.NET agent
                                if (agent.Version.Count(c => c == '.') == 2)
                                {
                                    // Example: "4.2.17" has two dots and becomes VBAgent.
                                    agent.Type = TelemetryComponentType.VBAgent;
                                }
                                else
                                {
                                    agent.Type = TelemetryComponentType.CSharpAgent;
                                }
                            }

                            agents.Add(agent);
                        }

                        reader.Close();

                        // Agents holds one entry per row, so an empty table gives an empty list
                        // rather than null.
                        telemetry = new AgentsTelemetryEntity
                        {
                            Agents = agents
                        };

                        // Result.OKResult carries no row count, unlike the DataOKResult used by
                        // the other readers.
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
                // Runs on every path, so the reader is released even when the row loop throws.
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        /// <summary>
        /// Tries to get list if agents.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="agents">The agents collection.</param>
        /// <returns>
        /// An instance of <seealso cref="T:GalvoMex.Result" />.
        /// </returns>
        public static Result TryGetList(IDbClient dbClient, out IEnumerable<AgentBaseEntity> agents)
        {
            // Delegates with an empty filter; the rows returned are whatever
            // TryGetListByNameFilter yields for that value.
            return TryGetListByNameFilter(dbClient, string.Empty, out agents);
        }
        #endregion
    }
}
