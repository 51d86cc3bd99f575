using ELROVAN.AutomationManager.Entities.Licenses;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace ELROVAN.AutomationManager.DataAccess.Licenses
{
    /// <summary>
    /// A class that performs data access logic for licence collections, rows in table UsageData
    /// </summary>
    public static class UsageDataAccess
    {
        /// <summary>
        /// Attempts to get the collection corresponding to a specified Guid
        /// </summary>
        /// <param name="dbClient">The database client to use for the query</param>
        /// <param name="rowGUID">The Guid of the collection to try to get</param>
        /// <param name="collectionEntity">Retrieves the collection that was found or null</param>
        /// <returns>An instance of DataOKResult (with CountAffected == 1) if the collection was found, an instance of DataOKResult 
        /// (with CountAffected == 0) if the collection was not found, or an instance of FailedResult if an exception occurred.</returns>
        public static Result TryGetUsageDataById(IDbClient dbClient, Guid rowGUID, out CollectionEntity collectionEntity)
        {
            Result result = null;
            collectionEntity = null;
            IDataReader collReader = null;
            try
            {
                using (IDbCommand idbCollReader = dbClient.GetCommand())
                {
                    idbCollReader.CommandType = CommandType.Text;

                    idbCollReader.CommandText = @"SELECT * FROM UsageData WHERE RowGUID = @RowGUID";
                    idbCollReader.AddParameterWithValue("@RowGUID", rowGUID);

                    result = dbClient.TryExecuteReader(idbCollReader, out collReader, true);
                    if (result)
                    {
                        if (collReader.Read() == true)
                        {
                            string period = collReader.GetString("Period");
                            DateTime collectionDateTime = collReader.GetDateTime("CollectionDateTime");
                            Guid collectedBy = collReader.GetGuid("CollectedBy");
                            string collectionData = collReader.GetBlob("CollectionData");

                            collectionEntity = new CollectionEntity(rowGUID, period, collectionDateTime, collectedBy, collectionData);
                            result = new DataOKResult(CountAffected.One);
                        }
                        else
                        {
                            result = new DataOKResult(CountAffected.Zero);
                        }
                        collReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                //This is done to keep the call stack intact
                ExceptionHandler.HandleException(ex);

                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref collReader);
            }

            return result;
        }

        /// <summary>
        /// Attempts to count licence collections for a given period
        /// </summary>
        /// <param name="dbClient">The database client to use for the query</param>
        /// <param name="period">The period that needs to be matched for UsageData refered by this collection (SQL LIKE search is used)</param>
        /// <param name="count">Retrieves the number of collections that were found</param>
        /// <returns>An instance of DataOKResult (with CountAffected == 1) if the collection was found, an instance of DataOKResult 
        /// (with CountAffected == 0) if the collection was not found, or an instance of FailedResult if an exception occurred.</returns>
        public static Result TryCountUsageDataForPeriod(IDbClient dbClient, string period, out int count)
        {
            Result result = null;
            count = 0;
            IDataReader collReader = null;
            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    dbCommand.CommandText = @"SELECT COUNT(*) AS IntResult FROM UsageData WHERE Period LIKE @Period";
                    dbCommand.AddParameterWithValue("@Period", period);

                    result = dbClient.TryExecuteReader(dbCommand, out collReader, true);
                    if (result)
                    {
                        if (collReader.Read() == true)
                        {
                            count = collReader.GetInt("IntResult");
                            result = new DataOKResult(CountAffected.One);
                        }
                        else
                        {
                            result = new DataOKResult(CountAffected.Zero);
                        }
                        collReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                //This is done to keep the call stack intact
                ExceptionHandler.HandleException(ex);

                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref collReader);
            }

            return result;
        }

        /// <summary>
        /// Attempts to retrieve the last collection
        /// </summary>
        /// <param name="dbClient">The database client to use for the query</param>
        /// <param name="collectionEntity">Retrieves the last collection that was found or null</param>
        /// <param name="currentUtcDt">Retrieves the current UTC date and time read along with the collection</param>
        /// <returns>An instance of DataOKResult (with CountAffected == 1) if the collection was found, an instance of DataOKResult 
        /// (with CountAffected == 0) if the collection was not found, or an instance of FailedResult if an exception occurred.</returns>
        public static Result TryGetLastUsageDataRecord(IDbClient dbClient, out CollectionEntity collectionEntity, out DateTime currentUtcDt)
        {
            Result result = null;
            collectionEntity = null;
            currentUtcDt = DateTime.MinValue;
            IDataReader collReader = null;
            try
            {
                using (IDbCommand idbCollReader = dbClient.GetCommand())
                {
                    string sql = dbClient.GetTopSelectSql(1, "RowGUID, Period, CollectionDateTime, CollectedBy, CollectionData, GETUTCDATE() AS CurrentUtcDateTime", "UsageData", null, "CollectionDateTime DESC", null);

                    idbCollReader.CommandText = sql;
                    idbCollReader.CommandType = CommandType.Text;

                    result = dbClient.TryExecuteReader(idbCollReader, out collReader, true);
                    if (result)
                    {
                        if (collReader.Read() == true)
                        {
                            var rowGuid = collReader.GetGuid("RowGUID");
                            var period = collReader.GetString("Period");
                            var collectionDateTime = collReader.GetDateTime("CollectionDateTime");
                            var collectedBy = collReader.GetGuid("CollectedBy");
                            var collectionData = collReader.GetBlob("CollectionData");

                            collectionEntity = new CollectionEntity(rowGuid, period, collectionDateTime, collectedBy, collectionData);
                            currentUtcDt = collReader.GetDateTime("CurrentUtcDateTime");

                            result = new DataOKResult(CountAffected.One);
                        }
                        else
                        {
                            result = new DataOKResult(CountAffected.Zero);
                        }
                        collReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                //This is done to keep the call stack intact
                ExceptionHandler.HandleException(ex);

                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref collReader);
            }

            return result;
        }

        public static Result TryGetDataForExport(DateTime from, DateTime to, out List<CollectionEntity> export)
        {
            IDbClient dbClient = null;
            export = null;

            Result result;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result == true)
                {
                    result = TryGetDataForExport(dbClient, from, to, out export);
                }
            }
            catch (Exception ex)
            {
                //This is done to keep the call stack intact
                ExceptionHandler.HandleException(ex);

                result = new FailedResult(ex);
            }
            finally
            {
                //Always return the client to the pool
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Attempts to retrieve all collections between 2 dates
        /// </summary>
        /// <param name="dbClient">The database client to use for the query</param>
        /// <param name="from">The earliers date of the interval</param>
        /// <param name="to">The latest date of the interval</param>
        /// <param name="export">The found collections</param>
        /// <returns>An instance of DataOKResult (with CountAffected equal to the number of collections found), 
        /// or an instance of FailedResult if an exception occurred.</returns>
        public static Result TryGetDataForExport(IDbClient dbClient, DateTime from, DateTime to, out List<CollectionEntity> export)
        {
            Result result = null;
            export = new List<CollectionEntity>();

            IDataReader collReader = null;
            try
            {
                using (IDbCommand idbCollReader = dbClient.GetCommand())
                {
                    idbCollReader.CommandType = CommandType.Text;
                    idbCollReader.CommandText = @"SELECT [RowGUID], [Period], [CollectionDateTime], [CollectedBy], [CollectedByName], [CollectionData] FROM [UsageData] WHERE CollectionDateTime >= @DateFrom and CollectionDateTime <= @DateTo ORDER BY CollectionDateTime";
                    idbCollReader.AddParameterWithValue("@DateFrom", from);
                    idbCollReader.AddParameterWithValue("@DateTo", to);
                    result = dbClient.TryExecuteReader(idbCollReader, out collReader, true);
                    if (result)
                    {
                        while (collReader.Read() == true)
                        {
							var rowGuid = collReader.GetGuid("RowGUID");
							var period = collReader.GetString("Period");
							var collectionDateTime = collReader.GetDateTime("CollectionDateTime");
							var collectedBy = collReader.GetGuid("CollectedBy");
                            string collectedByName = collReader.GetString("CollectedByName");
							var collectionData = collReader.GetBlob("CollectionData");

                            var coll = new CollectionEntity(rowGuid, period, collectionDateTime, collectedBy, collectionData);
                            coll.CollectedByName = collectedByName;

                            export.Add(coll);
                        }
                        result = new DataOKResult(export.Count);

                        collReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                //This is done to keep the call stack intact
                ExceptionHandler.HandleException(ex);

                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref collReader);
            }

            return result;
        }


        /// <summary>
        /// Attempts to insert a CollectionEntity
        /// </summary>
        /// <param name="dbClient">The database client to use for the insert</param>
        /// <param name="entity">The Entity to be inserted</param>
        /// <returns>An instance of DataOKResult (with CountAffected == 1) if the collection was inserted, an instance of DataOKResult 
        /// (with CountAffected == 0) if the collection was not inserted, or an instance of FailedResult if an exception occurred.</returns>
        public static Result TryInsert(IDbClient dbClient, CollectionEntity entity)
        {
            Result result;
            try
            {
                string newData;
                result = CollectionDataEntity.ToXml(entity.CollectionData, out newData);

                if (result.HasRecordsAffected)
                {
                    using (IDbCommand collInsert = dbClient.GetCommand())
                    {
                        collInsert.CommandType = CommandType.Text;
                        collInsert.CommandText = @"INSERT INTO UsageData(Period, CollectionData, RowGUID, CollectedBy) VALUES (@Period, @CollectionData, @RowGuid, @CollectedBy)";
                        collInsert.AddParameterWithValue("@Period", entity.Period);
                        collInsert.AddParameterWithValue("@CollectionData", Encoding.Unicode.GetBytes(newData));
                        collInsert.AddParameterWithValue("@RowGUID", entity.RowGuid);
                        collInsert.AddParameterWithValue("@CollectedBy", entity.CollectedBy);
                        result = dbClient.TryExecute(collInsert, true);
                    }
                }
            }
            catch (Exception ex)
            {
                //This is done to keep the call stack intact
                ExceptionHandler.HandleException(ex);

                result = new FailedResult(ex);
            }
            return result;
        }

    }
}
