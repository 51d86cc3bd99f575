using System;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using System.Security;

namespace ELROVAN
{
    namespace DataAccess
    {
        /// <summary>
        /// Convenience class for interacting with an SQL-driven datastore.
        /// </summary>
        /// <remarks>
        /// DatastoreAccess uses the Singleton pattern to allow centralized connection to the datastore and management
        /// of connections to the datastore.  aka- No one should be spraying additional connections all over the damn place because 
        /// it fubars the behaviour of our connection retry logic and causes us to run out of connections.
        /// </remarks>
        public static class Datastore
        {
            #region class variables

            /// <summary>
            /// Contains the active connection settings of the currently selected forwarding agent.
            /// </summary>
            private static IConnectionSettings _ConnectionSettings; // = null

            /// <summary>
            /// The DbClientPool that manages access to our datastore.
            /// </summary>
            private static DbClientPool _ClientPool; // = null

            #endregion

            #region constructors

            static Datastore()
            {
                ELROVANDiagnostics.AddCategoryAssociation(typeof(Datastore), "ELROVAN.DataAccess.Datastore");
            }

            #endregion

            #region public properties

            /// <summary>
            /// Status of the Datastore Singleton.
            /// </summary>
            public static bool Initialized
            {
                get
                {
                    return _ClientPool != null;
                }
            }

            /// <summary>
            /// Status of the Datastore Singleton.
            /// </summary>
            public static bool IsConnected
            {
                get
                {
                    bool isConnected = false;

                    if (Initialized)
                    {
                        isConnected = ClientPool.TryConnect(false);
                    }

                    return isConnected;
                }
            }

            /// <summary>
            /// Returns a pool connection to the datastore.
            /// </summary>
            public static DbClientPool ClientPool
            {
                get
                {
                    if (!Initialized)
                    {
                        throw new Exception("Datastore connection object is not yet initialized!");
                    }

                    return _ClientPool;
                }
            }

            #endregion

            #region class functions

            /// <summary>
            /// Used for creating/initializing the singleton instance.
            /// </summary>
            public static bool Initialize(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider)
            {
                bool initialized = false;

                try
                {
                    if (connectionSettings != null)
                    {
                        _ConnectionSettings = connectionSettings;

                        if (_ClientPool != null)
                        {
                            _ClientPool.Dispose();
                            _ClientPool = null;
                        }

                        // Create a new database connection pool.
                        _ClientPool = new DbClientPool(connectionSettings, tableNameProvider);

                        initialized = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }

                return initialized;
            }

            public static IConnectionSettings ConnectionSettings
            {
                get
                {
                    IConnectionSettings connectionSettings = null;

                    if (_ConnectionSettings != null)
                    {
                        connectionSettings = _ConnectionSettings.Clone();
                    }

                    return connectionSettings;
                }
            }

            /// <remarks>
            /// We keep the signature the same, but allow the caller to specify how much of the data chars 
            /// escaped will go in.
            /// </remarks>
			[Obsolete("Use DbClient.PrepareSQL instead!")]
            public static string PrepareSQL(string data)
            {
                return PrepareSQL(data, 0);
            }

			[Obsolete("Use DbClient.PrepareSQL instead!")]
            public static string PrepareSQL(string data, int length)
            {
                if (!Initialized)
                {
                    throw new Exception("Datastore connection object is not yet initialized!");
                }

                string fixedData = data;

                if (!string.IsNullOrEmpty(data))
                {
                    // Get rid of NULL chars since Replace doesn't seem to be able to find the NULL char.
                    data = data.Replace('\0', ' ');
                    fixedData = data;

                    if (length > 0 && data.Length > length)
                    {
                        fixedData = data.Substring(0, length);
                    }
                }

                if (ConnectionSettings.DatabaseType == DbType.ORACLE)
                {
                    if (String.IsNullOrEmpty(fixedData))
                    {
                        fixedData = " ";
                    }
                }

                return fixedData;
            }

            #endregion
        }
    }
}
