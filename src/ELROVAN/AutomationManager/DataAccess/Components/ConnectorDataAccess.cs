/*
 * Reads the enabled products as a list of connector entities, each with its licensed quantity as
 * text. The first overload borrows a client from the pool and always hands it back. The second
 * builds a query with a licensing fragment from LicenseHelper and reads one entity per row, in
 * [Position] order.
 */
using System;
using System.Data;
using System.Globalization;
using ELROVAN.AutomationManager.Entities.Components;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.Licensing.Helper;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    public static class ConnectorDataAccess
    {
        /// <summary>
        /// Use this overload when no client is at hand, since it handles getting and returning one.
        /// </summary>
        public static Result TryGetConnectors(out ConnectorEntityList connectors)
        {
            connectors = null;
            Result result;

            IDbClient dbClient = null;
            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                    result = TryGetConnectors(dbClient, out connectors);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                result = new FailedResult(e);
            }
            finally
            {
                // Runs on every path, even when TryGetClient failed and dbClient was never set.
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        public static Result TryGetConnectors(IDbClient dbClient, out ConnectorEntityList connectors)
        {
            connectors = null;
            Result result;

            IDataReader dataReader = null;
            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    string sql = @"
        SELECT [Management].[Product].[Id]
             , [Management].[Product].[Description]
             , [Management].[Product].[Code]
             , [Utility].[Setting].[Value] AS [VersionText]
             , [Management].[Product].[Internal]
        ";

                    // The fragment goes between the fixed column list and FROM. The loop reads
                    // [LIC_Quantity], which is not in that list, so the column has to come from
                    // this fragment.
                    sql += LicenseHelper.GetLicBoundaryString(dbClient);

                    sql += @"
          FROM [Management].[Product] 
    LEFT JOIN [Utility].[Setting] ON [ProductVersion] = [Utility].[Setting].[Name]

         WHERE [Management].[Product].[Enabled] = 1

      ORDER BY [Position]
        ";

                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = sql;

                    result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);

                    if (result)
                    {
                        connectors = new ConnectorEntityList();

                        // The list is assigned before reading starts, so if a read throws, the
                        // caller gets a FailedResult along with the rows read so far.
                        while (dataReader.Read())
                        {
                            bool isInternal     = dataReader.GetBoolean("Internal");
                            string typeCode     = dataReader.GetString("Code");
                            int licenseQuantity = dataReader.GetInt("LIC_Quantity");

                            // Invariant culture keeps the text free of local separators: 1500
                            // becomes "1500" on every machine.
                            var licenseCount = licenseQuantity.ToString(CultureInfo.InvariantCulture);

                            var connector = new ConnectorEntity(dataReader.GetInt("Id"), dataReader.GetString("Description"),
                                typeCode, licenseCount, isInternal);

                            connectors.Add(connector);
                        }
                        dataReader.Close();
                        // Success carries the row count. No enabled products gives an empty list,
                        // not a failure.
                        result = new DataOKResult(connectors.Count);
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // This closes the reader when an exception skips the Close call above.
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }
    }
}
