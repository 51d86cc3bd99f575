/*
 * Describes the tblLogins table: an integer LoginID key, a Login name with its own index, and a
 * Password column. The revisions pass a MySQL-only WindowsAccountType definition at 39 and add
 * Username at 49. At 60 they widen Login with one statement per database type, each quoted the way
 * its dialect quotes identifiers: double quotes for DB2, backticks for MySQL, brackets for MSSQL,
 * and bare for Oracle. At 61 they change the WindowsAccountType default to Wisdom and redefine
 * Username. After the base defaults run, TrySetDefaults also sets the account type of login 1 when
 * the database is below level 61.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    using AutomationManager.Entities.Security;
    using GalvoMex;
    using ELROVAN.DataAccess;
    using ELROVAN.DataAccess.DbClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using AutomationManager.DataAccess.Tables.Tables.Actions;
    using DbType = ELROVAN.DataAccess.DbType;

    [DbTable("tblLogins")]
    internal class Logins : DbTableBase
    {
        /// <inheritdoc/>
        protected override DbCreateTable CreateTableSql =>
            new DbCreateTable(
                TableName,
                "`LoginID` int(11) NOT NULL," +
                "`Login` nvarchar(256) NOT NULL," +
                "`Password` nvarchar(256) NOT NULL," +
                "CONSTRAINT `PK_Logins` PRIMARY KEY (`LoginID`)");

        /// <inheritdoc/>
        protected override IEnumerable<DbCreateTableIndex> GetTableIndexesSql => new List<DbCreateTableIndex>
        {
            new DbCreateTableIndex(TableName, "IDX_Logins_Login", "`Login`"),
        };

        /// <inheritdoc/>
        protected override IEnumerable<DbTableRevision> GetTableRevisions => new List<DbTableRevision>
        {
            new DbCreateTableIndex(24, TableName, "IDX_Logins_Login", "`Login`"),
            new DbChangeTable(
                39, 
                TableName, 
                "`WindowsAccountType` int DEFAULT '0'", 
                DbType.MYSQL),
            new DbAddTableColumn(
                49, 
                TableName,
                "Username", 
                "`Username` nvarchar(256) NOT NULL DEFAULT ''"),
            new DbChangeTable(
                60, 
                TableName, 
                "alter table \"" + TableName + "\"\r\n    modify (Login VARCHAR(256))", 
                DbType.DB2),
            new DbChangeTable(
                60,
                TableName, 
                "alter table `" + TableName + "` modify Login VARCHAR(256) NOT NULL",
                DbType.MYSQL),
            new DbChangeTable(
                60,
                TableName, 
                "alter table [" + TableName + "] alter column Login nvarchar(256) NOT NULL", 
                DbType.MSSQL),
            new DbChangeTable(
                60,
                TableName, 
                "alter table " + TableName + " modify Login nvarchar2(256) NOT NULL",
                DbType.ORACLE),
            new DbChangeTable(61,
                TableName,
                $"`WindowsAccountType` int DEFAULT {(int)WindowsAccountType.Wisdom}"),
            new DbChangeTable(
                61,
                TableName,
                "`Username` nvarchar(256) NOT NULL DEFAULT ''")
        };
        /// <inheritdoc/>
        protected override Result TrySetDefaults(IDbClient dbClient, int currentDbLevel)
        {
            // Base defaults run first; the login update below depends on their success.
            var result = base.TrySetDefaults(dbClient, currentDbLevel);

            // If the base step failed, its failed result is returned as is and the login update is
            // skipped.
            if (result.IsOk)
            {
                result = TrySetLoginDetailsDefaults(dbClient, currentDbLevel);
            }

            return result;
        }

        /// <summary>
        /// Returns OKResult without touching the database unless currentDbLevel is below 61; any
        /// exception becomes a FailedResult rather than escaping to the caller.
        /// </summary>
        private static Result TrySetLoginDetailsDefaults(IDbClient dbClient, int currentDbLevel)
        {
            Result result;

            try
            {
                // The using block disposes the command even when TryExecute throws.
                using (var cmd = dbClient.GetCommand())
                {
                    // Stays OK when the level check below is false, so a database at level 61 or
                    // later gets no update.
                    result = Result.OKResult;

                    // Level 61 is the revision whose WindowsAccountType default is Wisdom. For
                    // example, a database at level 60 runs the update, and one at level 61 does
                    // not.
                    if (currentDbLevel < 61)
                    {
                        cmd.AddParameterWithValue("loginId", 1);
                        cmd.CommandType = CommandType.Text;

                        // Updates only the row whose LoginID is 1, the value bound to loginId
                        // above. The table name is written literally here, not taken from
                        // TableName.
                        cmd.CommandText = "update tblLogins set WindowsAccountType = @loginType where LoginID = @loginId";

                        // The enum value itself is bound, whereas revision 61 casts it to int
                        // before writing it into the column default.
                        cmd.AddParameterWithValue("loginType", WindowsAccountType.Wisdom);

                        result = dbClient.TryExecute(cmd, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is wrapped so callers still get a Result, and it is then passed on
                // to the shared handler.
                result = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
    }

}
