using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.Entities.Trusts;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess;

namespace ELROVAN.AutomationManager.DataAccess.Trusts
{
    public static class TrustDataAccess
    {
        #region TryLoad ####################

        /// <summary>
        /// Atempts to load the Trusts from the database and populate the TrustEntity
        /// </summary>
        /// <param name="listOfEntities">A list of TrustEntities</param>
        /// <returns>True if the task completges without any error. False if an error occurs.</returns>
        public static Result TryLoad(out List<TrustEntity> listOfEntities)
        {
            listOfEntities = null;

            Result result;
            IDbClient dbClient = null;

            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryLoad(dbClient, out listOfEntities);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Attempts to load the Trusts from the database and populate the TrustEntity
        /// </summary>
        /// <param name="dbClient">Database client</param>
        /// <param name="listOfEntities">A list of TrustEntities</param>
        /// <returns>True if the task completges without any error. False if an error occurs.</returns>
        public static Result TryLoad(IDbClient dbClient, out List<TrustEntity> listOfEntities)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException("dbClient");
            }

            listOfEntities = null;

            Result result;
            IDataReader dr = null;

            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandText = "SELECT TrustId, SiteId, SiteTypeId, RelatedSiteId, RelatedSiteTypeId, IsActive FROM tblTrusts";

                    result = dbClient.TryExecuteReader(cmd, out dr, true);

                    if (result)
                    {
                        listOfEntities = new List<TrustEntity>();

                        while (dr.Read())
                        {
                            TrustEntity ent;
                            ent = new TrustEntity(dr.GetGuid("TrustId", Guid.Empty),
                                dr.GetGuid("SiteId", Guid.Empty),
                                dr.GetIntAsEnum<TrustType>("SiteTypeId",
                                    TrustType.Agent),
                                dr.GetGuid("RelatedSiteId", Guid.Empty),
                                dr.GetIntAsEnum<TrustType>("RelatedSiteTypeId", TrustType.Agent),
                                dr.GetBoolean("IsActive"));

                            listOfEntities.Add(ent);
                        }

                        dr.Close();

                        result = new DataOKResult(listOfEntities.Count);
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
                dbClient.CloseReader(ref dr);
            }

            return result;
        }

        #endregion TryLoad

        #region TryGetTrustsRecordCount #######################################################

        /// <summary>
        /// Atempts to count the number of Trust records in the database
        /// </summary>
        /// <param name="trustsRecordCount">Total number of Trusts</param>
        /// <returns>True if the task completges without any error. False if an error occurs.</returns>
        public static Result TryGetTrustsRecordCount(out int trustsRecordCount)
        {
            trustsRecordCount = 0;

            Result result;
            IDbClient dbClient = null;

            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryGetTrustsRecordCount(dbClient, out trustsRecordCount);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Attempts to count the number of Trust records in the database
        /// </summary>
        /// <param name="dbClient">Database client</param>
        /// <param name="trustsRecordCount">Total number of Trusts</param>
        /// <returns>True if the task completges without any error. False if an error occurs.</returns>
        public static Result TryGetTrustsRecordCount(IDbClient dbClient, out int trustsRecordCount)
        {
            Result result;
            IDataReader dr = null;

            trustsRecordCount = 0;

            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandText = DataAccess.Common.StoreProcedures.TRUSTS_RECORD_COUNT;

                    result = dbClient.TryExecuteReader(cmd, out dr, true);

                    if (result)
                    {
                        if (dr.Read())
                        {
                            trustsRecordCount = dr.GetInt(DataAccess.Common.StoreProcedureParameters.TRUST_RECORD_COUNT);
                        }

                        dr.Close();

                        result = new DataOKResult(trustsRecordCount);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dr);
            }

            return result;
        }

        #endregion TryGetTrustsRecordCount
    }
}
