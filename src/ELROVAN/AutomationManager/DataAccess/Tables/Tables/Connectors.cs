/*
 * Defines the tblConnectors table, keyed by a GuidConnector string, with one MySQL-only type
 * change at revision 39, and sets up its default trigger through the Settings table.
 */
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    [DbTable("tblConnectors")]
    class Connectors : DbTableBase
    {
        protected override DbCreateTable CreateTableSql
        {
            get { return new DbCreateTable(TableName, "GuidConnector nvarchar(40) primary key"); }
        }

        protected override IEnumerable<DbTableRevision> GetTableRevisions
        {
            get
            {
                return new List<DbTableRevision>()
                {
                    new DbChangeTable(39, TableName, "datetime2", ELROVAN.DataAccess.DbType.MYSQL),
                };
            }
        }

        /// <summary>
        /// Passes the client and the CONNECTORCHANGEDGUID setting type to
        /// Settings.TryCreateTriggerIfNotExists and returns that Result unchanged. The
        /// currentDbLevel argument is not used here.
        /// </summary>
        protected override Result TrySetDefaults(IDbClient dbClient, int currentDbLevel)
        {
            return Settings.TryCreateTriggerIfNotExists(dbClient, SettingType.CONNECTORCHANGEDGUID);
        }
    }
}
