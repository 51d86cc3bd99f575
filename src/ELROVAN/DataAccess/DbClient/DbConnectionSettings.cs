/*
 * Supplies the connection settings type and the progress record used while creating databases.
 * DbConnectionSettings passes every constructor to ConnectionSettings, and its cloning returns a
 * new DbConnectionSettings built with the copy constructor. DbProgessInfo holds one step's
 * localizable description, an identifier fixed at construction, and a Result filled in once the
 * step finishes.
 */
using System;
using System.Security;

namespace ELROVAN.DataAccess.DbClient
{
    internal class DbConnectionSettings : ConnectionSettings
    {
        #region ===[ Public Construstors ]===

        /// <summary>
        /// Copy constructor. CloneInternal relies on it, and the Azure creator uses it to derive
        /// settings that differ only in DatabaseName.
        /// </summary>
        public DbConnectionSettings(IConnectionSettings connectionSettings)
            :base(connectionSettings)
        {
        }

        public DbConnectionSettings(String server, String databaseName,
            String userName, SecureString password, DbType databaseType, Boolean protocolEncryption)
            :base(server, databaseName, userName, password, databaseType, protocolEncryption)
        {
        }

        public DbConnectionSettings(String server, String databaseName,
            DbType databaseType, Boolean protocolEncryption)
            :base(server, databaseName, databaseType, protocolEncryption)
        {
        }

        public DbConnectionSettings(String server, String databaseName,
            String userName, SecureString password, DbType databaseType, Boolean protocolEncryption, Boolean useWindowsAuthentication)
            : base(server, databaseName, userName, password, databaseType, protocolEncryption, useWindowsAuthentication)
        {
        }

        #endregion ===[ Public Construstors ]===

        #region ===[ Protected Methods ]===

        protected override IConnectionSettings CloneInternal()
        {
            return new DbConnectionSettings(this);
        }

        #endregion ===[ Protected Methods ]===
    }

    public class DbProgessInfo : IProgressInfo
    {
        public Guid ID { get; private set; }

        [System.ComponentModel.Localizable(true)]
        public String Description { get; set; }

        public GalvoMex.Result Result { get; set; }

        public DbProgessInfo([System.ComponentModel.Localizable(true)] String description)
        {
            // Each instance gets a new Guid, so both reports of one step share an ID while
            // separate steps get different ones.
            ID = Guid.NewGuid();
            Description = description;
        }
    }
}
