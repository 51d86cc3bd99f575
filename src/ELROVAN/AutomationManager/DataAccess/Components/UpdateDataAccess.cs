/*
 * Reads update and deployment records from the SQL database through an IDbClient and returns them
 * as a Result plus out values. Every public method follows the same pattern: build a text command,
 * run it with TryExecuteReader, read rows only if that call succeeded, then close the reader
 * inline and again in a finally block. Any exception becomes a FailedResult and is passed to
 * ExceptionHandler. The three list readers map file, product and update columns into
 * UpdateFileEntity objects, using the private helpers to decode stored file times and to resolve
 * install paths. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Resources;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.SqlServer;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    public static class UpdateDataAccess
    {
        /// <summary>
        /// Looks up a file row by exact name and returns its id and CRC string. Only the first
        /// matching row is read. With no match, fileId stays Guid.Empty, crcValue stays empty and
        /// the result is the reader call's success value rather than DataOKResult(1).
        /// </summary>
        public static Result TryGetTestResource(IDbClient dbClient, string fileName, out Guid fileId, out string crcValue)
        {
            var result = Result.OK;
            fileId = Guid.Empty;
            crcValue = String.Empty; 
            IDataReader reader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    dbCommand.CommandText =
@"SELECT *
FROM [dbo].[file]
WHERE [name] = @sProductName";

                    dbCommand.AddParameterWithValue("@sProductName", fileName);

                    // If the query fails, its failure result is returned unchanged and the out
                    // values keep their defaults.
                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            // Guid.Empty is passed as the fallback for this column.
                            fileId = reader.GetGuid(dbo_file.ID, Guid.Empty);
                            crcValue = reader.GetString(dbo_file.CRC32);
                            // The count of 1 marks that a row was found.
                            result = new DataOKResult(1);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading the columns, replaces the result with
                // a FailedResult. Out values already assigned stay as they are.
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
        /// Finds the guid of the newest update_history entry for one component's product name. The
        /// query filters on type and state, sorts by date descending, and reads only the first row,
        /// so the most recent match wins. With no match, updateGuid stays Guid.Empty.
        /// </summary>
        public static Result TryGetMsiComponentDeployment(IDbClient dbClient, ComponentType component, out Guid updateGuid)
        {
            var result = Result.OK;
            updateGuid = Guid.Empty;
            IDataReader reader = null;
            try
            {
                string productName;
                // Each supported ComponentType maps to the product name stored in the info column.
                // The query compares against these strings exactly.
                switch (component)
                {
                    case ComponentType.Agent:
                        productName = "Agent";
                        break;
                    case ComponentType.Dispatcher:
                        productName = "Dispatcher";
                        break;
                    case ComponentType.Console:
                        productName = "Management Console";
                        break;
                    case ComponentType.Deployer:
                        productName = "Deployment Service";
                        break;
                    default:
                        // An unsupported component throws here, inside the try, so the caller
                        // receives a FailedResult rather than an exception.
                        throw new ArgumentOutOfRangeException();
                }

                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    // The guid column is aliased to the dbo_update_history.UpdateGuid name so that
                    // the GetGuid call below finds it under that name.
                    dbCommand.CommandText =
@"SELECT [guid] AS [" + dbo_update_history.UpdateGuid + @"]
FROM [dbo].[update_history]
WHERE [type] = 1 
	AND [info] = @sProductName 
	AND ([state] = 4 
		OR [state] = 8) 
ORDER BY [date] DESC";
                    dbCommand.AddParameterWithValue("@sProductName", productName);

                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            updateGuid = reader.GetGuid(dbo_update_history.UpdateGuid);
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
                // If dbClient is null, GetCommand throws inside the try and the result becomes a
                // FailedResult. The null-conditional keeps this cleanup line from throwing a
                // second time.
                dbClient?.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Returns one UpdateFileEntity for every row of agent_updates, each marked Enabled. The
        /// result carries the row count. On an empty table, updates is an empty list with a count
        /// of 0. If the query itself fails, updates stays null.
        /// </summary>
        public static Result TryGetAgentUpdates(IDbClient dbClient, out List<UpdateFileEntity> updates)
        {
            var result = Result.OK;
            updates = null;
            IDataReader reader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText =
@"select * from [agent_updates] ";
                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);
                    if (result)
                    {
                        // The list is created before the loop. If a row throws while being mapped,
                        // the caller still receives the rows added so far, together with a
                        // FailedResult.
                        updates = new List<UpdateFileEntity>();
                        while (reader.Read())
                        {
                            // The nested FileInfo initializer sets properties on the object the
                            // constructor already created, so FileInfo must be non-null by then.
                            // CRC32 is stored as hex text; for example, "1A2B3C4D" parses to
                            // 439041101. Text that is not hex throws and fails the whole call.
                            // Only this reader keeps the raw time string in DateTimeHEX and leaves
                            // Path unresolved.
                            var update = new UpdateFileEntity(ResourceCategoryType.AgentUpdate)
                            {
                                FileInfo =
                                {
                                    CRC32 = UInt32.Parse(reader.GetString(dbo_file.CRC32), NumberStyles.HexNumber),
                                    FileID = reader.GetGuid(dbo_file.ID),
                                    FileName = reader.GetString(dbo_file.Name),
                                    Attributes = reader.GetInt(dbo_file.Attributes),
                                    DateTime = reader.GetString(dbo_file.DateTime).ToDateFromFileTime(),
                                    FileSize = reader.GetLong(dbo_file.Length)
                                },
                                Path = reader.GetString(dbo_agent_updates.Path),
                                Version = reader.GetString(dbo_agent_updates.Version),
                                ProductName = reader.GetString(dbo_product.Name),
                                Enabled = true,
                                DateTimeHEX = reader.GetString(dbo_file.DateTime),
                                UpdateType = reader.GetIntAsEnum(dbo_agent_updates.Type, UpdateFileEntity.UpdateFileType.NotSpecified),
                                ID = reader.GetGuid(dbo_agent_updates.Guid)
                            };
                            updates.Add(update);
                        }
                        reader.Close();
                        result = new DataOKResult(updates.Count);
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
        /// Turns a stored time string into a DateTime. A string exactly 14 characters long is
        /// handed to ToDate. Any other string is read as hex, so it must be at least 48 characters
        /// long, or Substring throws.
        /// </summary>
        private static DateTime ToDateFromFileTime(this string fileTimeDate)
        {
            if (fileTimeDate.Length == 14)
                return fileTimeDate.ToDate(fileTimeDate);

            // The 8 hex digits at offset 32 form the high 32 bits and the 8 at offset 40 form the
            // low 32 bits.
            long hFT2 = Int64.Parse(fileTimeDate.Substring(32,8), NumberStyles.HexNumber);
            long hFT1 = Int64.Parse(fileTimeDate.Substring(40,8), NumberStyles.HexNumber);
            // hFT1 comes from at most 8 hex digits, so it is never negative and OR-ing it does not
            // disturb the shifted high half. For example, high "00000001" and low "00000000" give
            // 4294967296 file-time ticks. A negative combined value makes FromFileTimeUtc throw,
            // which the calling reader turns into a FailedResult.
            var ft = (hFT2 << 32 | hFT1);
            return DateTime.FromFileTimeUtc(ft);
        }

        /// <summary>
        /// Works like TryGetAgentUpdates over dispatcher_updates, except that Path is resolved
        /// through GetAppPath and DateTimeHEX is left unset.
        /// </summary>
        public static Result TryGetDispatcherUpdates(IDbClient dbClient, out List<UpdateFileEntity> updates)
        {
            var result = Result.OK;
            updates = null;
            IDataReader reader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText =
                        @"select * from [dispatcher_updates] ";
                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);
                    if (result)
                    {
                        updates = new List<UpdateFileEntity>();
                        while (reader.Read())
                        {
                            var update = new UpdateFileEntity(ResourceCategoryType.DispatcherUpdate)
                            {
                                FileInfo =
                                {
                                    CRC32 = UInt32.Parse(reader.GetString(dbo_file.CRC32), NumberStyles.HexNumber),
                                    FileID = reader.GetGuid(dbo_file.ID),
                                    FileName = reader.GetString(dbo_file.Name),
                                    Attributes = reader.GetInt(dbo_file.Attributes),
                                    DateTime = reader.GetString(dbo_file.DateTime).ToDateFromFileTime(),
                                    FileSize = reader.GetLong(dbo_file.Length)
                                },
                                ID = reader.GetGuid(dbo_dispatcher_updates.Guid),
                                Path = GetAppPath(reader.GetString(dbo_dispatcher_updates.Path)),
                                ProductName = reader.GetString(dbo_product.Name),
                                Enabled = true,
                                UpdateType =
                                    reader.GetIntAsEnum(dbo_dispatcher_updates.Type,
                                        UpdateFileEntity.UpdateFileType.NotSpecified),
                                Version = reader.GetString(dbo_dispatcher_updates.Version)
                            };
                            updates.Add(update);
                        }
                        reader.Close();
                        result = new DataOKResult(updates.Count);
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
        /// Works like TryGetDispatcherUpdates over component_updates, but only for rows that have a
        /// set_active entry with the same guid.
        /// </summary>
        public static Result TryGetComponentUpdates(IDbClient dbClient, out List<UpdateFileEntity> updates)
        {
            var result = Result.OK;
            updates = null;
            IDataReader reader = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    // The implicit inner join drops updates that have no set_active row. It yields
                    // one entity per matching set_active row, so repeated guids there produce
                    // repeated entities.
                    dbCommand.CommandText =
                        @"select * from [component_updates] u, [set_active] a where u.guid = a.guid";
                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);
                    if (result)
                    {
                        updates = new List<UpdateFileEntity>();
                        while (reader.Read())
                        {
                            var update = new UpdateFileEntity(ResourceCategoryType.ComponentUpdate)
                            {
                                FileInfo =
                                {
                                    Attributes = reader.GetInt(dbo_file.Attributes),
                                    CRC32 = UInt32.Parse(reader.GetString(dbo_file.CRC32), NumberStyles.HexNumber),
                                    FileSize = reader.GetLong(dbo_file.Length),
                                    FileName = reader.GetString(dbo_file.Name),
                                    DateTime = reader.GetString(dbo_file.DateTime).ToDateFromFileTime(),
                                    FileID = reader.GetGuid(dbo_file.ID)
                                },
                                Version = reader.GetString(dbo_component_updates.Version),
                                ProductName = reader.GetString(dbo_product.Name),
                                Path = GetAppPath(reader.GetString(dbo_component_updates.Path)),
                                Enabled = true,
                                UpdateType =
                                    reader.GetIntAsEnum(dbo_component_updates.Type,
                                        UpdateFileEntity.UpdateFileType.NotSpecified),
                                ID = reader.GetGuid(dbo_component_updates.Guid)
                            };
                            updates.Add(update);
                        }
                        reader.Close();
                        result = new DataOKResult(updates.Count);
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
        /// Resolves a stored install path against the running application's base directory.
        /// </summary>
        private static string GetAppPath(string path)
        {
            // A null or empty path means the application base itself.
            if (String.IsNullOrEmpty(path))
                return AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            // Environment variables are expanded first. The $(APPLICATIONBASE) token is not in
            // %VAR% form, so it survives expansion and is then replaced. For example,
            // "$(APPLICATIONBASE)Updates" becomes the base directory followed by "Updates".
            return Environment.ExpandEnvironmentVariables(path).Replace(@"$(APPLICATIONBASE)",
                AppDomain.CurrentDomain.SetupInformation.ApplicationBase, true);
        }
    }
}
