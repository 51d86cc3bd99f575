/*
 * Converts variable data from database tables into the XML variables section of the global custom
 * settings and of agent or team settings documents. TryConvert loads the global settings document,
 * or starts an empty one, and wraps its variables node in a container. It then copies categories,
 * global variables, tenant values and per-agent or per-team values into it, in that order. The
 * static category map is rebuilt on each run and shared by these steps. Each step runs only if the
 * ones before it succeeded, and the global document is saved last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using ELROVAN.AutomationManager.ObjectModel.Variables;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.DataAccess.Tables.Properties;

namespace ELROVAN.AutomationManager.DataAccess.Tables.DataConverters
{
    static partial class VariablesConverter
    {
        /// <summary>
        /// Maps a database category ID to the container category already matched by name when the
        /// two IDs differ. It is refilled by TryConvertExistingCategory and read by
        /// TryConvertExistingGlobalVariables, so categories must be converted first.
        /// </summary>
        private static Dictionary<Guid, VariableCategory> _ConvertedCategories;

        // NOTE: all variable data is stored in the database in binary format encoded using UTF-16
        private const string XML_DETAIL = @"
        <details>
           <value1>{0}</value1>
        </details>";


        public static Result TryConvert(IDbClient dbClient)
        {
            Result result;

            try
            {
                // The map is replaced on every run, so IDs from an earlier conversion are never
                // reused.
                _ConvertedCategories = new Dictionary<Guid, VariableCategory>();

                XmlDocument globalSettings;
                // A successful load with no stored row reports zero records affected. That count
                // is used again at the save step to choose between insert and update.
                Result loadResult = TryLoadGlobalSettings(dbClient, Guid.Empty, out globalSettings);
                result = loadResult;
                if (loadResult)
                {
                    // No row was found, so an empty document with the global settings root name is
                    // created and filled in memory.
                    if (globalSettings == null) globalSettings = XmlOperations.CreateDocument(Resources.kNameamGlobalSettings, XmlEncodingType.UTF_16);
                    // Null here means the document has no root element. In that case the load
                    // result is returned and nothing is converted or saved.
                    VariablesContainer globalSettingsContainer = LoadVariablesContainer(globalSettings, null);
                    if (globalSettingsContainer != null)
                    {
                        // Categories must be converted before variables, because the variable step
                        // resolves category IDs through the map filled here.
                        if (result) result = TryConvertExistingCategory(dbClient, globalSettingsContainer);
                        if (result) result = TryConvertExistingGlobalVariables(dbClient, globalSettingsContainer);
                        if (result) result = TryConvertExistingTeamAgentVariables(dbClient, globalSettingsContainer);

                        // An insert is used when no global settings row existed, for example a
                        // load with a count of 0, and an update is used otherwise.
                        if (result) result = TrySaveGlobalCustomSettings(dbClient, globalSettingsContainer, loadResult.HasRecordsAffected == false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a failed Result, so callers only need to
                // check the returned value.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Reads the global custom settings row for the target. The returned DataOKResult count (1
        /// or 0) tells callers whether a row exists, and globalSettings stays null when there is
        /// none.
        /// </summary>
        private static Result TryLoadGlobalSettings(IDbClient dbClient, Guid target, out XmlDocument globalSettings)
        {
            Result result = default;
            XmlDocument globalSettingsDefault = null;
            IDataReader reader = null;
            globalSettings = globalSettingsDefault;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = Resources.GetGlobalCustomSettings;

                    command.AddParameterWithValue("@Target", target);
                    command.AddParameterWithValue("&DataFormat", 13);

                    result = dbClient.TryExecuteReader(command, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            XmlDocument doc = reader.GetXmlDocument("Data", XmlEncodingType.UTF_16);
                            // A row with a null Data column still yields a usable empty document,
                            // so the caller only sees null when no row was found.
                            if (doc == null) doc = XmlOperations.CreateDocument(Resources.kNameamGlobalSettings, XmlEncodingType.UTF_16);
                            globalSettings = doc;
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
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs even after an exception, so the reader is released on every path.
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Returns a container over the variables node under the document root and creates that
        /// node when it is absent. Because the node belongs to the document, later changes to the
        /// container show up in the document's OuterXml when it is saved. Returns null only if the
        /// document or its root element is null.
        /// </summary>
        private static VariablesContainer LoadVariablesContainer(XmlDocument xmlDoc, VariablesContainer parent)
        {
            XmlNode node = null;
            VariablesContainer container = null;

            if (xmlDoc != null && xmlDoc.DocumentElement != null)
            {
                node = xmlDoc.DocumentElement.SelectSingleNode(AutomationManager.ObjectModel.InvariantString.VariablesNodeName);
                if (node == null) node = XmlOperations.CreateNode(xmlDoc.DocumentElement, AutomationManager.ObjectModel.InvariantString.VariablesNodeName);

                container = new VariablesContainer(node, parent);
            }

            return container;
        }

		/// <summary>
		/// Merges database categories into the container by name. A name not yet present is added
		/// under its database ID. A name already present is recorded in the category map so the
		/// database ID can still be resolved later. A duplicate database ID makes Add throw, which
		/// is reported as a failed result.
		/// </summary>
		private static Result TryConvertExistingCategory(IDbClient dbClient, VariablesContainer globalVariablesContainer)
        {
            Result result = default;
            IDataReader reader = null;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = Resources.GetVariableCategories;
                    command.AddParameterWithValue("&DataFormat", 4);

                    result = dbClient.TryExecuteReader(command, out reader, true);
                    if (result)
                    {
                        while (reader.Read())
                        {
                            Guid categoryId = reader.GetGuid("CategoryID");
                            string categoryName = reader.GetString("Name");

                            // The lookup is by name, so a category named "Billing" in both places
                            // is matched even if its ID differs.
                            VariableCategory category = globalVariablesContainer.GetCategory(categoryName, true);
                            if (category == null)
                            {
                                globalVariablesContainer.AddCategory(categoryId, categoryName);
                            }
                            else
                            {
                                _ConvertedCategories.Add(categoryId, category);
                            }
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
        /// Runs in two passes. The first adds global-scope variables (scope 1) with their
        /// categories. The second overwrites values from tenant-scope rows (scope 2) on variables
        /// that already exist in the container. The second pass runs only if the first succeeded.
        /// </summary>
        private static Result TryConvertExistingGlobalVariables(IDbClient dbClient, VariablesContainer globalVariablesContainer)
        {
            Result result = default;
            IDataReader reader = null;

            // globally scoped variables

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = Resources.GetGlobalVariables;
                    command.AddParameterWithValue("@ScopeID", 1);
                    command.AddParameterWithValue("@Target", Guid.Empty);

                    result = dbClient.TryExecuteReader(command, out reader, true);
                    if (result)
                    {
                        while (reader.Read())
                        {
                            Guid variableId = reader.GetGuid("ID");
                            string variableName = reader.GetString("Name");
                            string variableValue = reader.GetString("Value");
                            Guid categoryId = reader.GetGuid("CategoryID");

                            // don't convert the same record multiple times
                            if (!globalVariablesContainer.VariableExists(variableId))
                            {
                                // The direct ID lookup finds categories added under their database
                                // ID. The map covers categories matched by name, and if both miss,
                                // TryGetValue leaves the category null.
                                VariableCategory category = globalVariablesContainer.GetCategory(categoryId, true);
                                if (category == null)
                                {
                                    _ConvertedCategories.TryGetValue(categoryId, out category);
                                }

                                // Converted variables are always created as text variables.
                                globalVariablesContainer.AddVariable(variableId, variableName, variableValue, category, VariableType.Text, null);
                            }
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

            // global tenant variables

            if (result)
            {
                try
                {
                    using (var command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = Resources.GetGlobalTenantVariables;
                        command.AddParameterWithValue("@ScopeID", 2);
                        command.AddParameterWithValue("@Target", Guid.Empty);

                        result = dbClient.TryExecuteReader(command, out reader, true);
                        if (result)
                        {
                            while (reader.Read())
                            {
                                Guid variableId = reader.GetGuid("ID");
                                string variableValue = reader.GetString("Value");

                                // Escaping turns characters such as < and & into entities. For
                                // example, the value a<b becomes <value1>a&lt;b</value1>, which
                                // keeps the details document well formed.
                                XmlDocument valueDoc = XmlOperations.CreateDocument(string.Format(XML_DETAIL, System.Security.SecurityElement.Escape(variableValue)), XmlEncodingType.UTF_16);

                                globalVariablesContainer.UpdateVariable(variableId, valueDoc.DocumentElement);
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
            }

            return result;
        }

		/// <summary>
		/// Copies variable values onto agent or team settings documents identified by ObjectID.
		/// Every row is buffered first, the settings document for each distinct ObjectID is loaded
		/// once, the values are applied, and then every touched document is saved.
		/// </summary>
		private static Result TryConvertExistingTeamAgentVariables(IDbClient dbClient, VariablesContainer globalVariablesContainer)
        {
            Result result = default;
            IDataReader reader = null;

            try
            {
                // Rows are buffered so the reader can be closed before the per-object settings
                // queries run.
                List<TempVariable> tmpVariables = new List<TempVariable>();

                // load the variables
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = Resources.GetTeamAgentVariables;
                    command.AddParameterWithValue("@ScopeID", 2);
                    command.AddParameterWithValue("@Target", Guid.Empty);

                    result = dbClient.TryExecuteReader(command, out reader, true);
                    if (result)
                    {
                        while (reader.Read())
                        {
                            TempVariable tmpVariable = new TempVariable()
                            {
                                ObjectId = reader.GetGuid("ObjectID"),
                                VariableId = reader.GetGuid("ID"),
                                VariableValue = reader.GetString("Value")
                            };

                            tmpVariables.Add(tmpVariable);
                        }

                        reader.Close();
                        // The count of buffered rows replaces the reader result, so the block
                        // below is skipped when no rows were read.
                        result = new DataOKResult(tmpVariables.Count);
                    }
                }

                if (result.HasRecordsAffected)
                {
                    // collect variable containers
                    Dictionary<Guid, VariablesContainer> containers = new Dictionary<Guid, VariablesContainer>();
                    foreach (var tmpVariable in tmpVariables)
                    {
                        VariablesContainer container;
                        if (!containers.TryGetValue(tmpVariable.ObjectId, out container))
                        {
                            XmlDocument settings;

                            // Each ObjectID is first tried as an agent, and a missing agent row
                            // falls back to the team settings.
                            result = TryLoadAgentSettings(dbClient, tmpVariable.ObjectId, out settings);
                            // A failed load stops the loop, and the save loop below is then
                            // skipped because it is guarded by the same result.
                            if (!result) break;

                            if (!result.HasRecordsAffected)
                            {
                                result = TryLoadTeamSettings(dbClient, tmpVariable.ObjectId, out settings);
                                if (!result) break;
                            }

                            // If neither an agent row nor a team row exists, nothing is cached and
                            // the variable is skipped. A later variable with the same ObjectID
                            // repeats both loads.
                            if (result.HasRecordsAffected)
                            {
                                // The global container is passed as the parent of each agent or
                                // team container.
                                container = LoadVariablesContainer(settings, globalVariablesContainer);
                                if (container != null) containers.Add(tmpVariable.ObjectId, container);
                            }
                        }

                        // The container can also be null when the settings column was null,
                        // because LoadVariablesContainer returns null for a null document.
                        if (container != null)
                        {
                            XmlDocument valueDoc = XmlOperations.CreateDocument(string.Format(XML_DETAIL, System.Security.SecurityElement.Escape(tmpVariable.VariableValue)), XmlEncodingType.UTF_16);
                            container.UpdateVariable(tmpVariable.VariableId, valueDoc.DocumentElement);
                        }
                    }

                    // save containers
                    if (result) foreach (var kvp in containers)
                        {
                            // Saving follows the same order as loading. The agent save is tried
                            // first, and a result with no records affected falls back to the team
                            // save.
                            result = TrySaveAgentSettings(dbClient, kvp.Key, kvp.Value);
                            if (!result) break;

                            if (result.HasRecordsAffected == false)
                            {
                                result = TrySaveTeamSettings(dbClient, kvp.Key, kvp.Value);
                                if (!result) break;
                            }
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
        /// Reads the Settings column of the agent row with the given ID. Returns a count of 1 when
        /// the row exists, even if the column is null and agentSettings therefore stays null, and a
        /// count of 0 otherwise.
        /// </summary>
        private static Result TryLoadAgentSettings(IDbClient dbClient, Guid agentId, out XmlDocument agentSettings)
        {
            Result result = default;
            XmlDocument agentSettingsDefault = null;
            IDataReader reader = null;
            agentSettings = agentSettingsDefault;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    // NOTE: don't use table constant here!
                    command.CommandText = Resources.GetAgentSettings;

                    command.AddParameterWithValue("@ID", agentId);

                    result = dbClient.TryExecuteReader(command, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            // Unlike the global load, no empty document is substituted here, so
                            // callers must handle a null document.
                            agentSettings = reader.GetXmlDocument("Settings", XmlEncodingType.UTF_16);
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
        /// Mirrors TryLoadAgentSettings against the team settings query: a count of 1 means a row
        /// was found, and 0 means none.
        /// </summary>
        private static Result TryLoadTeamSettings(IDbClient dbClient, Guid teamId, out XmlDocument teamSettings)
        {
            Result result = default;
            XmlDocument teamSettingsDefault = null;
            IDataReader reader = null;
            teamSettings = teamSettingsDefault;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    // NOTE: don't use table constant here!
                    command.CommandText = Resources.GetTeamSettings;

                    command.AddParameterWithValue("@ID", teamId);

                    result = dbClient.TryExecuteReader(command, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            teamSettings = reader.GetXmlDocument("Settings", XmlEncodingType.UTF_16);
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
        /// Writes the whole owning document of the global container back to the database, inserting
        /// or updating depending on isNew.
        /// </summary>
        private static Result TrySaveGlobalCustomSettings(IDbClient dbClient, VariablesContainer globalVariablesContainer, bool isNew)
        {
            Result result;

            try
            {
                // The container's node must belong to a document, because that document's full XML
                // is what gets stored.
                if (globalVariablesContainer.Xml.OwnerDocument != null)
                {
                    using (var command = dbClient.GetCommand())
                    {
                        string sql = isNew ? Resources.CreateGlobalCustomSettings : Resources.UpdateGlobalCustomSettings;

                        command.CommandType = CommandType.Text;
                        command.CommandText = sql;

                        command.AddParameterWithValue("@Target", Guid.Empty);
                        // Encoding.Unicode produces UTF-16 little-endian bytes, matching the
                        // storage format given in the note on the class constants.
                        command.AddParameterWithValue("@Data", System.Text.Encoding.Unicode.GetBytes(globalVariablesContainer.Xml.OwnerDocument.OuterXml));
                        command.AddParameterWithValue("@DataFormat", 13);
                        // Only an insert needs a row ID, and a new one is generated each time a
                        // row is created.
                        if (isNew) command.AddParameterWithValue("@ID", Guid.NewGuid());
                        // A fresh ProductID value is generated on every save, for inserts and
                        // updates alike.
                        command.AddParameterWithValue("@ProductID", Guid.NewGuid());

                        result = dbClient.TryExecute(command, true);
                    }
                }
                else
                {
                    // Reported as a failure without an exception, so TryConvert returns it as the
                    // overall result.
                    result = new FailedResult(Resources.GlobalSettingsMalformed);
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
        /// Holds one buffered row from the team and agent query so the reader can be closed before
        /// settings are loaded for each object.
        /// </summary>
        private class TempVariable
		{
			#region Properties

			/// <summary>
			/// The agent or team ID whose settings document receives the value.
			/// </summary>
			public Guid ObjectId { get; set; }

			/// <summary>
			/// The ID of an existing variable in that document to update.
			/// </summary>
			public Guid VariableId { get; set; }

			/// <summary>
			/// The raw value, escaped later when it is wrapped in the details XML.
			/// </summary>
			public string VariableValue { get; set; }
			
			#endregion //Properties
		}
	}
}
