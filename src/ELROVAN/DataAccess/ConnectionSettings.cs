/*
 * Describes how a database client reaches a datastore: server, database, credentials, database
 * type, protocol encryption and logging of SQL statements. The abstract base stores these in
 * virtual properties and chains its constructors into one that assigns them all. Cloning is left
 * to derived types through CloneInternal, which the explicit Clone forwards to. Validity and
 * equality are computed from the stored values, and equality compares passwords as plain text.
 */
using System;
using System.Security;
using GalvoMex;

namespace ELROVAN.DataAccess
{
    /// <summary>
    /// What a database client needs to connect to a datastore.
    /// </summary>
    public interface IConnectionSettings
    {
        string Server { get; }
        string DatabaseName { get; }
        string UserName { get; }
        SecureString Password { get; }
        DbType DatabaseType { get; }
        bool ProtocolEncryption { get; }
        bool UseWindowsAuthentication { get; }
        bool IsValid { get; }
        bool LogIndividualSQLStatements { get; }
        string LogLocation { get; }
        IConnectionSettings Clone();
        bool Equals(IConnectionSettings connectionSettings);
    }

    /// <summary>
    /// Base class of the connection settings; derived classes decide how they are cloned and validated.
    /// </summary>
    [Serializable]
    public abstract class ConnectionSettings : IConnectionSettings
    {
        #region constructors

        /// <summary>
        /// LogLocation starts empty rather than null; every other constructor ends up here.
        /// </summary>
        protected ConnectionSettings()
        {
            LogLocation = string.Empty;
        }

        /// <summary>
        /// Copy constructor: it reads every interface value, including the two log settings the
        /// seven-value constructor does not take. A null argument throws when its Server is read.
        /// </summary>
        protected ConnectionSettings(IConnectionSettings connectionSettings)
            : this(connectionSettings.Server, connectionSettings.DatabaseName, connectionSettings.UserName,
                   connectionSettings.Password, connectionSettings.DatabaseType, connectionSettings.ProtocolEncryption,
                   connectionSettings.UseWindowsAuthentication)
        {
            LogIndividualSQLStatements = connectionSettings.LogIndividualSQLStatements;
            LogLocation = connectionSettings.LogLocation;
        }

        /// <summary>
        /// Settings that log on with the Windows account of the process.
        /// </summary>
        protected ConnectionSettings(string server, string databaseName, DbType databaseType, bool protocolEncryption)
            : this(server, databaseName, null, null, databaseType, protocolEncryption, true)
        {
        }

        /// <summary>
        /// SQL login form: Windows authentication is off, so IsValid requires a user name.
        /// </summary>
        protected ConnectionSettings(string server, string databaseName, string userName, SecureString password,
            DbType databaseType, bool protocolEncryption)
            : this(server, databaseName, userName, password, databaseType, protocolEncryption, false)
        {
        }

        protected ConnectionSettings(string server, string databaseName, string userName, SecureString password,
            DbType databaseType, bool protocolEncryption, bool useWindowsAuthentication)
            : this()
        {
            Server = server;
            DatabaseName = databaseName;
            UserName = userName;
            Password = password;
            DatabaseType = databaseType;
            ProtocolEncryption = protocolEncryption;
            UseWindowsAuthentication = useWindowsAuthentication;
        }

        #endregion

        #region properties

        public virtual string Server { get; set; }
        public virtual string DatabaseName { get; set; }
        public virtual string UserName { get; set; }
        public virtual SecureString Password { get; set; }
        public virtual DbType DatabaseType { get; set; }
        public virtual bool ProtocolEncryption { get; set; }
        public virtual bool UseWindowsAuthentication { get; set; }

        /// <summary>
        /// True when the settings name a server, a database and, unless Windows authentication is used, a user.
        /// </summary>
        public virtual bool IsValid
        {
            // Example: with a server but no database, IsValid is false; with both and Windows
            // authentication off, an empty user name still makes it false.
            get { return Validate(true); }
        }

        /// <summary>
        /// Whether the client writes each SQL statement to <see cref="LogLocation"/>.
        /// </summary>
        public virtual bool LogIndividualSQLStatements { get; set; }

        public virtual string LogLocation { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// requireDatabaseName lets derived classes validate settings that name only a server,
        /// while IsValid always passes true. The password is never checked.
        /// </summary>
        protected bool Validate(bool requireDatabaseName)
        {
            if (string.IsNullOrEmpty(Server))
            {
                return false;
            }

            if (requireDatabaseName && string.IsNullOrEmpty(DatabaseName))
            {
                return false;
            }

            // With Windows authentication the user name is not needed.
            return UseWindowsAuthentication || !string.IsNullOrEmpty(UserName);
        }

        protected abstract IConnectionSettings CloneInternal();

        /// <summary>
        /// Explicit implementation: Clone is reached only through the interface, and derived
        /// classes supply the copy in CloneInternal.
        /// </summary>
        IConnectionSettings IConnectionSettings.Clone()
        {
            return CloneInternal();
        }

        /// <summary>
        /// Compares every connection value but LogIndividualSQLStatements and LogLocation, so
        /// settings that differ only in logging are equal. Strings are compared with ==, which is
        /// ordinal and case-sensitive, so a server or user name that differs only in case makes
        /// them unequal.
        /// </summary>
        public virtual bool Equals(IConnectionSettings connectionSettings)
        {
            return connectionSettings != null &&
                   Server == connectionSettings.Server &&
                   DatabaseName == connectionSettings.DatabaseName &&
                   UserName == connectionSettings.UserName &&
                   ToPlain(Password) == ToPlain(connectionSettings.Password) &&
                   DatabaseType == connectionSettings.DatabaseType &&
                   ProtocolEncryption == connectionSettings.ProtocolEncryption &&
                   UseWindowsAuthentication == connectionSettings.UseWindowsAuthentication;
        }

        /// <summary>
        /// Turns the password into a plain string for the comparison; null stays null, so two
        /// missing passwords are equal.
        /// </summary>
        private static string ToPlain(SecureString value)
        {
            return value == null ? null : value.ToNormalString();
        }

        #endregion
    }
}
