using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Runtime.InteropServices;
using System.Text;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;

namespace ELROVAN.AutomationManager.DataAccess.UI
{
    internal static class SqlInfoEnumerator
    {
        // ODBC constants
        const string SQL_DRIVER_STR = "DRIVER=SQL SERVER";
        const short SQL_SUCCESS = 0;
        const short SQL_HANDLE_ENV = 1;
        const short SQL_HANDLE_DBC = 2;
        const int SQL_ATTR_ODBC_VERSION = 200;
        const int SQL_OV_ODBC3 = 3;
        const short SQL_NEED_DATA = 99;
        const short DEFAULT_RESULT_SIZE = 1024;
        const string START_STR = "Database={";
        const string END_STR = "}";

        // ODBC functions
        [DllImport("odbc32.dll")]
        static extern short SQLAllocHandle(short handleType, IntPtr inputHandle, out IntPtr outputHandlePtr);

        [DllImport("odbc32.dll")]
        static extern short SQLSetEnvAttr(IntPtr environmentHandle, int attribute, IntPtr valuePtr, int stringLength);

        [DllImport("odbc32.dll")]
        static extern short SQLFreeHandle(short hType, IntPtr Handle);

        [DllImport("odbc32.dll", CharSet = CharSet.Ansi)]
        static extern short SQLBrowseConnect(IntPtr handleConnection, StringBuilder inConnection, short stringLength,
            StringBuilder outConnection, short bufferLength, out short stringLength2Ptr);

        #region EnumerateSqlServers ##############################################################################

        /// <summary>
        /// Enumerates and returns a list of available SQL Servers
        /// </summary>
        /// <returns>returns a list of available SQL Servers from all the network nodes</returns>
        public static List<string> EnumerateSqlServers()
        {
            var itemsResult = new List<string>();

            try
            {
                DataTable sourceTable = SqlDataSourceEnumerator.Instance.GetDataSources();
                if (sourceTable != null)
                {
                    foreach (DataRow row in sourceTable.Rows)
                    {
                        string serverName = row["ServerName"].ToString();
                        string instanceName = row["InstanceName"].ToString();
                        string itemText = !string.IsNullOrEmpty(instanceName)
                            ? string.Format("{0}\\{1}", serverName, instanceName)
                            : serverName;

                        itemsResult.Add(itemText);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return itemsResult;
        }

        #endregion EnumerateSqlServers

        #region TryEnumerateSqlServersDatabases ####################################

        /// <summary>
        /// Enumerates and returns a collection of available Databases against a SQL Server
        /// </summary>
        /// <param name="connectionSettings">Connection settings to be used for connecting to a database</param>
        /// <param name="databaseNames">collection of available SQL Servers. If none exist, it returns an empty list.</param>
        /// <returns>True if none occurred. False if some internal error occurred during execution.</returns>
        public static Result TryEnumerateSqlServersDatabases(ConnectionSettings connectionSettings, out List<String> databaseNames)
        {
            databaseNames = null;

            Result result;
            IDbClient dbClient = null;

            try
            {
                var conSetting = connectionSettings;
                var databaseName = conSetting.DatabaseName;
                conSetting.DatabaseName = string.Empty;

                try
                {
                    result = DatabaseClientFactory.TryConnectDbClient(conSetting, out dbClient);
                }
                finally
                {
                    conSetting.DatabaseName = databaseName;
                }

                if (result)
                {
                    result = TryEnumerateSqlServersDatabases(dbClient, out databaseNames);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                if (dbClient != null)
                {
                    dbClient.Disconnect();
                    dbClient.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Enumerates and returns a collection of available Databases against a SQL Server
        /// </summary>
        /// <param name="dbClient">Database client wrapper</param>
        /// <param name="databaseNames">collection of available SQL Servers. If none exist, it returns an empty list.</param>
        /// <returns>True if none occurred. False if some internal error occurred during execution.</returns>
        public static Result TryEnumerateSqlServersDatabases(IDbClient dbClient, out List<String> databaseNames)
        {
            databaseNames = null;

            Result result;

            try
            {
                result = dbClient.TryGetDatabaseNames(out databaseNames);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        #endregion TryEnumerateSqlServersDatabases
    }
}
