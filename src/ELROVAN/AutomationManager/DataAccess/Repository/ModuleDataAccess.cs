/*
 * Reads and updates rows of tblModules and maps each row to a ModuleMetaData (identity, name,
 * enabled flag, folder) or a full ModuleData (which adds the description and the task XML). Every
 * public read comes in two overloads: one borrows a client from Datastore.ClientPool, calls the
 * overload that takes an IDbClient, and returns the client in a finally block; the other builds
 * and runs the command on the client it is given. Each method reports its outcome as a Result
 * instead of throwing. A lookup that finds a row yields DataOKResult(1), a lookup that finds
 * nothing yields DataOKResult(0), a list read yields DataOKResult with the row count, and any
 * exception is passed to ExceptionHandler and returned as a FailedResult. TryUpdateData writes a
 * ModuleData back on a client supplied by the caller.
 */
using ELROVAN.AutomationManager.Entities.Repository;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace ELROVAN.AutomationManager.DataAccess.Repository
{
    /// <summary>
    /// DB functions for the Modules table
    /// </summary>
    public static class ModuleDataAccess
    {
        #region Constants

        /// <summary>
        /// Column list for the lightweight read. It leaves out strDescription and imgTasks, so the
        /// task XML is never loaded when only identity, name, enabled state and folder are needed.
        /// </summary>
        private const string MODULE_METADATA_SQL = "SELECT GUID, strName, ysnEnabled, FolderGUID FROM tblModules";

        /// <summary>
        /// Column list for the full read. It includes the imgTasks column, which CreateModuleData
        /// parses into an XML document.
        /// </summary>
        private const string MODULE_DATA_SQL = "SELECT GUID, strName, strDescription, ysnEnabled, imgTasks, FolderGUID FROM tblModules";

        #endregion

        #region Private methods

        /// <summary>
        /// Maps the current reader row to a ModuleMetaData by column name through Mapper.Module.
        /// The caller must already have called Read and got true. Any exception from these
        /// accessors, for example on an unexpected column value, reaches the caller's catch and
        /// comes back as a FailedResult.
        /// </summary>
        private static ModuleMetaData CreateModuleMetaData(IDataReader dataReader)
        {
            return new ModuleMetaData
            {
                Guid = dataReader.GetGuid(Mapper.Module.GUID),
                Name = dataReader.GetString(Mapper.Module.NAME),
                Enabled = dataReader.GetBoolean(Mapper.Module.ENABLED),
                FolderGuid = dataReader.GetGuid(Mapper.Module.FOLDER_GUID),
            };
        }

        /// <summary>
        /// Maps the current row to a ModuleData. The imgTasks bytes are decoded as UTF-16, the same
        /// encoding TryUpdateData uses when it writes them, so the task XML round-trips through the
        /// column.
        /// </summary>
        private static ModuleData CreateModuleData(IDataReader dataReader)
        {
            return new ModuleData
            {
                Guid = dataReader.GetGuid(Mapper.Module.GUID),
                Name = dataReader.GetString(Mapper.Module.NAME),
                Description = dataReader.GetString(Mapper.Module.DESCRIPTION),
                Enabled = dataReader.GetBoolean(Mapper.Module.ENABLED),
                FolderGuid = dataReader.GetGuid(Mapper.Module.FOLDER_GUID),
                Tasks = dataReader.GetXmlDocument(Mapper.Module.TASKS, XmlEncodingType.UTF_16),
            };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the meta data for a module with a specific ID.
        /// </summary>
        public static Result TryGetMetaData(Guid moduleId, out ModuleMetaData moduleMetaData)
        {
            // Both locals start as null so that the finally block can return whatever the pool
            // handed out, even if TryGetClient fails or throws.
            IDbClient dbClient = null;
            moduleMetaData = null;

            try
            {
                // Result is tested as a boolean. When no client can be had, the pool's own failure
                // result goes back to the caller unchanged.
                var result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (!result)
                {
                    return result;
                }

                // An ArgumentNullException thrown by the overload is caught by the catch below, so
                // callers of this wrapper get a FailedResult and never see an exception.
                return TryGetMetaData(dbClient, moduleId, out moduleMetaData);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);

                return new FailedResult(exception);
            }
            finally
            {
                // Runs on every path, including the early return and the exception path, so the
                // borrowed client goes back to the pool on each of them.
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
        }

        /// <summary>
        /// Gets the meta data for a module with a specific ID.
        /// </summary>
        public static Result TryGetMetaData(IDbClient dbClient, Guid moduleId, out ModuleMetaData moduleMetaData)
        {
            // This check sits outside the try, so when this overload is called directly a null
            // client throws and is not converted into a FailedResult.
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            Result returnValue;
            moduleMetaData = null;
            IDataReader dataReader = null;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    // The base query is passed through the DataAccessConstants.SQL_SELECT
                    // template. The module ID is bound as a parameter named by Mapper.Module.GUID.
                    var sql = string.Format(DataAccessConstants.SQL_SELECT, MODULE_METADATA_SQL);
                    command.AddParameterWithValue(Mapper.Module.GUID, moduleId);
                    command.CommandType = CommandType.Text;
                    command.CommandText = sql;
                    // If execution fails, returnValue keeps that failure, moduleMetaData stays
                    // null, and nothing is read.
                    returnValue = dbClient.TryExecuteReader(command, out dataReader, true);

                    if (returnValue)
                    {
                        // Only the first row is used. Any further rows the query might return are
                        // ignored.
                        if (dataReader.Read())
                        {
                            moduleMetaData = CreateModuleMetaData(dataReader);

                            // The count in the result is how callers tell found from not found: 1
                            // here, 0 in the branch below, and in both cases the result counts as
                            // success.
                            returnValue = new DataOKResult(1);
                        }
                        else
                        {
                            returnValue = new DataOKResult(0);
                        }

                        // The reader is closed on the success path. The finally block also hands
                        // it to CloseReader, which covers the paths where an exception is thrown
                        // after the reader was opened.
                        dataReader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                // Returning from inside the catch still runs the finally block, so the reader is
                // released before the FailedResult reaches the caller.
                ExceptionHandler.HandleException(exception);

                return new FailedResult(exception);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets all the modules.
        /// </summary>
        public static Result TryGetMetaDataList(out List<ModuleMetaData> moduleMetaDataList)
        {
            // The out list stays null unless a client is obtained and the query runs. Callers
            // should check the result before they use the list.
            moduleMetaDataList = null;
            IDbClient dbClient = null;

            try
            {
                Result result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (!result)
                {
                    return result;
                }

                // Same borrow-and-return pattern as the single-module wrapper above.
                return TryGetMetaDataList(dbClient, out moduleMetaDataList);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
        }

        /// <summary>
        /// Gets all the modules.
        /// </summary>
        public static Result TryGetMetaDataList(IDbClient dbClient, out List<ModuleMetaData> moduleMetaDataList)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            Result returnValue;
            moduleMetaDataList = null;
            IDataReader dataReader = null;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The column list is used without the SQL_SELECT template and without
                    // parameters, so every row in tblModules is returned.
                    command.CommandText = MODULE_METADATA_SQL;

                    returnValue = dbClient.TryExecuteReader(command, out dataReader, true);

                    if (returnValue)
                    {
                        // The list is created only after the reader opened, so an empty table
                        // gives an empty list with DataOKResult(0), while a failed query leaves
                        // the list null.
                        moduleMetaDataList = new List<ModuleMetaData>();

                        // Each row becomes one entry, in the order the database returns them. No
                        // sort order is requested.
                        while (dataReader.Read())
                        {
                            var moduleMetaData = CreateModuleMetaData(dataReader);
                            moduleMetaDataList.Add(moduleMetaData);
                        }

                        dataReader.Close();

                        // The success result carries the number of modules read. For example,
                        // three rows give DataOKResult(3).
                        returnValue = new DataOKResult(moduleMetaDataList.Count);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the data for a module with a specific ID.
        /// </summary>
        public static Result TryGetData(Guid moduleId, out ModuleData moduleData)
        {
            IDbClient dbClient = null;
            moduleData = null;

            try
            {
                var result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (!result)
                {
                    return result;
                }

                // Delegates to the full-data overload. It differs from TryGetMetaData only in that
                // it also loads the description and the task XML.
                return TryGetData(dbClient, moduleId, out moduleData);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
        }

        /// <summary>
        /// Gets the data for a module with a specific ID.
        /// </summary>
        public static Result TryGetData(IDbClient dbClient, Guid moduleId, out ModuleData moduleData)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            Result returnValue;
            moduleData = null;
            IDataReader dataReader = null;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    // Uses the same SQL_SELECT template and GUID parameter as the metadata lookup,
                    // applied to the wider column list.
                    var sql = string.Format(DataAccessConstants.SQL_SELECT, MODULE_DATA_SQL);

                    command.CommandText = sql;
                    command.AddParameterWithValue(Mapper.Module.GUID, moduleId);
                    command.CommandType = CommandType.Text;
                    // If execution fails, moduleData stays null and the failure result is
                    // returned.
                    returnValue = dbClient.TryExecuteReader(command, out dataReader, true);

                    if (returnValue)
                    {
                        if (dataReader.Read())
                        {
                            // A row with imgTasks bytes that do not parse as XML throws here and
                            // is reported as a FailedResult, not as a not-found result.
                            moduleData = CreateModuleData(dataReader);

                            returnValue = new DataOKResult(1);
                        }
                        else
                        {
                            returnValue = new DataOKResult(0);
                        }

                        dataReader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets all the modules.
        /// </summary>
        private static Result TryGetDataList(out List<ModuleData> moduleDataList)
        {
            // This parameterless list read is private; outside this class, full lists are read
            // through the public overload that takes a client.
            moduleDataList = null;
            IDbClient dbClient = null;
            try
            {
                var result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (!result)
                {
                    return result;
                }

                // The borrowed client is returned in the finally block after the list has been
                // read.
                return TryGetDataList(dbClient, out moduleDataList);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
        }

        /// <summary>
        /// Gets all the modules.
        /// </summary>
        public static Result TryGetDataList(IDbClient dbClient, out List<ModuleData> moduleDataList)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            Result returnValue;
            moduleDataList = null;
            IDataReader dataReader = null;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    // Like the metadata list, this reads every row. Every row's task XML is also
                    // parsed, so the cost grows with the size of the imgTasks data.
                    command.CommandText = MODULE_DATA_SQL;
                    returnValue = dbClient.TryExecuteReader(command, out dataReader, true);

                    if (returnValue)
                    {
                        // Created only after a successful execute. The list is null on failure and
                        // empty when the table has no rows.
                        moduleDataList = new List<ModuleData>();

                        while (dataReader.Read())
                        {
                            var moduleData = CreateModuleData(dataReader);
                            moduleDataList.Add(moduleData);
                        }

                        dataReader.Close();

                        returnValue = new DataOKResult(moduleDataList.Count);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the folder ID for a module with a specific ID.
        /// </summary>
        public static Result TryGetFolderId(Guid moduleId, out Guid folderId)
        {
            // Guid.Empty is what callers see whenever no folder ID was read, whether because of a
            // failure or because no row matched.
            folderId = Guid.Empty;
            IDbClient dbClient = null;

            try
            {
                var result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (!result)
                {
                    return result;
                }

                // Delegates to the overload below. The client is returned in the finally block
                // after it completes.
                return TryGetFolderId(dbClient, moduleId, out folderId);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);

                return new FailedResult(exception);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
        }

        /// <summary>
        /// Gets the folder ID for a module with a specific ID.
        /// </summary>
        public static Result TryGetFolderId(IDbClient dbClient, Guid moduleId, out Guid folderId)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            Result returnValue;
            folderId = Guid.Empty;
            IDataReader dataReader = null;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The query is written inline rather than taken from the constants. For it to
                    // run, the parameter name added below through Mapper.Module.GUID has to bind
                    // to @GUID.
                    command.CommandText = $"SELECT FolderGUID from tblModules WHERE GUID = @GUID";
                    command.AddParameterWithValue(Mapper.Module.GUID, moduleId);
                    returnValue = dbClient.TryExecuteReader(command, out dataReader, true);

                    if (returnValue)
                    {
                        // Unlike the other lookups, there is no else branch. When no row matches,
                        // the result from TryExecuteReader is returned unchanged and folderId
                        // stays Guid.Empty, so callers tell not-found apart by the Guid, not by a
                        // count of 0.
                        if (dataReader.Read())
                        {
                            // The column is read by the same Mapper.Module.FOLDER_GUID name that
                            // the metadata mapping uses.
                            folderId = dataReader.GetGuid(Mapper.Module.FOLDER_GUID);

                            returnValue = new DataOKResult(1);
                        }

                        dataReader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);

                return new FailedResult(exception);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return returnValue;
        }

        /// <summary>
        /// Overwrites the name, description, enabled flag, task XML and folder of the row whose
        /// GUID matches moduleData.Guid. The caller supplies the client and keeps ownership of it;
        /// this method never borrows from or returns to the pool.
        /// </summary>
        public static Result TryUpdateData(IDbClient dbClient, ModuleData moduleData)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            if (moduleData == null)
            {
                throw new ArgumentNullException(nameof(moduleData));
            }

            Result returnValue;
            try
            {
                using (var command = dbClient.GetCommand())
                {
                    // Each @ name in this text has to match a parameter name added below through
                    // the Mapper.Module constants.
                    var sql = $"UPDATE tblModules SET strName = @strName, strDescription = @strDescription, ysnEnabled = @ysnEnabled, imgTasks = @imgTasks, FolderGUID = @FolderGUID WHERE GUID = @GUID";

                    //set command
                    command.CommandText = sql;
                    command.CommandType = CommandType.Text;

                    //add each parameter to the command:
                    command.AddParameterWithValue(Mapper.Module.FOLDER_GUID, moduleData.FolderGuid);
                    command.AddParameterWithValue(Mapper.Module.ENABLED, moduleData.Enabled);
                    // The task XML is stored as UTF-16 bytes, which matches the UTF-16 decoding in
                    // CreateModuleData. A null Tasks throws inside the try and comes back as a
                    // FailedResult.
                    command.AddParameterWithValue(Mapper.Module.TASKS, Encoding.Unicode.GetBytes(moduleData.Tasks.OuterXml));
                    command.AddParameterWithValue(Mapper.Module.DESCRIPTION, moduleData.Description);
                    command.AddParameterWithValue(Mapper.Module.GUID, moduleData.Guid);
                    command.AddParameterWithValue(Mapper.Module.NAME, moduleData.Name);

                    //execute the command
                    returnValue = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception exception)
            {
                // Unlike the read methods, this catch assigns the failure instead of returning it.
                // The effect is the same, since the method returns returnValue straight
                // afterwards.
                ExceptionHandler.HandleException(exception);
                returnValue = new FailedResult(exception);
            }

            return returnValue;
        }

        #endregion

    }
}
