/*
 * Reads runbook rows from tblRunBooks in two shapes: a light metadata projection, and a full
 * record that adds the description and an XML properties blob. It also looks up a single runbook's
 * folder id. Each query comes as a pair of overloads: one borrows a client from
 * Datastore.ClientPool and returns it in finally, then delegates to one that takes a
 * caller-supplied IDbClient so several calls can share a client. Outcomes travel as Result values,
 * with caught exceptions passed to ExceptionHandler and wrapped in FailedResult, and successful
 * reads giving DataOKResult with the row count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.Entities.Repository;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.DataAccess.Repository
{
	public static class RunbookDataAccess
	{
		/// <summary>
		/// Column list shared by the single-runbook lookup and the unfiltered list query. The
		/// lookup formats it into EdmDataAccess.SQL_BUILDER_WHERE and pairs it with a RunbookGUID
		/// parameter.
		/// </summary>
		private const string RUNBOOK_METADATA_SQL = "SELECT GUID, strName, ysnEnabled, FolderGUID FROM tblRunBooks";
		/// <summary>
		/// Same table as the metadata query plus strDescription and imgProperties. Its column names
		/// must match those read in CreateRunbookData.
		/// </summary>
		private const string RUNBOOK_DATA_SQL = "SELECT GUID, strName, strDescription, ysnEnabled, imgProperties, FolderGUID FROM tblRunBooks";

		/// <summary>
		/// Maps the reader's current row. Every column read here must be in RUNBOOK_METADATA_SQL,
		/// so editing one without the other breaks the mapping, and the calling method's catch
		/// turns that into a FailedResult.
		/// </summary>
		private static RunbookMetaData CreateRunbookMetaData(IDataReader dataReader)
		{
			return new RunbookMetaData
			{
				Guid = dataReader.GetGuid("GUID"),
				Name = dataReader.GetString("strName"),
				Enabled = dataReader.GetBoolean("ysnEnabled"),
				FolderGuid = dataReader.GetGuid("FolderGUID")
			};
		}

		/// <summary>
		/// Maps the current row to the full record, decoding the imgProperties column as a UTF-16
		/// XML document. It needs every column in RUNBOOK_DATA_SQL.
		/// </summary>
		private static RunbookData CreateRunbookData(IDataReader dataReader)
		{
			return new RunbookData
			{
				Guid = dataReader.GetGuid("GUID"),
				Name = dataReader.GetString("strName"),
				Description = dataReader.GetString("strDescription"),
				Enabled = dataReader.GetBoolean("ysnEnabled"),
				FolderGuid = dataReader.GetGuid("FolderGUID"),
				Properties = dataReader.GetXmlDocument("imgProperties", XmlEncodingType.UTF_16)
			};
		}
		
		/// <summary>
		/// Pooled wrapper. It acquires a client, delegates to the client overload, and returns the
		/// client whatever happens.
		/// </summary>
		public static Result TryGetMetaData(
			Guid runbookId,
			out RunbookMetaData runbookMetaData)
		{
			// Starts as null so the finally block has a defined variable to pass back even if
			// TryGetClient throws before assigning it.
			var dbClient = null as IDbClient;
			runbookMetaData = null;
			Result result;

			try
			{
				// Result is tested as a boolean. A failed acquisition is returned unchanged and
				// the query is skipped.
				result = Datastore.ClientPool.TryGetClient(out dbClient);

				if (result)
					result = TryGetMetaData(dbClient, runbookId, out runbookMetaData);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
				result = new FailedResult(exception);
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}

			return result;
		}

		/// <summary>
		/// The caller owns dbClient and keeps it open. A null client throws ArgumentNullException
		/// before the try, so that case is not turned into a FailedResult.
		/// </summary>
		public static Result TryGetMetaData(
			IDbClient dbClient,
			Guid runbookId,
			out RunbookMetaData runbookMetaData)
		{
			var result = default(Result);

			if (dbClient == null) throw new ArgumentNullException("dbClient");

			runbookMetaData = null;
			var dataReader = null as IDataReader;

			try
			{
				using (var command = dbClient.GetCommand())
				{
					// build sql statement
					var builder = String.Format(EdmDataAccess.SQL_BUILDER_WHERE, RUNBOOK_METADATA_SQL);
					// The WHERE text comes from the shared builder, so the parameter name added
					// below must be the one that builder expects.
					command.CommandType = CommandType.Text;
					command.CommandText = builder;

					// set parameters
					command.AddParameterWithValue("RunbookGUID", runbookId);

					// execute sql query
					result = dbClient.TryExecuteReader(command, out dataReader);

				    if (result)
				    {
				        // Only the first row is read. A missing runbook is still a success:
				        // DataOKResult(0) with runbookMetaData left null, so callers should check
				        // the count rather than only the success flag.
				        if (dataReader.Read())
				        {
				            runbookMetaData = CreateRunbookMetaData(dataReader);
				            result = new DataOKResult(1);
				        }
				        else
				        {
				            result = new DataOKResult(0);
				        }

                        // Closes on the normal path. The CloseReader in finally also covers a
                        // throw between opening and this line.
                        dataReader.Close();
				    }
                }
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
				result = new FailedResult(exception);
			}
			finally
			{
				// Runs on every path, including a failed TryExecuteReader where dataReader may
				// still be null.
				dbClient.CloseReader(ref dataReader);
			}

			return result;
		}

		/// <summary>
		/// Pooled wrapper for the full metadata list, following the same acquire, delegate and
		/// return pattern.
		/// </summary>
		public static Result TryGetMetaDataList(out List<RunbookMetaData> runbookMetaDataList)
		{
			runbookMetaDataList = null;
			Result result;
			var dbClient = null as IDbClient;

			try
			{
				result = Datastore.ClientPool.TryGetClient(out dbClient);

				if (result)
					result = TryGetMetaDataList(dbClient, out runbookMetaDataList);
			}
			catch (Exception exception)
			{
				result = new FailedResult(exception);
				ExceptionHandler.HandleException(exception);
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}

			return result;
		}

		/// <summary>
		/// Reads metadata for every runbook with no filter.
		/// </summary>
		public static Result TryGetMetaDataList(IDbClient dbClient, out List<RunbookMetaData> runbookMetaDataList)
		{
			var result = default(Result);

			if (dbClient == null) throw new ArgumentNullException("dbClient");

			runbookMetaDataList = null;
			var dataReader = null as IDataReader;

			try
			{
				using (var command = dbClient.GetCommand())
				{
					// build sql statement
					command.CommandType = CommandType.Text;
					command.CommandText = RUNBOOK_METADATA_SQL;

					// execute sql query
					result = dbClient.TryExecuteReader(command, out dataReader);

					if (result)
					{
						// The list is only created after the query succeeds. A failure leaves the
						// out value null, while a table with no rows gives an empty list.
						runbookMetaDataList = new List<RunbookMetaData>();
						while (dataReader.Read())
						{
							var runbookMetaData = CreateRunbookMetaData(dataReader);
							runbookMetaDataList.Add(runbookMetaData);
						}
						dataReader.Close();

						// The count reflects rows actually mapped. For example, three rows give
						// DataOKResult(3), and an empty table gives DataOKResult(0).
						result = new DataOKResult(runbookMetaDataList.Count);
					}
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
				result = new FailedResult(exception);
			}
			finally
			{
				dbClient.CloseReader(ref dataReader);
			}

			return result;
		}

		/// <summary>
		/// Pooled wrapper for one full runbook record.
		/// </summary>
		public static Result TryGetData(
			Guid runbookId,
			out RunbookData runbookData)
		{
			var dbClient = null as IDbClient;
			runbookData = null;
			Result result;

			try
			{
				result = Datastore.ClientPool.TryGetClient(out dbClient);

				if (result)
					result = TryGetData(dbClient, runbookId, out runbookData);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
				result = new FailedResult(exception);
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}

			return result;
		}

		/// <summary>
		/// Same single-row pattern as TryGetMetaData, but it uses RUNBOOK_DATA_SQL and so also
		/// decodes the properties XML.
		/// </summary>
		public static Result TryGetData(
			IDbClient dbClient,
			Guid runbookId,
			out RunbookData runbookData)
		{
			var result = default(Result);

			if (dbClient == null) throw new ArgumentNullException("dbClient");

			runbookData = null;
			var dataReader = null as IDataReader;

			try
			{
				using (var command = dbClient.GetCommand())
				{
					// build sql statement
					var builder = String.Format(EdmDataAccess.SQL_BUILDER_WHERE, RUNBOOK_DATA_SQL);
					command.CommandType = CommandType.Text;
					command.CommandText = builder;

					// set parameters
					command.AddParameterWithValue("RunbookGUID", runbookId);

					// execute sql query
					result = dbClient.TryExecuteReader(command, out dataReader);

				    if (result)
				    {
				        if (dataReader.Read())
				        {
				            // Only the first matching row is mapped. No row leaves runbookData
				            // null and returns DataOKResult(0).
				            runbookData = CreateRunbookData(dataReader);
				            result = new DataOKResult(1);
				        }
				        else
				        {
				            result = new DataOKResult(0);
				        }

                        dataReader.Close();
				    }
                }
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
				result = new FailedResult(exception);
			}
			finally
			{
				dbClient.CloseReader(ref dataReader);
			}

			return result;
		}

		/// <summary>
		/// Pooled wrapper for every full runbook record.
		/// </summary>
		public static Result TryGetDataList(out List<RunbookData> runbookDataList)
		{
			runbookDataList = null;
			Result result;
			var dbClient = null as IDbClient;

			try
			{
				result = Datastore.ClientPool.TryGetClient(out dbClient);

				if (result)
					result = TryGetDataList(dbClient, out runbookDataList);
			}
			catch (Exception exception)
			{
				result = new FailedResult(exception);
				ExceptionHandler.HandleException(exception);
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}

			return result;
		}

		/// <summary>
		/// Loads and decodes the properties XML for every runbook in one pass, so its cost grows
		/// with both row count and blob size.
		/// </summary>
		public static Result TryGetDataList(
			IDbClient dbClient,
			out List<RunbookData> runbookDataList)
		{
			var result = default(Result);

			if (dbClient == null) throw new ArgumentNullException("dbClient");

			runbookDataList = null;
			var dataReader = null as IDataReader;

			try
			{
				using (var command = dbClient.GetCommand())
				{
					// build sql statement
					command.CommandType = CommandType.Text;
					command.CommandText = RUNBOOK_DATA_SQL;

					// execute sql query
					result = dbClient.TryExecuteReader(command, out dataReader);

					if (result)
					{
						// Created only on success, so null means the query failed and an empty
						// list means no runbooks.
						runbookDataList = new List<RunbookData>();
						while (dataReader.Read())
						{
							var runbookData = CreateRunbookData(dataReader);
							runbookDataList.Add(runbookData);
						}
						dataReader.Close();

						result = new DataOKResult(runbookDataList.Count);
					}
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
				result = new FailedResult(exception);
			}
			finally
			{
				dbClient.CloseReader(ref dataReader);
			}

			return result;
		}

		/// <summary>
		/// Pooled wrapper for the folder lookup. folderId is preset to Guid.Empty before any work.
		/// </summary>
		public static Result TryGetFolderId(
			Guid runbookId,
			out Guid folderId)
		{
			folderId = Guid.Empty;
			Result result;
			var dbClient = null as IDbClient;

			try
			{
				result = Datastore.ClientPool.TryGetClient(out dbClient);

				if (result)
					result = TryGetFolderId(dbClient, runbookId, out folderId);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
				result = new FailedResult(exception);
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}

			return result;
		}

		/// <summary>
		/// Reads only FolderGUID for one runbook rather than loading the metadata projection.
		/// </summary>
		public static Result TryGetFolderId(
			IDbClient dbClient,
			Guid runbookId,
			out Guid folderId)
		{
			var result = default(Result);

			if (dbClient == null) throw new ArgumentNullException("dbClient");

			folderId = Guid.Empty;
			var dataReader = null as IDataReader;

			try
			{
				using (var command = dbClient.GetCommand())
				{
					// build sql statement
					command.CommandType = CommandType.Text;
					// Filter written inline rather than through SQL_BUILDER_WHERE. @RunbookGUID
					// must match the parameter name added below.
					command.CommandText = "SELECT FolderGUID FROM tblRunBooks WHERE GUID = @RunbookGUID";

					// set parameters
					command.AddParameterWithValue("RunbookGUID", runbookId);

					// execute sql query
					result = dbClient.TryExecuteReader(command, out dataReader);

				    if (result)
				    {
				        if (dataReader.Read())
				        {
				            // When no row matches, folderId stays Guid.Empty and the result is
				            // DataOKResult(0). A caller checking only the Guid cannot tell "not
				            // found" apart from a failure.
				            folderId = dataReader.GetGuid("FolderGUID");
				            result = new DataOKResult(1);
				        }
				        else
				        {
				            result = new DataOKResult(0);
				        }

				        dataReader.Close();
				    }
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
				result = new FailedResult(exception);
			}
			finally
			{
				dbClient.CloseReader(ref dataReader);
			}

			return result;
		}
	}
}
