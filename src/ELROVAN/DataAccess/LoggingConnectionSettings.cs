using System;
using System.Security;

namespace ELROVAN.DataAccess
{
    // This is a base class for connection settings that logging enabled.
    public abstract class LoggingConnectionSettings : ConnectionSettings
    {
        // this is a global static setting that will be shared across all connections
        // it enables post-mortem logging (so connection settings do not need to have this enabled before the connection is created)
        private static bool _LogIndividualSqlStatements;

        // this is a global singleton for the log file... there can only be one!
        private static string _LogLocation;

        #region constructors

        static LoggingConnectionSettings()
        {
            // Initialize SQL Logging
            _LogIndividualSqlStatements = false;
            _LogLocation = "";
            try
            {
                SetLogLocation(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Diagnostics.Process.GetCurrentProcess().ProcessName + "_DbClient.log"));
                DetermineEnabledLogging();
            }
            catch { }
        }

        #endregion

        // to log or not to log change to SQL statements of this type of connection?
        public override bool LogIndividualSQLStatements
        {
            get
            {
                return _LogIndividualSqlStatements;
            }
            set
            {
                _LogIndividualSqlStatements = value;
            }
        }

        // where are we logging these types of connections to?
        public override string LogLocation
        {
            get
            {
                return _LogLocation;
            }
            set
            {
                SetLogLocation(value);
            }
        }

        #region constructors

        protected LoggingConnectionSettings()
            : base()
        {
        }

        protected LoggingConnectionSettings(IConnectionSettings connectionSettings)
            : base(connectionSettings)
        {
        }

        protected LoggingConnectionSettings(string server, string databaseName, DbType databaseType, bool protocolEncryption)
            : base(server, databaseName, databaseType, protocolEncryption)
        {
        }

		[Obsolete("Use overload with SecureString instead.", true)]
        protected LoggingConnectionSettings(string server, string databaseName, string userName, string password,
            DbType databaseType, bool protocolEncryption)
        {
            throw new NotImplementedException();
        }

        protected LoggingConnectionSettings(string server, string databaseName, string userName, SecureString password,
            DbType databaseType, bool protocolEncryption)
            : base(server, databaseName, userName, password, databaseType, protocolEncryption)
        {
        }

        [Obsolete("Use overload with SecureString instead.", true)]
        protected LoggingConnectionSettings(string server, string databaseName, string userName, string password,
            DbType databaseType, bool protocolEncryption, bool useWindowsAuthentication)
        {
            throw new NotImplementedException();
        }

        protected LoggingConnectionSettings(string server, string databaseName, string userName, SecureString password,
            DbType databaseType, bool protocolEncryption, bool useWindowsAuthentication)
            : base(server, databaseName, userName, password, databaseType, protocolEncryption, useWindowsAuthentication)
        {
        }

        #endregion

		private static void DetermineEnabledLogging()
		{
		    try
		    {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ELROVAN Software\DataAccess", false))
                {
                    if (key != null)
                    {
                        _LogIndividualSqlStatements = (int)key.GetValue("LogIndividualSQLStatements", 0, Microsoft.Win32.RegistryValueOptions.None) == 1;
                    }
                }
		    }
		    catch {} // something bad happened reading the windows registry... chances are it just doesn't exist
		}
		
        private static void SetLogLocation(string location)
        {
            LoggingConnectionSettings._LogLocation = location;
        }
    }
}
