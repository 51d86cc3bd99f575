using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using System.Data;
using System.Xml;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    /// <summary>
    /// Handles data access with regards to agent specific settings.
    /// </summary>
    public static partial class AgentDataAccess
    {
        /// <summary>
        /// Tries to access the ELROVANAgent property list 
        /// </summary>
        /// <param name="dbClient">the database client to use for reading the data</param>
        /// <param name="agentId">the primary key</param>
        /// <param name="properties">the properties xml (with update information) - out</param>
        /// <returns>true if the properties were successfully accessed. false if not (empty list)</returns>
        public static Result TryGetAgentProperties(IDbClient dbClient, Guid agentId, out PropertiesEntity properties)
        {
            Result result;
            PropertiesEntity retVal = null;
            IDataReader dataReader = null;

            try
            {
                // create the db command
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    // add command parameters
                    dbCommand.AddParameterWithValue("@OWNERID", agentId);

                    // select the properties
                    dbCommand.CommandText = @"
						SELECT UPDATEGUID, PROPERTIES
						FROM AGENT WITH (NOLOCK)
						WHERE OWNERID = @OWNERID";

                    // execute the command
                    result = dbClient.TryExecuteReader(dbCommand, out dataReader);

                    if (result.IsOk)
                    {
                        if (dataReader.Read())
                        {
                            // get the current entries from the result
                            retVal = new PropertiesEntity()
                            {
                                OwnerID = agentId,
                                UpdateGuid = dataReader.GetGuid("UPDATEGUID"),
                                PropertiesXml = dataReader.GetBlob("PROPERTIES")
                            };
                            result = new DataOKResult(1);
                        }
                        else
                            result = new DataOKResult(0);

                        // close data reader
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

            properties = retVal;
            return result;
        }

        /// <summary>
        /// Tries to set the ELROVANAgent property list 
        /// </summary>
        /// <param name="dbClient">the database client to use for writing the data</param>
        /// <param name="agentId">the agent id - primary key</param>
        /// <param name="properties">the properties xml document to write</param>
        /// <returns>true if writing was successful. false if not</returns>
        public static Result TryUpdateAgentProperties(IDbClient dbClient, Guid agentId, XmlDocument properties)
        {
            Result result;
            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    // convert xml document to unicode string
                    var xmlBuffer = Encoding.Unicode.GetBytes(properties.OuterXml);

                    // add command parameters
                    dbCommand.AddParameterWithValue("@PROPERTIES", xmlBuffer);
                    dbCommand.AddParameterWithValue("@OWNERID", agentId);
                    dbCommand.AddParameterWithValue("@NEWGUID", Guid.NewGuid());

                    dbCommand.CommandType = CommandType.Text;

                    // update the agent data
                    dbCommand.CommandText = @"
                        UPDATE [AGENT]
						SET
						 PROPERTIES		= @PROPERTIES,
						 UPDATEGUID		= @NEWGUID
						WHERE OWNERID	= @OWNERID";

                    result = dbClient.TryExecute(dbCommand);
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
        /// Tries to access the ELROVANAgent property list using the agent id or the 
        /// combination of name and domain. At least one combination needs to be valid.
        /// </summary>
        /// <param name="dbClient">the database client to use for reading the data</param>
        /// <param name="agentId">the primary key - agent id</param>
        /// <param name="properties">the properties xml (with update information) - out</param>
        /// <param name="name">agent name</param>
        /// <param name="domain">agent domain</param>
        /// <returns>true if the properties were successfully accessed. false if not (empty list)</returns>
        public static Result TryGetAgentPropertiesForAtp(IDbClient dbClient, Guid agentId,
            out PropertiesEntity properties, string name = "", string domain = "")
        {
            Result result;
            PropertiesEntity retVal = null;
            IDataReader dataReader = null;

            try
            {
                // create the db command
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    bool filterPresent = false;
                    string expressionAddition = string.Empty;
                    string table = "AGENT" + " WITH (NOLOCK)";
                    string columns = "OWNERID, UPDATEGUID, PROPERTIES";

                    // add command parameters
                    if (agentId.IsValid())
                    {
                        expressionAddition += "FILTERAGENT.OWNERID = @OWNERID";
                        dbCommand.AddParameterWithValue("@OWNERID", agentId);
                        filterPresent = true;
                    }
                    if (!string.IsNullOrEmpty(name))
                    {
                        expressionAddition += (filterPresent) ? " AND FILTERAGENT.NAME = @NAME" : "FILTERAGENT.NAME = @NAME";
                        dbCommand.AddParameterWithValue("@NAME", name);
                        filterPresent = true;
                    }
                    if (!string.IsNullOrEmpty(domain))
                    {
                        expressionAddition += (filterPresent) ? " AND FILTERAGENT.DOMAIN = @DOMAIN" : "FILTERAGENT.DOMAIN = @DOMAIN";
                        dbCommand.AddParameterWithValue("@DOMAIN", domain);
                    }

                    dbCommand.CommandType = CommandType.Text;
                    // select the properties
                    dbCommand.CommandText = dbClient.GetTopSelectSql(1, columns, table, expressionAddition, "FILTERAGENT", null);

                    // execute the command
                    result = dbClient.TryExecuteReader(dbCommand, out dataReader);
                    if (result.IsOk)
                    {
                        if (dataReader.Read())
                        {
                            // get the current entries from the result
                            retVal = new PropertiesEntity()
                            {
                                OwnerID = dataReader.GetGuid("OWNERID"),
                                UpdateGuid = dataReader.GetGuid("UPDATEGUID"),
                                PropertiesXml = dataReader.GetBlob("PROPERTIES")
                            };
                            result = new DataOKResult(1);
                        }
                        else
                            result = new DataOKResult(0);

                        // close data reader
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

            properties = retVal;
            return result;
        }

        /// <summary>
        /// Use the AgentId if it is available. Otherwise use the name and domain to determine the AgentID.
        /// Updates selected data items (Idle and LastUpdatedUtc) of a ELROVANAgent 
        /// property list (Properties)
        /// </summary>
        /// <param name="dbClient">the database client to use for writing the data</param>
        /// <param name="agentId">the agent id - primary key</param>
        /// <param name="properties">the properties xml document to write</param>
        /// <param name="name">agent name</param>
        /// <param name="domain">agent domain</param>
        /// <returns>true if writing was successful. false if not</returns>
        public static Result TryUpdateAgentPropertiesForAtp(IDbClient dbClient, Guid agentId, XmlDocument properties,
            string name = "", string domain = "")
        {
            Result result;
            try
            {
                // create the db command
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    // convert xml document to unicode string
                    var xmlBuffer = Encoding.Unicode.GetBytes(properties.OuterXml);

                    PropertiesEntity propertiesEntity;
                    result = TryGetAgentPropertiesForAtp(dbClient, agentId, out propertiesEntity, name, domain);

                    if (result.IsOk && propertiesEntity != null)
                    {
                        agentId = propertiesEntity.OwnerID;

                        // update the agent data
                        string expressions = @"
                        UPDATE FILTERAGENT
                        SET UPDATEGUID = @NEWGUID, PROPERTIES = @PROPERTIES, LASTUPDATEDUTC = current_timestamp
                        FROM AGENT FILTERAGENT
                        WHERE ";
                        if (agentId.IsValid())
                        {
                            expressions += "FILTERAGENT.OWNERID = @OWNERID";
                            dbCommand.AddParameterWithValue("@OWNERID", agentId);
                        }

                        // add command parameters
                        dbCommand.AddParameterWithValue("@PROPERTIES", xmlBuffer);
                        dbCommand.AddParameterWithValue("@NEWGUID", Guid.NewGuid());
                        dbCommand.CommandType = CommandType.Text;

                        dbCommand.CommandText = expressions;

                        result = dbClient.TryExecute(dbCommand);
                    }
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
        /// Gets the agent ids to which a console user is related to
        /// xpath is (Properties/ConsoleUsers/User/UserInfo[OuName = '<ouName>' and UserName = '<userName>')
        /// plus the updated timestamp within 24 hours of timestamp of last access
        /// </summary>
        /// <param name="dbClient">the database client to use for reading the data</param>
        /// <param name="personIdentifier">full qualified <username>@<domainname> of the person</param>
        /// <param name="isOnlineAndActive">true to filter for an online and active agent - normal mode.
        ///     false for maintenance mode</param>
        /// <param name="agentIds">the list of found agents - out</param>
        /// <returns>true if at least one agent could be identified. false if not</returns>
        public static Result TryGetAgentsByPersonIdentifier(IDbClient dbClient, string personIdentifier,
            bool isOnlineAndActive, out List<Guid> agentIds)
        {
            Result result;
            List<Guid> retVal = null;
            IDataReader dataReader = null;

            try
            {
                string query = @"
					SELECT OWNERID, NAME, PROPERTIES
					FROM AGENT WITH (NOLOCK)";

                // create the db command
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    // add command parameters
                    dbCommand.AddParameterWithValue("@LASTUPDATEDUTCHOURS", 24);
                    dbCommand.AddParameterWithValue("@USERNAMECHECK", string.Format("%{0}%", personIdentifier.Trim().ToLower()));

                    if (isOnlineAndActive)
                    {
                        query += @" 
						WHERE DateDiff(Hour,	[LASTUPDATEDUTC], getutcdate()) <= @LASTUPDATEDUTCHOURS
												AND LOWER(CONVERT(NVARCHAR(MAX), [PROPERTIES])) LIKE @USERNAMECHECK";
                    }
                    else // for maintenance mode
                    {
                        query += @"
						WHERE PROPERTIES.exist('declare namespace AgentProperties=""http://elrovan.com/tlscomponent/AgentProperties/1.0.0.0"" 
											(/AgentProperties:AgentProperties/AgentProperties:ConsoleUsers/AgentProperties:User/AgentProperties:UserInfo[fn:lower-case((AgentProperties:UserName)[1]) eq sql:variable(""@UN"")])')";
                        dbCommand.AddParameterWithValue("@UN", personIdentifier.Trim().ToLower());
                    }

                    dbCommand.CommandText = query;
                    // select the properties
                    result = dbClient.TryExecuteReader(dbCommand, out dataReader);
                    if (result.IsOk)
                    {
                        retVal = new List<Guid>();
                        while (dataReader.Read())
                        {
                            var name = dataReader.GetString("NAME");
                            var id = dataReader.GetGuid("OWNERID");
                            var props = dataReader.GetString("PROPERTIES");

                            ELROVANDiagnostics.Trace("AgentDataAccess::TryGetAgentsByPersonIdentifier - found {0} {1} {2}",
                                                 name, personIdentifier, props);
                            if (id.IsValid())
                            {
                                retVal.Add(id);
                            }
                        }

                        // close data reader
                        dataReader.Close();
                        result = new DataOKResult(retVal.Count);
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

            agentIds = retVal;
            return result;
        }

        /// <summary>
        /// Tries to get the last console users for a particular user
        /// <p>Note that using xpath in MSSQL doesn't work well; using XQuery instead</p>
        /// </summary>
        /// <param name="dbClient">the database client to use for reading the data</param>
        /// <param name="personIdentifier">full qualified <username>@<domainname> of the person</param>
        /// <param name="lastConsoleUsers">the found people - out</param>
        public static Result TryGetLastConsoleUsers(IDbClient dbClient, string personIdentifier, out List<LastConsoleUserInfo> lastConsoleUsers)
        {
            Result result;
            List<LastConsoleUserInfo> retVal = null;
            IDataReader dataReader = null;

            try
            {
                var un = personIdentifier.Trim().ToLower();
                // create the db command
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    dbCommand.AddParameterWithValue("@LASTUPDATEDUTCHOURS", 24);
                    dbCommand.AddParameterWithValue("@USERNAMECHECK", string.Format("%{0}%", un));

                    // add command parameters
                    dbCommand.AddParameterWithValue("@UN", un);
                    dbCommand.CommandText = @"
                        SELECT OWNERID,NAME,STATUS,ENABLED,PROPERTIES,UPDATEGUID
						FROM AGENT WITH (NOLOCK)
						WHERE PROPERTIES.exist('declare namespace AgentProperties=""http://elrovan.com/tlscomponent/AgentProperties/1.0.0.0"" 
											(/AgentProperties:AgentProperties/AgentProperties:ConsoleUsers/AgentProperties:User/AgentProperties:UserInfo[fn:lower-case((AgentProperties:UserName)[1]) eq sql:variable(""@UN"")])')";
                    // execute the command
                    result = dbClient.TryExecuteReader(dbCommand, out dataReader);
                    if (result.IsOk)
                    {
                        retVal = new List<LastConsoleUserInfo>();
                        while (dataReader.Read())
                        {
                            // get the result
                            var props = dataReader.GetXmlDocument("PROPERTIES", XmlEncodingType.UTF_16);
                            DateTime? lastUpdatedUtc = null;
                            if (props != null)
                                lastUpdatedUtc = props.DocumentElement.GetDateTimeNodeValue("LastUpdatedUtc");

                            var conservationState = dataReader.GetString("ENABLED");
                            var info = new LastConsoleUserInfo()
                            {
                                AgentStatus = dataReader.GetInt("STATUS"),
                                AgentName = dataReader.GetString("NAME"),
                                AgentId = dataReader.GetGuid("OWNERID"),
                                User = un,
                                IsActive = conservationState.StartsWith("A"),
                                LastUpdatedUtc = lastUpdatedUtc,
                            };

                            retVal.Add(info);
                        }

                        // close data reader
                        dataReader.Close();
                        result = new DataOKResult(retVal.Count);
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

            lastConsoleUsers = retVal;
            return result;
        }
    }
}
