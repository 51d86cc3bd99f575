/*
 * Reads project rows from tblProjects and maps them into ProjectMetaData objects (id, name,
 * enabled flag, folder) or fuller ProjectData objects (which add a description and an XML
 * properties document), returning a Result with each call. Each query comes as a pair of
 * overloads: one borrows a client from Datastore.ClientPool, calls the other, and hands the client
 * back in a finally block; the other runs on a caller-supplied IDbClient, so several reads can
 * share one connection. Exceptions inside either overload are passed to ExceptionHandler and
 * returned as FailedResult rather than rethrown. The exception is a null client passed to a
 * shared-client overload, which throws ArgumentNullException.
 */
using ELROVAN.AutomationManager.Entities.Repository;
using System;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using System.Collections.Generic;
using System.Data;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.DataAccess.Repository
{
    public static class ProjectDataAccess
    {
        /// <summary>
        /// Lighter projection that skips strDescription and imgProperties, so the XML column is not
        /// read. It serves as the full list query and as the base text inserted into the single-row
        /// format string.
        /// </summary>
        private const string PROJECT_METADATA_SQL = @"SELECT GUID, strName, ysnEnabled, FolderGUID FROM tblProjects";
        /// <summary>
        /// Adds description and properties to the metadata columns; CreateProjectData reads every
        /// column listed here, so the two must stay in step.
        /// </summary>
        private const string PROJECT_DATA_SQL = @"SELECT GUID, strName, strDescription, ysnEnabled, imgProperties, FolderGUID FROM tblProjects";

        #region Private Static Methods

        /// <summary>
        /// Maps the reader's current row, so the caller must already have called Read() and got
        /// true. Columns are looked up through the shared name constants, which must match the
        /// aliases in PROJECT_METADATA_SQL.
        /// </summary>
        private static ProjectMetaData CreateProjectMetaData(IDataReader dataReader)
        {
            return new ProjectMetaData
            {
                Guid = dataReader.GetGuid(DataAccessColumns.GUID),
                Name = dataReader.GetString(DataAccessColumns.NAME),
                Enabled = dataReader.GetBoolean(RepositoryDataAccessColumns.ENABLED),
                FolderGuid = dataReader.GetGuid(DataAccessColumns.FOLDER_GUID)
            };
        }

        /// <summary>
        /// Same mapping as CreateProjectMetaData plus description and properties. The properties
        /// column is parsed into an XmlDocument using UTF-16 decoding.
        /// </summary>
        private static ProjectData CreateProjectData(IDataReader dataReader)
        {
            return new ProjectData
            {
                Guid = dataReader.GetGuid(DataAccessColumns.GUID),
                Name = dataReader.GetString(DataAccessColumns.NAME),
                Description = dataReader.GetString(DataAccessColumns.DESCRIPTION),
                Enabled = dataReader.GetBoolean(RepositoryDataAccessColumns.ENABLED),
                FolderGuid = dataReader.GetGuid(DataAccessColumns.FOLDER_GUID),
                Properties = dataReader.GetXmlDocument(DataAccessColumns.PROPERTIES, XmlEncodingType.UTF_16)
            };
        }

        #endregion

        #region Static Methods

        public static Result TryGetMetaData(Guid projectId, out ProjectMetaData projectMetaData)
        {
            // Initialised to null because the finally block passes it by ref. C# requires definite
            // assignment there even when TryGetClient throws.
            IDbClient dbClient = null;

            // Out parameters must be set before the early return in the catch block, so null is
            // the value callers see on any failure.
            projectMetaData = null;

            Result result;

            try
            {
                // If the pool cannot supply a client, its failing Result is returned unchanged and
                // no query runs.
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryGetMetaData(dbClient, projectId, out projectMetaData);
                }
            }
            catch (Exception exception)
            {
                // The inner overload catches its own exceptions, so this handler mainly sees
                // failures thrown by the pool call itself.
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                // Runs on every exit path, including after the return inside the catch, so a
                // borrowed client is always offered back to the pool.
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// The caller owns dbClient. This overload never returns it to the pool, which lets several
        /// reads run on one client.
        /// </summary>
        public static Result TryGetMetaData(IDbClient dbClient, Guid projectId, out ProjectMetaData projectMetaData)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            projectMetaData = null;
            IDataReader dataReader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    // The base SELECT is inserted into a shared format string. That string must
                    // refer to the parameter named "@" plus DataAccessColumns.GUID added below, or
                    // the bind will not match.
                    string commandText = String.Format(SQLFormatString.SELECT_ONE_FOREIGN_KEY, PROJECT_METADATA_SQL);

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = commandText;

                    dbCommand.AddParameterWithValue($"@{DataAccessColumns.GUID}", projectId);

                    Result result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);

                    if (result)
                    {
                        // Only the first row is read. A missing project still counts as success:
                        // DataOKResult(0) is returned with projectMetaData left null, so callers
                        // must check the count or the null as well as the success flag.
                        if (dataReader.Read())
                        {
                            projectMetaData = CreateProjectMetaData(dataReader);
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }

                        // Explicit close on the success path. The finally block's CloseReader also
                        // covers the paths where execution failed or threw.
                        dataReader.Close();
                    }

                    return result;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                // dataReader starts as null, so this call is reached with null when
                // TryExecuteReader threw before assigning it.
                dbClient.CloseReader(ref dataReader);
            }
        }

        /// <summary>
        /// Pooled wrapper for the unfiltered list query. It uses the same borrow, delegate and
        /// return pattern as TryGetMetaData.
        /// </summary>
        public static Result TryGetMetaDataList(out List<ProjectMetaData> projectMetaDataList)
        {
            IDbClient dbClient = null;

            projectMetaDataList = null;

            Result result;

            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryGetMetaDataList(dbClient, out projectMetaDataList);
                }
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

            return result;
        }

        public static Result TryGetMetaDataList(IDbClient dbClient, out List<ProjectMetaData> projectMetaDataList)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            // The list stays null if the query fails. This separates failure (null) from a table
            // with no projects (an empty list with count 0).
            projectMetaDataList = null;
            IDataReader dataReader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    // No WHERE clause or parameter is used, so every project row is returned.
                    dbCommand.CommandText = PROJECT_METADATA_SQL;

                    Result result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);

                    if (result)
                    {
                        // Twenty is only the starting capacity; the list grows as needed.
                        projectMetaDataList = new List<ProjectMetaData>(20);

                        while (dataReader.Read())
                        {
                            ProjectMetaData projectMetaData = CreateProjectMetaData(dataReader);
                            projectMetaDataList.Add(projectMetaData);
                        }

                        dataReader.Close();

                        // The result carries the row count. For example, three matching rows give
                        // DataOKResult(3), and an empty table gives an empty list with
                        // DataOKResult(0).
                        result = new DataOKResult(projectMetaDataList.Count);
                    }

                    return result;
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
        }

        /// <summary>
        /// Pooled wrapper returning the full ProjectData, including the parsed properties document,
        /// for one project.
        /// </summary>
        public static Result TryGetData(Guid projectId, out ProjectData projectData)
        {
            IDbClient dbClient = null;

            projectData = null;

            Result result;

            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryGetData(dbClient, projectId, out projectData);
                }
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

            return result;
        }

        /// <summary>
        /// Same flow as the shared-client TryGetMetaData, but it selects PROJECT_DATA_SQL and maps
        /// rows with CreateProjectData.
        /// </summary>
        public static Result TryGetData(IDbClient dbClient, Guid projectId, out ProjectData projectData)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            projectData = null;
            IDataReader dataReader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    // Uses the same format string as the metadata lookup, so the @GUID binding
                    // below applies here too.
                    string commandText = String.Format(SQLFormatString.SELECT_ONE_FOREIGN_KEY, PROJECT_DATA_SQL);

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = commandText;

                    dbCommand.AddParameterWithValue($"@{DataAccessColumns.GUID}", projectId);

                    Result result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);

                    if (result)
                    {
                        // As with metadata, a missing project yields DataOKResult(0) and a null
                        // projectData rather than a failure.
                        if (dataReader.Read())
                        {
                            projectData = CreateProjectData(dataReader);
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }

                        dataReader.Close();
                    }

                    return result;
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
        }

        /// <summary>
        /// Pooled wrapper that loads every project with its description and properties. Each row
        /// parses an XML document, so this costs more than TryGetMetaDataList.
        /// </summary>
        public static Result TryGetDataList(out List<ProjectData> projectDataList)
        {
            IDbClient dbClient = null;

            projectDataList = null;

            Result result;

            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryGetDataList(dbClient, out projectDataList);
                }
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

            return result;
        }

        /// <summary>
        /// The caller keeps ownership of dbClient. projectDataList is null on failure and possibly
        /// empty on success.
        /// </summary>
        public static Result TryGetDataList(IDbClient dbClient, out List<ProjectData> projectDataList)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            projectDataList = null;
            IDataReader dataReader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = PROJECT_DATA_SQL;

                    Result result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);

                    if (result)
                    {
                        projectDataList = new List<ProjectData>(20);

                        while (dataReader.Read())
                        {
                            ProjectData projectData = CreateProjectData(dataReader);
                            projectDataList.Add(projectData);
                        }

                        dataReader.Close();

                        // The count reflects the rows mapped. For example, five rows give
                        // DataOKResult(5).
                        result = new DataOKResult(projectDataList.Count);
                    }

                    return result;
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
        }

        /// <summary>
        /// folderId starts as Guid.Empty and keeps that value if the client cannot be obtained or
        /// the query fails.
        /// </summary>
        public static Result TryGetFolderId(Guid projectId, out Guid folderId)
        {
            folderId = Guid.Empty;
            IDbClient dbClient = null;

            Result result;

            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryGetFolderId(dbClient, projectId, out folderId);
                }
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

            return result;
        }

        /// <summary>
        /// Shared-client lookup of only the FolderGUID column for one project. It avoids reading
        /// name, flags or properties.
        /// </summary>
        public static Result TryGetFolderId(IDbClient dbClient, Guid projectId, out Guid folderId)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            folderId = Guid.Empty;
            IDataReader dataReader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    // Written out in full rather than through SQLFormatString. The literal "@GUID"
                    // must equal "@" plus DataAccessColumns.GUID used for the parameter below.
                    string commandText = @"SELECT FolderGUID FROM tblProjects WHERE GUID = @GUID";

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = commandText;

                    dbCommand.AddParameterWithValue($"@{DataAccessColumns.GUID}", projectId);

                    Result result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);

                    if (result)
                    {
                        // When no row matches, result keeps the value returned by TryExecuteReader
                        // and folderId stays Guid.Empty. Callers can detect a missing project by
                        // comparing folderId with Guid.Empty.
                        if (dataReader.Read())
                        {
                            folderId = dataReader.GetGuid(DataAccessColumns.FOLDER_GUID);
                            result = new DataOKResult(1);
                        }

                        dataReader.Close();
                    }

                    return result;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                // Closes the reader on every exit path, including the exception path where
                // dataReader may still be null.
                dbClient.CloseReader(ref dataReader);
            }
        }

        #endregion
    }
}
