/*
 * Reads the integer dblevel value from the dbinfo table and reports it through a Result. The
 * parameterless overload borrows a client from ClientPool, hands it to the client overload, and
 * gives it back in its finally block. Exceptions are passed to ExceptionHandler and returned as a
 * FailedResult, and dbLevel starts at 0.
 */
using System;
using System.Data;
using System.Linq;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.DataAccess.Common
{
    public static class DbLevelDataAccess
    {
        public static Result TryGetCurrentDbLevel(out int dbLevel)
        {
            Result elrovan;
            IDbClient client = null;
            dbLevel = 0;

            try
            {
                elrovan = ClientPool.TryGetClient(out client);
                // The Result is tested as a condition, so the query runs only when a client was
                // obtained.
                if (elrovan) elrovan = TryGetCurrentDbLevel(client, out dbLevel);
            }
            catch (Exception ex)
            {
                elrovan = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs even when the query throws, so the borrowed client always goes back to the
                // pool.
                ClientPool.ReturnClient(ref client);
            }

            return elrovan;
        }

        public static Result TryGetCurrentDbLevel(IDbClient dbClient, out int dbLevel)
        {
            Result elrovan;
            IDataReader reader = null;
            dbLevel = 0;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandText = "SELECT dblevel from dbinfo";
                    elrovan = dbClient.TryExecuteReader(cmd, out reader, true);
                    if (elrovan)
                    {
                        // Only the first row is read. An empty table gives a NoData result and
                        // leaves dbLevel at 0.
                        if (reader.Read())
                        {
                            dbLevel = reader.GetInt("dblevel", 0);
                            elrovan = new DataOKResult();
                        }
                        else elrovan = new DataOKResult(DataOKResult.Types.NoData);

                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                elrovan = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs in finally so the reader is also closed when an exception is thrown after
                // it was opened.
                dbClient.CloseReader(ref reader);
            }

            return elrovan;
        }
    }
}
