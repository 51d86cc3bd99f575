/*
 * Checks a component identity against a configurable database table and works out which component
 * GUID it should carry. The result is written back into the IdentityInfo passed in.
 * TryVerifyIdentity first reads the oldest row whose ID field equals the component ID and compares
 * its stored unique ID with the caller's previous and current unique IDs. When that does not
 * confirm the ID, TryGetDbComponentId looks for a row by unique ID, first the previous one and
 * then the current one.
 */
using System;
using System.Data;
using ELROVAN.AutomationManager.Entities.Identification;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Identification
{
    /// <summary>
    /// Defines an Identity Provider that locates a component identity inside a database
    /// </summary>
    public class DatabaseIdentityProvider : IGlobalIdentityProvider
    {

        private string IDFieldName
        {
            get; set;
        }

        private string UniqueFieldName
        {
            get; set;
        }

        private string TableName
        {
            get; set;
        }

        /// <summary>
        /// Table and column names are formatted straight into the text, and only the component ID
        /// is bound as a parameter; ascending dtmCreationDate makes the first row read the oldest
        /// match.
        /// </summary>
        private String SelectByComponentIDCommand
        {
            get
            {
                return String.Format("SELECT {1},{2} FROM {0}" +
                    " WHERE {1} = @ComponentId" +
                    " ORDER BY dtmCreationDate ASC", TableName, IDFieldName, UniqueFieldName);
            }
        }

        private String SelectByUniqueIDCommand
        {
            get
            {
                return String.Format("SELECT {1} AS componentId,{2} FROM {0}" +
                    " WHERE {2} = @ComponentId" +
                    " ORDER BY dtmCreationDate ASC", TableName, IDFieldName, UniqueFieldName);
            }
        }

        /// <summary>
        /// Creates a new DatabaseIdentityProvider that handles a specific identity table
        /// </summary>
        public DatabaseIdentityProvider(String tableName, String idFieldName, String uniqueFieldName = "strUniqueID")
        {
            TableName = tableName;
            IDFieldName = idFieldName;
            UniqueFieldName = uniqueFieldName;
        }

        /// <summary>
        /// Tries to verify if the specified identity exists in the database
        /// </summary>
        /// <param name="dbClient">The database to connect to</param>
        /// <param name="currentID">The identity to check existence of</param>
        public Core.Result TryVerifyIdentity(IDbClient dbClient, IdentityInfo currentID)
        {
            Core.Result result = default(Core.Result);

            if (!currentID.IsValid())
            {
                result = new Core.FailedResult("Identification is not valid");
                return result;
            }
            // With no unique ID there is nothing to compare, so the identity is reported as found
            // and left unchanged.
            if (string.IsNullOrEmpty(currentID.UniqueId))
            {
                return new Core.DataAccess.DataOKResult(1);
            }

            IDataReader reader = null;
            try
            {
                Guid validID = Guid.Empty;    //The ID to save for the component identity
                bool idok = false;          //Wether the ID was chacked against the Db
                using (IDbCommand selectCommand = dbClient.GetCommand())
                {
                    selectCommand.CommandType = CommandType.Text;
                    selectCommand.CommandText = SelectByComponentIDCommand;
                    selectCommand.AddParameterWithValue("@ComponentId", currentID.ComponentId);

                    result = dbClient.TryExecuteReader(selectCommand, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            //Verify if the unique id is still the component id
                            string dbuniqueId = ((IDataRecord)reader)[UniqueFieldName].ToString().Trim();

                            // An empty stored unique ID sets idok, which later lets the caller's
                            // component ID be kept when neither unique-ID lookup finds a row.
                            if (string.IsNullOrEmpty(dbuniqueId) == true)
                            {
                                idok = true;
                            }

                            // Only a match on the previous or current unique ID confirms the
                            // component ID here; otherwise validID stays empty and the unique-ID
                            // lookups below decide.
                            if (idok == false && (dbuniqueId.Equals(currentID.PrevUniqueId) == true || dbuniqueId.Equals(currentID.UniqueId) == true))
                            {
                                validID = currentID.ComponentId;
                            }

                            result = new Core.DataAccess.DataOKResult(1);
                        }
                        else
                        {
                            // A component ID with no row also sets idok, so an unknown component
                            // keeps its own ID unless its unique ID is found on another row.
                            idok = true;
                            result = new Core.DataAccess.DataOKResult(0);
                        }
                        reader.Close();
                    }
                }

                if (result)
                {
                    if (validID.IsValid() == false)
                    {
                        // The previous unique ID is tried first, and the current one only when
                        // that finds no record; a found row's componentId replaces the ID.
                        // Example: stored unique ID "A", PrevUniqueId "B", UniqueId "C" and no
                        // rows for "B" or "C" leave idok false, so a new GUID is generated.
                        result = TryGetDbComponentId(dbClient, SelectByUniqueIDCommand, currentID.PrevUniqueId, out validID);
                        if (!result.HasRecordsAffected)
                        {
                            result = TryGetDbComponentId(dbClient, SelectByUniqueIDCommand, currentID.UniqueId, out validID);
                            if (!result.HasRecordsAffected)
                            {
                                validID = idok ? currentID.ComponentId : Guid.NewGuid();
                            }
                        }
                    }

                    if (result)
                    {
                        // When the unique ID is just the component ID in string form, it is
                        // rewritten to follow a changed component ID so the two stay equal.
                        if (currentID.ComponentId.ToELROVANString().Equals(currentID.UniqueId))
                        {
                            if (currentID.ComponentId.ToELROVANString().Equals(validID.ToELROVANString()) == false)
                            {
                                currentID.UniqueId = validID.ToELROVANString();
                            }
                        }
                        // Writing the resolved GUID into the caller's IdentityInfo is how the
                        // chosen ID reaches the caller; the returned Result only reports success.
                        currentID.ComponentId = validID;
                        result = new Core.DataAccess.DataOKResult(1);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception is passed to the shared handler and turned into a failed result, so
                // callers see the failure only through the Result.
                result = new Core.FailedResult(e);
                Core.ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Runs on every exit path, including exceptions thrown before the inline Close.
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        /// <summary>
        /// Helper method to check for an ID in the database table
        /// </summary>
        /// <param name="dbClient">The database to connect to</param>
        /// <param name="commandText">The command to perform</param>
        /// <param name="parameterValue">The parameter value to check</param>
        /// <param name="componentId">The retrieved component ID if any</param>
        private static Core.Result TryGetDbComponentId(IDbClient dbClient, String commandText, String parameterValue, out Guid componentId)
        {
            Core.Result result = default(Core.Result);

            // The out parameter gets Guid.Empty before any work, so it has a value on every return
            // path, including failures.
            Guid _componentId = Guid.Empty;
            componentId = _componentId;
            IDataReader reader = null;
            try
            {
                // An empty value is reported as zero records without querying, which sends the
                // caller on to its next lookup or fallback.
                if (string.IsNullOrEmpty(parameterValue))
                {
                    result = new Core.DataAccess.DataOKResult(0);
                    return result;
                }
                using (IDbCommand selectCommand = dbClient.GetCommand())
                {
                    selectCommand.CommandType = CommandType.Text;
                    selectCommand.CommandText = commandText;
                    selectCommand.AddParameterWithValue("@ComponentId", parameterValue);

                    result = dbClient.TryExecuteReader(selectCommand, out reader, true);
                    //Do we find a matching component id ?
                    if (result)
                    {
                        if (reader.Read())
                        {
                            // Only the first, oldest matching row is used; its componentId column
                            // comes from the alias in the command text.
                            componentId = reader.GetGuid("componentId");
                            result = new Core.DataAccess.DataOKResult(1);
                        }else
                        {
                            result = new Core.DataAccess.DataOKResult(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                result = new Core.FailedResult(e);
                Core.ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }
            return result;
        }
    }
}
