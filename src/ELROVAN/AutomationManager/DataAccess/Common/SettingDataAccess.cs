/*
 * Reads and writes rows of the Setting table, each keyed by a setting type and a target GUID, with
 * Guid.Empty marking a global row. Most operations come in pairs: one overload borrows a client
 * from ClientPool, delegates to its twin, and returns the client; the twin runs parameterised SQL
 * on the caller's client and reports through Result objects instead of throwing. Saves try an
 * UPDATE first and fall back to an INSERT when no row matched. Every successful write of a global
 * row then runs ActivateTriggersForSetting, which stamps further trigger rows with fresh GUIDs
 * through the same save path, so one save can cascade. Separate helpers handle the global
 * properties XML, prepare-for-image rows and tunnel rows.
 */
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
namespace ELROVAN.AutomationManager.DataAccess.Common
{
    /// <summary>
    /// Summary description for SettingDataAccess.
    /// </summary>
    public static class SettingDataAccess
    {
        #region Constructors
        /// <summary>
        /// Runs once before the class is first used and registers it with ELROVANDiagnostics under
        /// the "DAL" category.
        /// </summary>
        static SettingDataAccess()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof(SettingDataAccess), "DAL");
        }
        #endregion




        #region Public TryGet Overloads

        /// <summary>
        /// Attempts to get a global setting.
        /// </summary>
        /// <remarks>
        /// These settings are global and thus not connected to any other entity.
        /// </remarks>
        /// <param name="dbClient">The DB client. cannot be null.</param>
        /// <param name="settingType">Type of the global setting.</param>
        /// <param name="setting">returns a valus of the setting type.</param>
        /// <returns></returns>
        public static Result TryGetGlobalSetting(IDbClient dbClient, SettingType settingType, out Setting setting)
        {
            // Global rows are stored with Guid.Empty as Target, so this is the caller-client
            // lookup for that target; the chain below passes includeData false, so only Value and
            // CurrentDateTime are read.
            return TryGetSetting(dbClient, settingType, Guid.Empty, out setting);
        }

        /// <summary>
        /// Attempts to get a global setting.
        /// </summary>
        /// <remarks>
        /// These settings are global and thus not connected to any other entity.
        /// </remarks>
        /// <param name="settingType">Type of the global setting.</param>
        /// <param name="setting">returns a valus of the setting type.</param>
        /// <returns></returns>
        public static Result TryGetGlobalSetting(SettingType settingType, out Setting setting)
        {
            // The same global lookup, except that the overload it calls borrows its own client
            // from the pool.
            return TryGetSetting(settingType, Guid.Empty, out setting);
        }

        /// <summary>
        /// Attempts to get a setting for a specific entity.
        /// </summary>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="target">The target GUID.</param>
        /// <param name="setting">The setting.</param>
        /// <returns></returns>
        public static Result TryGetSetting(SettingType settingType, Guid target, out Setting setting)
        {
            // Sets includeData to false, so RowGuid, Data1, Data2 and BinaryData stay unset on the
            // returned Setting.
            return TryGetSetting(settingType, target, false, out setting);
        }

        /// <summary>
        /// Attempts to get a setting for a specific entity.
        /// </summary>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="target">The target GUID.</param>
        /// <param name="includeData">Specifies whether or not the data needs to be included.</param>
        /// <param name="setting">The setting.</param>
        /// <returns></returns>
        public static Result TryGetSetting(SettingType settingType, Guid target, bool includeData, out Setting setting)
        {
            // Assigned first so the out parameter is null on every path that fails before the
            // inner call, including a failed TryGetClient and an exception.
            setting = null;

            Result result;
            IDbClient dbClient = null;
            try
            {
                // The assignment keeps the pool's own Result as the return value when no client
                // can be obtained; the query runs only when IsOk is set.
                if ((result = ClientPool.TryGetClient(out dbClient)).IsOk)
                {
                    result = TryGetSetting(dbClient, settingType, target, includeData, out setting);
                }
            }
            catch (Exception ex)
            {
                // An exception becomes a FailedResult and is also passed to ExceptionHandler, so
                // callers learn of the failure from the return value rather than from a throw.
                result = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs on every path, including when TryGetClient failed and dbClient is still
                // null; the variable is passed by reference to the pool.
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Attempts to get a setting for a specific entity.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="target">The target GUID.</param>
        /// <param name="setting">The setting.</param>
        public static Result TryGetSetting(IDbClient dbClient, SettingType settingType, Guid target, out Setting setting)
        {
            // The caller-client lookup without the data columns, again with includeData false.
            return TryGetSetting(dbClient, settingType, target, false, out setting);
        }

        /// <summary>
        /// Attempts to get a setting for a specific entity.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="target">The target GUID.</param>
        /// <param name="includeData">Specifies whether or not the data needs to be included.</param>
        /// <param name="setting">The setting.</param>
        public static Result TryGetSetting(IDbClient dbClient, SettingType settingType, Guid target, bool includeData, out Setting setting)
        {
            // Starts as OK but is replaced either by the reader's outcome or by a FailedResult
            // before it is returned.
            Result result = Result.OKResult;
            setting = null;

            // Only the trace text depends on the target: an empty target is traced without the
            // "for" part, because it denotes a global row.
            if (target == Guid.Empty)
            {
                ELROVANDiagnostics.Trace("Getting {0} setting", settingType);
            }
            else
            {
                ELROVANDiagnostics.Trace("Getting {0} setting" + " for {1}", settingType, target.ToELROVANString());
            }

            IDataReader dataReader = null;
            try
            {
                // Empty by default, so the placeholder in the SQL collapses. With includeData
                // false the text reads "SELECT SettingType, Target,  Value, CurrentDateTime ...";
                // with true it reads "... Target, RowGuid, Data1, Data2, BinaryData,  Value, ...".
                // The trailing comma and space in the extra list are needed because the list is
                // inserted directly before Value.
                string choice = string.Empty;
                if (includeData)
                {
                    choice = "RowGuid, Data1, Data2, BinaryData, ";
                }
                // Only the fixed column list is spliced into the text, while type and target
                // travel as parameters. WITH (NOLOCK) is the SQL Server hint for reading without
                // shared locks, so the row read may reflect uncommitted changes.
                string sql = string.Format("SELECT SettingType, Target, {0} Value, CurrentDateTime FROM Setting WITH (NOLOCK) WHERE SettingType = @SettingType AND Target = @Target", choice);
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    // The enum is sent as its integer value, which is how the SettingType column
                    // is compared everywhere in this class.
                    dbCommand.AddParameterWithValue("@SettingType", (int)settingType);
                    dbCommand.AddParameterWithValue("@Target", target);
                    dbCommand.CommandText = sql;

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader)).IsOk)
                    {
                        // Only the first matching row is read; any further row with the same type
                        // and target is ignored.
                        if (dataReader.Read())
                        {
                            // Target and SettingType are copied from the arguments rather than
                            // from the reader, because the WHERE clause already guarantees that
                            // they match.
                            setting = new Setting{Target = target, SettingType = settingType, Value = dataReader.GetString("Value"), CurrentUTCDateTime = dataReader.GetDateTime("CurrentDateTime")};
                            if (includeData)
                            {
                                // BinaryData goes through the raw indexer with a DBNull check
                                // because casting DBNull.Value to byte[] would throw
                                // InvalidCastException; a null column leaves setting.BinaryData at
                                // its default.
                                if (((IDataRecord)dataReader)["BinaryData"] != DBNull.Value)
                                {
                                    setting.BinaryData = (byte[])((IDataRecord)dataReader)["BinaryData"];
                                }
                                setting.Data1 = dataReader.GetBlob("Data1");
                                setting.Data2 = dataReader.GetBlob("Data2");
                                setting.RowGuid = dataReader.GetGuid("RowGuid");
                            }
                            // DataOKResult carries a count: 1 here and 0 in the else branch.
                            // Callers can use it to tell a stored value from the placeholder,
                            // since both paths return a non-null Setting.
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            // A missing row still yields a Setting with an empty Value and no
                            // CurrentUTCDateTime, so a caller that only reads Value sees an absent
                            // setting and an empty one as the same.
                            setting = new Setting{Target = target, SettingType = settingType, Value = string.Empty};
                            result = new DataOKResult(0);
                        }

                        // Closes the reader on the success path. CloseReader in the finally block
                        // runs as well and also covers the exception path; it takes the variable
                        // by reference.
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

        /// <summary>
        /// Attempts to get the global settings. Only for settings that are table specific, since busines entities can have settings too
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="settings">The settings.</param>
        public static Result TryGetGlobalSettings(IDbClient dbClient, out List<Setting> settings)
        {
            // Global rows only: target Guid.Empty, returned without the data columns.
            return TryGetSettings(dbClient, Guid.Empty, out settings);
        }

        /// <summary>
        /// Attempts to get the global settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public static Result TryGetGlobalSettings(out List<Setting> settings)
        {
            // The pool-borrowing variant of the global list query.
            return TryGetSettings(Guid.Empty, out settings);
        }

        /// <summary>
        /// Attempts to get the settings for an entity.
        /// </summary>
        /// <param name="target">The target GUID.</param>
        /// <param name="settings">The settings.</param>
        public static Result TryGetSettings(Guid target, out List<Setting> settings)
        {
            // Stays null unless the inner query opens a reader; a failed pool request or an
            // exception leaves it null.
            settings = null;

            Result result;
            IDbClient dbClient = null;
            try
            {
                if ((result = ClientPool.TryGetClient(out dbClient)).IsOk)
                {
                    result = TryGetSettings(dbClient, target, out settings);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Attempts to get the settings for an entity.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="target">The target GUID.</param>
        /// <param name="settings">The settings.</param>
        public static Result TryGetSettings(IDbClient dbClient, Guid target, out List<Setting> settings)
        {
            Result result = Result.OKResult;
            settings = null;

            IDataReader dataReader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.AddParameterWithValue("@Target", target);
                    // Selects every setting type stored for the target, always without the data
                    // columns.
                    dbCommand.CommandText = "SELECT SettingType, Target, Value, CurrentDateTime FROM Setting WITH (NOLOCK) WHERE Target = @Target";

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader)).IsOk)
                    {
                        // The list is created only after the reader opens. An empty list therefore
                        // means a successful query that found no rows, while null means the query
                        // failed.
                        settings = new List<Setting>();

                        while (dataReader.Read())
                        {
                            // The integer type column is turned back into the enum with
                            // GetIntAsEnum, whereas Target is copied from the argument, which the
                            // WHERE clause matches.
                            SettingType type = dataReader.GetIntAsEnum<SettingType>("SettingType");
                            string value = dataReader.GetString("Value");
                            DateTime dateTime = dataReader.GetDateTime("CurrentDateTime");
                            Setting setting = new Setting{Target = target, SettingType = type, Value = value, CurrentUTCDateTime = dateTime};
                            settings.Add(setting);
                        }
                        dataReader.Close();
                        // The reported count equals the list length; for example, three stored
                        // types for the target give DataOKResult(3).
                        result = new DataOKResult(settings.Count);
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
        /// Attempts to get the settings by type.
        /// </summary>
        /// <remarks>
        /// Can only be used with settings that are table specific, since busines entities can have settings too
        /// </remarks>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="settings">The settings.</param>
        public static Result TryGetSettingsByType(SettingType settingType, out List<Setting> settings)
        {
            // Uses includeData false, so the returned settings carry only Target, Value and
            // CurrentUTCDateTime.
            return TryGetSettingsByType(settingType, false, out settings);
        }

        /// <summary>
        /// Try to get the setting by type.
        /// </summary>
        /// <remarks>
        /// Can only be used with settings that are table specific, since busines entities can have settings too
        /// </remarks>
        /// <param name="dbClient">The database client.</param>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="settings">The settings.</param>
        public static Result TryGetSettingsByType(IDbClient dbClient, SettingType settingType, out List<Setting> settings)
        {
            // Same on the caller's client, again without the data columns.
            return TryGetSettingsByType(dbClient, settingType, false, out settings);
        }

        /// <summary>
        /// Try to get the setting by type.
        /// </summary>
        /// <remarks>
        /// Can only be used with settings that are table specific, since busines entities can have settings too
        /// </remarks>
        private static Result TryGetSettingsByType(SettingType settingType, bool includeData, out List<Setting> settings)
        {
            // Private, so the only pool-borrowing route into this query is the public overload
            // above, which always passes includeData false.
            settings = null;

            Result result;
            IDbClient dbClient = null;
            try
            {
                if ((result = ClientPool.TryGetClient(out dbClient)).IsOk)
                {
                    result = TryGetSettingsByType(dbClient, settingType, includeData, out settings);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Try to get the setting by type.
        /// </summary>
        /// <remarks>
        /// Can only be used with settings that are table specific, since busines entities can have settings too
        /// </remarks>
        /// <param name="dbClient">The database client.</param>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="includeData">Specifies whether or not the data needs to be included.</param>
        /// <param name="settings">The settings.</param>
        public static Result TryGetSettingsByType(IDbClient dbClient, SettingType settingType, bool includeData, out List<Setting> settings)
        {
            Result result = Result.OKResult;
            settings = null;

            IDataReader dataReader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    string select = string.Empty;
                    if (includeData)
                    {
                        select = "RowGuid, Data1, Data2, BinaryData, ";
                    }
                    // SettingType is not selected because every row shares the requested type,
                    // which is copied from the argument. The optional column list uses the same
                    // trailing comma and space as the single-setting query.
                    var sql = String.Format("SELECT Target, {0} Value, CurrentDateTime FROM Setting WITH (NOLOCK) WHERE SettingType = @SettingType", select);
                    dbCommand.CommandText = sql;
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.AddParameterWithValue("@SettingType", (int)settingType);

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader)).IsOk)
                    {
                        settings = new List<Setting>();

                        while (dataReader.Read())
                        {
                            string value = dataReader.GetString("Value");
                            // Each row may belong to a different target: the global row has
                            // Guid.Empty and the other rows carry their own ids, so Target is read
                            // per row.
                            Guid target = dataReader.GetGuid("Target");
                            DateTime dateTime = dataReader.GetDateTime("CurrentDateTime");
                            var setting = new Setting{Target = target, SettingType = settingType, Value = value, CurrentUTCDateTime = dateTime};
                            if (includeData)
                            {
                                // The same DBNull check as the single-setting reader, because
                                // casting a null BinaryData column to byte[] would throw.
                                if (((IDataRecord)dataReader)["BinaryData"] != DBNull.Value)
                                {
                                    setting.BinaryData = (byte[])((IDataRecord)dataReader)["BinaryData"];
                                }
                                setting.Data1 = dataReader.GetBlob("Data1");
                                setting.Data2 = dataReader.GetBlob("Data2");
                                setting.RowGuid = dataReader.GetGuid("RowGuid");
                            }
                            settings.Add(setting);
                        }
                        dataReader.Close();
                        // The count reported is the number of rows read, e.g. DataOKResult(0) for
                        // a type with no rows, together with a non-null empty list.
                        result = new DataOKResult(settings.Count);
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

        #endregion

        /// <summary>
        /// Tries to update trigger settings
        /// </summary>
        /// <returns></returns>
        public static Result TryUpdateTrigger(SettingType settingType)
        {
            // Stores a new random GUID, turned into a string, as the global value of the type, so
            // every call writes a value that differs from the previous one. The save also runs
            // ActivateTriggersForSetting on that global row, so one trigger can set off others.
            return TrySaveSetting(settingType, Guid.NewGuid().ToELROVANString(), Guid.Empty);
        }

        /// <summary>
        /// Tries to update trigger settings
        /// </summary>
        /// <returns></returns>
        public static Result TryUpdateTrigger(IDbClient dbClient, SettingType settingType)
        {
            // The caller-client form, which ActivateTriggersForSetting uses so that every write in
            // a cascade goes through the same client.
            return TrySaveSetting(dbClient, settingType, Guid.NewGuid().ToELROVANString(), Guid.Empty);
        }

        /// <summary>
        /// Attempts to save a global setting.
        /// </summary>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="value">The value.</param>
        public static Result TrySaveGlobalSetting(SettingType settingType, string value)
        {
            // A global save: target Guid.Empty and no Data1.
            return TrySaveSetting(settingType, value, Guid.Empty);
        }

        /// <summary>
        /// Attempts to save a setting for a specific entity.
        /// </summary>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="value">The value.</param>
        /// <param name="target">The target GUID.</param>
        public static Result TrySaveSetting(SettingType settingType, string value, Guid target)
        {
            // Passes null XML, so Data1 is left out of the UPDATE and keeps its stored value.
            return TrySaveSetting(settingType, value, null, target);
        }

        /// <summary>
        /// Attempts to save a setting for a specific entity.
        /// </summary>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="value">The value.</param>
        /// <param name="data1">The data.</param>
        /// <param name="target">The target GUID.</param>
        private static Result TrySaveSetting(SettingType settingType, string value, XmlDocument data1, Guid target)
        {
            // Replaced by the pool's result, the save's result or a FailedResult before it is
            // returned.
            Result result = Result.OKResult;

            IDbClient dbClient = null;
            try
            {
                if ((result = ClientPool.TryGetClient(out dbClient)).IsOk)
                {
                    result = TrySaveSetting(dbClient, settingType, value, data1, target);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Attempts to save a setting for a specific entity.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="value">The value.</param>
        /// <param name="target">The target GUID.</param>
        public static Result TrySaveSetting(IDbClient dbClient, SettingType settingType, string value, Guid target)
        {
            return TrySaveSetting(dbClient, settingType, value, null, target);
        }

        /// <summary>
        /// Attempts to save a setting for a specific entity.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="value">The value.</param>
        /// <param name="data1">The data.</param>
        /// <param name="target">The target GUID.</param>
        public static Result TrySaveSetting(IDbClient dbClient, SettingType settingType, string value, XmlDocument data1, Guid target)
        {
            // Builds a Setting from type, value, target and optional Data1. BinaryData and Data2
            // stay at their defaults, and the UPDATE leaves those columns out when they are null
            // or empty.
            Setting setting = new Setting();
            setting.SettingType = settingType;
            setting.Value = value;
            setting.Target = target;
            if (data1 != null)
            {
                // OuterXml serialises the whole document, root element included, into a string
                // that the save later writes as UTF-16 bytes.
                setting.Data1 = data1.OuterXml;
            }
            return TrySaveSetting(dbClient, setting);
        }

        /// <summary>
        /// Attempts the save a setting.
        /// Updates the existing setting and adds a new one when none was updated.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="setting">The setting.</param>
        /// <returns>A failed result if an exception occurred</returns>
        public static Result TrySaveSetting(IDbClient dbClient, Setting setting)
        {
            // ALL_TRIGGERS is never written: the method returns success without touching the
            // database or firing triggers. For every other type this switch only emits a trace
            // line.
            switch (setting.SettingType)
            {
                case SettingType.ALL_TRIGGERS:
                return Result.OKResult;
                default:
                // The trace names the target only when IsValid holds for it.
                if (setting.Target.IsValid())
                {
                    ELROVANDiagnostics.Trace("Saving {0} setting with value: {1} for {2}", setting.SettingType, setting.Value, setting.Target.ToELROVANString());
                }
                else
                {
                    ELROVANDiagnostics.Trace("Saving {0} setting with value: {1}", setting.SettingType, setting.Value);
                }
                break;
            }

            // Records that the UPDATE changed a row. Triggers for that path fire only then, while
            // the insert path fires its own inside TryAddNewSetting, so a single save never
            // activates them twice.
            bool call = false;
            Result result;
            try
            {
                // Optional columns join the SET list only when they hold content. For example,
                // BinaryData set, Data1 "x" and Data2 empty give "UPDATE Setting SET BinaryData =
                // @BinaryData, Data1 = @Data1, Value = @Value WHERE ...". A null BinaryData, or a
                // null or empty Data1 or Data2, therefore leaves the stored column unchanged.
                var sql = "UPDATE Setting SET ";
                if (setting.BinaryData != null)
                {
                    sql += "BinaryData = @BinaryData, ";
                }
                if (!(string.IsNullOrEmpty(setting.Data1)))
                {
                    sql += "Data1 = @Data1, ";
                }
                if (!(string.IsNullOrEmpty(setting.Data2)))
                {
                    sql += "Data2 = @Data2, ";
                }
                sql += "Value = @Value WHERE SettingType = @SettingType AND Target = @Target";
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;
                    dbCommand.AddParameterWithValue("@SettingType", (int)setting.SettingType);
                    // Value goes through dbClient.PrepareSQL with the argument 4000, the same call
                    // that the insert and target-move paths in this class make.
                    dbCommand.AddParameterWithValue("@Value", dbClient.PrepareSQL(setting.Value, 4000));
                    dbCommand.AddParameterWithValue("@Target", setting.Target);

                    // Parameters are added under exactly the same conditions as the SQL fragments
                    // above. The two sets of checks must stay in step, so that every placeholder
                    // in the text has a parameter and no parameter is left without a placeholder.
                    if (setting.BinaryData != null)
                    {
                        dbCommand.AddParameterWithValue("@BinaryData", setting.BinaryData);
                    }
                    if (!(string.IsNullOrEmpty(setting.Data1)))
                    {
                        // Encoding.Unicode produces UTF-16 little-endian bytes, two per character
                        // for most text, so "ab" is stored as 4 bytes.
                        dbCommand.AddParameterWithValue("@Data1", Encoding.Unicode.GetBytes(setting.Data1));
                    }
                    if (!(string.IsNullOrEmpty(setting.Data2)))
                    {
                        dbCommand.AddParameterWithValue("@Data2", Encoding.Unicode.GetBytes(setting.Data2));
                    }

                    // An UPDATE that matches no row still succeeds, and HasRecordsAffected then
                    // decides whether an insert is needed. If TryExecute fails, neither the insert
                    // nor the triggers run.
                    if ((result = dbClient.TryExecute(dbCommand)).IsOk)
                    {
                        if (result.HasRecordsAffected)
                        {
                            call = true;
                        }
                        else
                        {
                            // The insert path. TryAddNewSetting activates the triggers itself when
                            // it succeeds, which is why call stays false here.
                            result = TryAddNewSetting(dbClient, setting);
                        }
                    }
                }
                // Triggers run after the command has been disposed. The return value of
                // ActivateTriggersForSetting is not assigned, so result reflects the save alone.
                if (result && call)
                {
                    ActivateTriggersForSetting(dbClient, setting);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            // No finally block here, because the client belongs to the caller and is not returned
            // to the pool by this method.
            return result;
        }

        /// <summary>
        /// Attempts to add a new setting to the database.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="setting">The setting.</param>
        public static Result TryAddNewSetting(IDbClient dbClient, Setting setting)
        {
            try
            {
                string sql = string.Empty;

                // Column names and placeholders are built as two parallel strings in the same
                // order. With only Data2 present, for example, the text becomes "INSERT INTO
                // Setting(SettingType, Target, Value, RowGuid, Data2) VALUES(@SettingType,
                // @Target, @Value, @RowGuid, @Data2)". CurrentDateTime is not in the column list.
                string sqlData = string.Empty;
                string sqlDataValues = string.Empty;

                if (setting.BinaryData != null)
                {
                    sqlData += ", BinaryData";
                    sqlDataValues += ", @BinaryData";
                }

                if (!(string.IsNullOrEmpty(setting.Data1)))
                {
                    sqlData += ", Data1";
                    sqlDataValues += ", @Data1";
                }

                if (!(string.IsNullOrEmpty(setting.Data2)))
                {
                    sqlData += ", Data2";
                    sqlDataValues += ", @Data2";
                }

                sql += String.Format("INSERT INTO Setting(SettingType, Target, Value, RowGuid{0}) VALUES(@SettingType, @Target, @Value, @RowGuid{1})", sqlData, sqlDataValues);

                Result result;
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;
                    dbCommand.AddParameterWithValue("@Value", dbClient.PrepareSQL(setting.Value, 4000));
                    // Every inserted row gets a newly generated RowGuid; any RowGuid already on
                    // the Setting object is not used.
                    dbCommand.AddParameterWithValue("@RowGuid", Guid.NewGuid());
                    dbCommand.AddParameterWithValue("@Target", setting.Target);
                    dbCommand.AddParameterWithValue("@SettingType", (int)setting.SettingType);

                    if (setting.BinaryData != null)
                    {
                        dbCommand.AddParameterWithValue("@BinaryData", setting.BinaryData);
                    }
                    if (!(string.IsNullOrEmpty(setting.Data1)))
                    {
                        dbCommand.AddParameterWithValue("@Data1", Encoding.Unicode.GetBytes(setting.Data1));
                    }
                    if (!(string.IsNullOrEmpty(setting.Data2)))
                    {
                        dbCommand.AddParameterWithValue("@Data2", Encoding.Unicode.GetBytes(setting.Data2));
                    }

                    // Nothing here checks for an existing row. TrySaveSetting reaches this method
                    // only after its UPDATE has matched nothing.
                    result = dbClient.TryExecute(dbCommand);
                }

                // Triggers for the inserted row run only when the insert's result tests true.
                if (result)
                {
                    ActivateTriggersForSetting(dbClient, setting);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Declared inside the catch because the result variable of the try block is out of
                // scope here.
                var result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);

                return result;
            }
        }

        /// <summary>
        /// Turns a write of a global row into further trigger rows. Four switch stages run in
        /// order, each only while result still tests true, and a type can appear in several stages.
        /// Each TryUpdateTrigger call saves through TrySaveSetting, which calls back into this
        /// method, so the chain recurses. It ends because NOTIFYCHANGEDISPATCHER and
        /// NOTIFYCHANGECONSOLE appear in no case list.
        /// </summary>
        private static Result ActivateTriggersForSetting(IDbClient dbClient, Setting setting)
        {
            Result result;
            try
            {
                result = Result.OKResult;
                // all is true only for Guid.Empty. For any other target result stays OK and the
                // method returns without writing anything.
                bool all = (setting.Target == Guid.Empty);
                if (all)
                {
                    switch (setting.SettingType)
                    {
                        // Stage one stamps LICENSE_REFRESH. Trace for AGENTCHANGEDGUID: the
                        // LICENSE_REFRESH save writes NOTIFYCHANGEDISPATCHER (stage two) and
                        // FOLDERCHANGEDGUID (stage four), and that FOLDERCHANGEDGUID save writes
                        // NOTIFYCHANGEDISPATCHER and NOTIFYCHANGECONSOLE. Back in the first call,
                        // stage three writes NOTIFYCHANGECONSOLE again.
                        case SettingType.AGENTCHANGEDGUID:
                        case SettingType.AGENTLOGONSTATUSCHANGED:
                        case SettingType.CONNECTORCHANGEDGUID:
                            result = TryUpdateTrigger(dbClient, SettingType.LICENSE_REFRESH);
                            break;
                    }

                    if (result)
                    {
                        switch (setting.SettingType)
                        {
                            // Stage two stamps NOTIFYCHANGEDISPATCHER for a broad set of global
                            // changes. The set includes LICENSE_REFRESH and FOLDERCHANGEDGUID, so
                            // trigger rows written by other stages also reach this stage.
                            case SettingType.GLOBALSCHEDULEGUID:
                            case SettingType.GLOBALRESOURCEGUID:
                            case SettingType.AGENTUPDATEGUID:
                            case SettingType.DISPATCHERUPDATEGUID:
                            case SettingType.NETNAME:
                            case SettingType.DISPATCHERLISTGUID:
                            case SettingType.AGENTPROPERTYGUID:
                            case SettingType.DISPATCHERPROPERTYGUID:
                            case SettingType.GLOBALPROPERTIES:
                            case SettingType.PREPAGENTFORIMAGE:
                            case SettingType.IDENTIFICATIONMETHOD:
                            case SettingType.TUNNEL:
                            case SettingType.WAKEONLANTASKGUID:
                            case SettingType.AGENTPRIMARYTEAMCHANGEGUID:
                            case SettingType.TEAMSETTINGSGUID:
                            case SettingType.FOLDERCHANGEDGUID:
                            case SettingType.LICENSE_REFRESH:
                            case SettingType.GARBAGECOLLECTORCHANGEGUID:
                            case SettingType.TEAMRULESCHANGEGUID:
                            case SettingType.TRUSTSCHANGEDGUID:
                                result = TryUpdateTrigger(dbClient, SettingType.NOTIFYCHANGEDISPATCHER);
                                break;
                        }
                    }

                    if (result)
                    {
                        switch (setting.SettingType)
                        {
                            // Stage three stamps NOTIFYCHANGECONSOLE. AGENTCHANGEDGUID and
                            // AGENTLOGONSTATUSCHANGED reach it after stage one has already run for
                            // them.
                            case SettingType.CONSOLEUPDATEGUID:
                            case SettingType.AGENTCHANGEDGUID:
                            case SettingType.FOLDERCHANGEDGUID:
                            case SettingType.AGENTLOGONSTATUSCHANGED:
                                result = TryUpdateTrigger(dbClient, SettingType.NOTIFYCHANGECONSOLE);
                                break;
                        }
                    }

                    if (result)
                    {
                        switch (setting.SettingType)
                        {
                            // Stage four stamps FOLDERCHANGEDGUID. That save re-enters stages two
                            // and three for FOLDERCHANGEDGUID, but not stage four, because
                            // FOLDERCHANGEDGUID is not in this case list.
                            case SettingType.LICENSE_REFRESH:
                            case SettingType.GARBAGECOLLECTOR:
                            case SettingType.GARBAGECOLLECTORCHANGEGUID:
                            case SettingType.TEAMRULESCHANGEGUID:
                            case SettingType.TEAMSFOLDERCHANGEGUID:
                                result = TryUpdateTrigger(dbClient, SettingType.FOLDERCHANGEDGUID);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the cascade becomes a FailedResult; the trigger rows already
                // written stay in place.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Attempts to update a setting with a new target, when moving targets.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="setting">The setting.</param>
        public static Result TryUpdateSettingWithNewTarget(IDbClient dbClient, Setting setting)
        {
            // ALL_TRIGGERS rows are never moved, just as they are never saved.
            if (setting.SettingType == SettingType.ALL_TRIGGERS)
            {
                return Result.OKResult;
            }

            Result result;
            try
            {
                // The WHERE clause matches the setting's current Target, while SET gives the row a
                // GUID generated here with Guid.NewGuid(). That new GUID is neither written back
                // into setting.Target nor returned. The optional columns follow the same non-empty
                // rules as TrySaveSetting.
                string sql = "UPDATE Setting ";
                sql += "SET Target = @NewGuid, ";
                if (setting.BinaryData != null)
                {
                    sql += "BinaryData = @BinaryData, ";
                }
                if (!(string.IsNullOrEmpty(setting.Data1)))
                {
                    sql += "Data1 = @Data1, ";
                }
                if (!(string.IsNullOrEmpty(setting.Data2)))
                {
                    sql += "Data2 = @Data2, ";
                }
                sql += "Value = @Value WHERE (Target = @Target) AND (SettingType = @SettingType)";

                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;
                    dbCommand.AddParameterWithValue("@SettingType", (int)setting.SettingType);
                    dbCommand.AddParameterWithValue("@Value", dbClient.PrepareSQL(setting.Value, 4000));
                    dbCommand.AddParameterWithValue("@Target", setting.Target);
                    dbCommand.AddParameterWithValue("@NewGuid", Guid.NewGuid());

                    if (setting.BinaryData != null)
                    {
                        dbCommand.AddParameterWithValue("@BinaryData", setting.BinaryData);
                    }
                    if (!(string.IsNullOrEmpty(setting.Data1)))
                    {
                        dbCommand.AddParameterWithValue("@Data1", Encoding.Unicode.GetBytes(setting.Data1));
                    }
                    if (!(string.IsNullOrEmpty(setting.Data2)))
                    {
                        dbCommand.AddParameterWithValue("@Data2", Encoding.Unicode.GetBytes(setting.Data2));
                    }

                    result = dbClient.TryExecute(dbCommand);
                }
                // There is no insert fallback, so no row is created when nothing matched. Triggers
                // receive setting with its old Target, so they fire only when the moved row was
                // global.
                if (result.HasRecordsAffected)
                {
                    ActivateTriggersForSetting(dbClient, setting);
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
        /// Deletes a specific setting in the database
        /// </summary>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="target">The target.</param>
        public static Result TryDeleteSetting(SettingType settingType, Guid target)
        {
            Result result;
            IDbClient dbClient = null;
            try
            {
                if ((result = ClientPool.TryGetClient(out dbClient)).IsOk)
                {
                    result = TryDeleteSetting(dbClient, settingType, target);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Deletes a specific setting in the database
        /// </summary>
        public static Result TryDeleteSetting(IDbClient dbClient, SettingType settingType, Guid target)
        {
            // Deletes every row matching the type and target. The result is whatever TryExecute
            // returns; the count of rows affected is not checked here.
            Result result;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    string sql = "DELETE FROM Setting ";
                    sql += "WHERE SettingType = @SettingType";
                    sql += " AND Target = @Target";
                    dbCommand.CommandText = sql;
                    dbCommand.AddParameterWithValue("@Target", target);
                    dbCommand.AddParameterWithValue("@SettingType", (int)settingType);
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
        /// Try to delete settings for the agent
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="agentId"></param>
        /// <returns></returns>
        public static Result TryDeleteSettingsForAgent(IDbClient dbClient, Guid agentId)
        {
            Result result;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    // The type bounds 24 and 27 are written as literals into the SQL by
                    // string.Concat, and only the agent id is a parameter. Every type numbered 24
                    // to 27 inclusive is removed for that target.
                    string sql = string.Concat(new object[]{"DELETE FROM Setting ","WHERE SettingType >= ", 24,   " AND SettingType <= ", 27,   " AND Target = @Target"});
                    dbCommand.CommandText = sql;
                    dbCommand.AddParameterWithValue("@Target", agentId);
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
        /// Attempts to get the global properties.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="currentUpdateGuid">The current update GUID.</param>
        /// <param name="properties">The properties.</param>
        public static Result TryGetGlobalProperties(IDbClient dbClient, Guid currentUpdateGuid, out PropertiesEntity properties)
        {
            // Unlike most methods here, a null client throws ArgumentNullException, because this
            // check sits outside the try block.
            if (dbClient == null)
            {
                throw new ArgumentNullException("dbClient");
            }

            properties = null;
            Result result = Result.OKResult;
            IDataReader dataReader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    // RowGuid acts as a change stamp. Passing the RowGuid the caller last saw
                    // excludes the row, so data comes back only when it has changed. For example,
                    // after TrySaveGlobalProperties sets UpdateGuid to G, a call with G yields an
                    // empty PropertiesEntity.
                    dbCommand.CommandText = "SELECT Data1, RowGuid FROM Setting WITH (NOLOCK) WHERE Target = @Target AND SettingType = @SettingType AND RowGuid != @RowGuid";
                    dbCommand.AddParameterWithValue("@RowGuid", currentUpdateGuid);
                    dbCommand.AddParameterWithValue("@Target", Guid.Empty);
                    dbCommand.AddParameterWithValue("@SettingType", (int)SettingType.GLOBALPROPERTIES);

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader)).IsOk)
                    {
                        if (dataReader.Read())
                        {
                            properties = new PropertiesEntity();
                            // When Data1 is null, both PropertiesXml and UpdateGuid keep their
                            // defaults, even though a row was found.
                            if (!(dataReader.IsDBNull("Data1")))
                            {
                                properties.PropertiesXml = dataReader.GetBlob("Data1");
                                properties.UpdateGuid = dataReader.GetGuid("RowGuid");
                            }
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            // No row, whether unchanged or missing, also gives an empty entity and
                            // DataOKResult(1), the same count as the found case. Callers have to
                            // inspect the entity, not the count, to tell the two apart.
                            properties = new PropertiesEntity();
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

        /// <summary>
        /// Attempts to save the global properties.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="properties">The properties.</param>
        public static Result TrySaveGlobalProperties(IDbClient dbClient, PropertiesEntity properties)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException("dbClient");
            }

            Result result = Result.OKResult;
            IDataReader dataReader = null;
            try
            {
                // The new stamp is created before the UPDATE and copied into properties only when
                // the UPDATE reports IsOk. A later TryGetGlobalProperties call with that stamp
                // then skips the unchanged row.
                Guid newUpdateGuid = Guid.NewGuid();
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    // Only updates. If no global GLOBALPROPERTIES row exists, nothing is inserted,
                    // and no triggers are fired on this path.
                    dbCommand.CommandText = "UPDATE Setting SET Data1 = @Data1, RowGuid = @NewRowGuid WHERE Target = @Target AND SettingType = @SettingType";
                    // PropertiesXml is stored as UTF-16 bytes, in the same way TrySaveSetting
                    // stores Data1.
                    dbCommand.AddParameterWithValue("@Data1", Encoding.Unicode.GetBytes(properties.PropertiesXml));
                    dbCommand.AddParameterWithValue("@NewRowGuid", newUpdateGuid);
                    dbCommand.AddParameterWithValue("@Target", Guid.Empty);
                    dbCommand.AddParameterWithValue("@SettingType", (int)SettingType.GLOBALPROPERTIES);
                    result = dbClient.TryExecute(dbCommand);

                    if (result.IsOk)
                    {
                        properties.UpdateGuid = newUpdateGuid;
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
        /// Tries the get the agents with pending PrepareForImage
        /// </summary>
        /// <param name="agentIds"></param>
        /// <returns></returns>
        public static Result TryGetPrepareAgent4Image(out List<Guid> agentIds)
        {
            agentIds = null;

            Result result;
            IDbClient dbClient = null;
            try
            {
                if ((result = ClientPool.TryGetClient(out dbClient)).IsOk)
                {
                    // The pool-borrowing wrapper; agentIds stays null unless the inner query opens
                    // a reader.
                    result = TryGetPrepareAgent4Image(dbClient, out agentIds);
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
        /// Tries the get the agents with pending PrepareForImage
        /// </summary>
        /// <param name="dbClient">a database client</param>
        /// <param name="agentIds"></param>
        /// <returns></returns>
        public static Result TryGetPrepareAgent4Image(IDbClient dbClient, out List<Guid> agentIds)
        {
            Result result = Result.OKResult;
            agentIds = null;

            IDataReader dataReader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.AddParameterWithValue("@Target", Guid.Empty);
                    dbCommand.AddParameterWithValue("@SettingType", (int)SettingType.PREPAGENTFORIMAGE);
                    // Target != Guid.Empty excludes the global PREPAGENTFORIMAGE row and leaves
                    // the per-agent rows. There is no ORDER BY, so the order of the ids is not
                    // fixed.
                    dbCommand.CommandText = "SELECT Target FROM Setting WITH (NOLOCK) WHERE Target != @Target AND SettingType = @SettingType";

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader)).IsOk)
                    {
                        agentIds = new List<Guid>();

                        while (dataReader.Read())
                        {
                            agentIds.Add(dataReader.GetGuid("Target"));
                        }
                        dataReader.Close();
                        // The count equals the number of agent ids, and it can be 0 with a
                        // non-null empty list.
                        result = new DataOKResult(agentIds.Count);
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
        /// Tries the get the PrepareForImage data of an agent
        /// </summary>
        /// <param name="dbClient">a database client</param>
        /// <param name="agentId"></param>
        /// <param name="prepareData"></param>
        /// <returns></returns>
        public static Result TryGetPrepareForImage(IDbClient dbClient, Guid agentId, out string prepareData)
        {
            // When no row matches, prepareData stays null and result remains whatever
            // TryExecuteReader returned, not a DataOKResult.
            prepareData = null;

            Result result = Result.OKResult;

            IDataReader dataReader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.AddParameterWithValue("@Target", agentId);
                    dbCommand.AddParameterWithValue("@SettingType", (int)SettingType.PREPAGENTFORIMAGE);
                    dbCommand.CommandText = "SELECT Data1 FROM Setting WITH (NOLOCK) WHERE Target = @Target AND SettingType = @SettingType";

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader)).IsOk)
                    {
                        if (dataReader.Read())
                        {
                            // Only the first matching row's Data1 is read, through GetBlob.
                            prepareData = dataReader.GetBlob("Data1");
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

        #region Public Tunnel methods

        /// <summary>
        /// Tady retrieve the agents with tunnel active
        /// </summary>
        /// <param name="agentIds"></param>
        /// <returns></returns>
        public static Result TryGetTunnelAgents(out List<Guid> agentIds)
        {
            agentIds = null;

            Result result;
            IDbClient dbClient = null;
            try
            {
                if ((result = ClientPool.TryGetClient(out dbClient)).IsOk)
                {
                    // The pool-borrowing wrapper for the tunnel agent list.
                    result = TryGetTunnelAgents(dbClient, out agentIds);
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
        /// Tady retrieve the agents with tunnel active
        /// </summary>
        /// <param name="dbClient">a database client</param>
        /// <param name="agentIds"></param>
        /// <returns></returns>
        public static Result TryGetTunnelAgents(IDbClient dbClient, out List<Guid> agentIds)
        {
            Result result = Result.OKResult;
            agentIds = null;

            IDataReader dataReader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.AddParameterWithValue("@Data1", string.Empty);
                    dbCommand.AddParameterWithValue("@Target", Guid.Empty);
                    dbCommand.AddParameterWithValue("@SettingType", (int)SettingType.TUNNEL);
                    // Lists agents whose TUNNEL row has Data1 equal to the empty string, excluding
                    // the global row. TryStartTunnelForAgent reads rows whose Data1 is not empty
                    // and then blanks that Data1, after which the agent appears in this list.
                    dbCommand.CommandText = "SELECT Target FROM Setting WITH (NOLOCK) WHERE Target != @Target AND SettingType = @SettingType AND Data1 = @Data1";

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader)).IsOk)
                    {
                        agentIds = new List<Guid>();

                        while (dataReader.Read())
                        {
                            agentIds.Add(dataReader.GetGuid("Target"));
                        }
                        dataReader.Close();
                        result = new DataOKResult(agentIds.Count);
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
        /// Tries to get the agent tunnel base url
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="agentId"></param>
        /// <param name="tunnelInfo"></param>
        /// <returns></returns>
        public static Result TryStartTunnelForAgent(IDbClient dbClient, Guid agentId, out string tunnelInfo)
        {
            // Runs two commands on one client: it reads the agent's TUNNEL Data1 when that is not
            // empty, then sets it to empty. tunnelInfo is set only when both succeed, so a stored
            // value is handed out once, and later calls return null until Data1 is written again.
            Result result = Result.OKResult;
            tunnelInfo = null;

            IDataReader dataReader = null;
            try
            {
                // Holds the value read by the first command until the second command has confirmed
                // the clear.
                string blob = string.Empty;

                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.AddParameterWithValue("@SettingType", (int)SettingType.TUNNEL);
                    dbCommand.AddParameterWithValue("@Data1", dbClient.PrepareSQL(string.Empty, 0));
                    dbCommand.AddParameterWithValue("@Target", agentId);
                    dbCommand.CommandText = "SELECT Data1 FROM Setting WITH (NOLOCK) WHERE SettingType = @SettingType AND Target = @Target AND Data1 != @Data1";

                    if ((result = dbClient.TryExecuteReader(dbCommand, out dataReader)).IsOk)
                    {
                        if (dataReader.Read())
                        {
                            blob = dataReader.GetBlob("Data1");
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            // The count set here is what the HasRecordsAffected check below reads
                            // to decide whether to clear the value.
                            result = new DataOKResult(0);
                        }
                        dataReader.Close();
                    }
                }

                if (result.HasRecordsAffected)
                {
                    using (var dbCommand = dbClient.GetCommand())
                    {
                        dbCommand.CommandType = CommandType.Text;
                        dbCommand.AddParameterWithValue("@Target", agentId);
                        dbCommand.AddParameterWithValue("@Data1", dbClient.PrepareSQL(string.Empty, 0));
                        dbCommand.AddParameterWithValue("@SettingType", (int)SettingType.TUNNEL);
                        // This UPDATE has no condition on Data1. It blanks the agent's TUNNEL row,
                        // and the value read earlier is returned only if the UPDATE reports an
                        // affected row.
                        dbCommand.CommandText = "UPDATE Setting SET Data1 = @Data1 WHERE Target = @Target AND SettingType = @SettingType";

                        if ((result = dbClient.TryExecute(dbCommand)).HasRecordsAffected)
                        {
                            tunnelInfo = blob;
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
                // Covers the reader from the first command on every path. The second command does
                // not open a reader.
                dbClient.CloseReader(ref dataReader);
            }
            return result;
        }

        #endregion
    }
}
