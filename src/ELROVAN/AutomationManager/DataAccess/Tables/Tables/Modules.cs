/*
 * Describes the tblModules table: module metadata keyed by ModuleID. Text widths come from the
 * Constants name lengths, and LastSaved is kept as text, not as a datetime. The revisions add
 * Description at 9, LoginId at 46, Author and USRP at 59, and TagsJson at 60, each with the same
 * definition the create statement uses. Revision 39 applies to MySQL only. Its text begins with a
 * comma and is handed to DbChangeTable as a fragment, unlike the full statements tblLogins uses at
 * 60.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    using AutomationManager.DataAccess.Tables.Tables.Actions;
    using AutomationManager.Entities;
    using System.Collections.Generic;

    /// <summary>
    /// Author, USRP and TagsJson default to the text '0', not to an empty string. LoginId defaults
    /// to 0 here, whereas tblModuleTasks defaults it to Login.SystemLoginId.
    /// </summary>
    [DbTable("tblModules")]
    internal class Modules : DbTableBase
    {
        /// <inheritdoc/>
        protected override DbCreateTable CreateTableSql =>
            new DbCreateTable(
                TableName,
                "`ModuleID` varchar(36) NOT NULL," +
                "`LoginId` int(11) NOT NULL Default 0," +
                $"`Name` nvarchar({Constants.MaxNameLenght}) NOT NULL," +
                $"`Type` nvarchar({Constants.MaxLongNameLenght}) NOT NULL default ''," +
                $"`Version` nvarchar({Constants.MaxShortNameLenght}) NOT NULL default ''," +
                $"`LastSaved` nvarchar({Constants.MaxShortNameLenght}) NOT NULL," +
                $"`LastSavedBy` nvarchar({Constants.MaxShortNameLenght}) NOT NULL," +
                $"`Description` nvarchar({Constants.MaxLongNameLenght}) NOT NULL Default ''," +
                $"`FileName` nvarchar({Constants.MaxLongNameLenght}) NOT NULL," +
                "`CreatedAt` datetime NOT NULL Default '0001-01-01 00:00:00'," +
                "`ExecutionServerID` int(11) NOT NULL DEFAULT '1'," +
                $" `Author` nvarchar(128) NOT NULL DEFAULT '0'," +
                $" `USRP` nvarchar(128) NOT NULL DEFAULT '0'," +
                $" `TagsJson` nvarchar(1024) NOT NULL DEFAULT '0'," +
                "`CreatedBy` int NOT NULL default 1," +
                "CONSTRAINT `PK_Modules` PRIMARY KEY (`ModuleID`)");

        /// <inheritdoc/>
        protected override IEnumerable<DbTableRevision> GetTableRevisions =>
            new List<DbTableRevision>
            {
                new DbAddTableColumn(
                    9, 
                    TableName, 
                    "Description",
                    $"`Description` nvarchar({Constants.MaxLongNameLenght}) NOT NULL default ''"),
                new DbChangeTable(
                    39, 
                    TableName, 
                    $", ALTER COLUMN Type SET DATA TYPE nvarchar({Constants.MaxLongNameLenght})",
                    ELROVAN.DataAccess.DbType.MYSQL),
                new DbAddTableColumn(
                    46,
                    TableName, 
                    "LoginId", 
                    "`LoginId` int(11) NOT NULL Default 0"),
                new DbAddTableColumn(
                    59,
                    TableName, 
                    "Author", 
                    $" `Author` nvarchar(128) NOT NULL DEFAULT '0'"),
                new DbAddTableColumn(
                    59, 
                    TableName,
                    "USRP", 
                    $" `USRP` nvarchar(128) NOT NULL DEFAULT '0'"),
                 new DbAddTableColumn(
                    60,
                    TableName,
                    "TagsJson",
                    $" `TagsJson` nvarchar(1024) NOT NULL DEFAULT '0'")
            };
    }
}
