/*
 * Defines the tblModuleTasks table. The column defaults and sizes come from shared values:
 * ModuleTaskID defaults to Constants.ServerLoginGUID, LoginId to Login.SystemLoginId, and the text
 * columns take their length from Constants.MaxLongNameLenght. These values are interpolated each
 * time the property is read, so changing them alters the create statement. No revisions are
 * declared.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables
{
    using AutomationManager.DataAccess.Tables.Tables.Actions;
    using AutomationManager.Entities;

    [DbTable("tblModuleTasks")]
    internal class ModuleTasks : DbTableBase
    {
        /// <inheritdoc/>
        protected override DbCreateTable CreateTableSql =>
            new DbCreateTable(
                TableName,
                $"`ModuleTaskID` varchar(36) NOT NULL Default '{Constants.ServerLoginGUID}'," +
                $"LoginId int NOT NULL Default {Login.SystemLoginId}," +
                "`ModuleID` varchar(36) NULL DEFAULT NULL," +
                $"`Description` nvarchar({Constants.MaxLongNameLenght}) NOT NULL," +
                $"`File` nvarchar({Constants.MaxLongNameLenght}) NOT NULL," +
                $"`Parameters` nvarchar({Constants.MaxLongNameLenght}) NOT NULL," +
                "`StopOnError` smallint NOT NULL," +
                "CONSTRAINT `PK_ModuleTasks` PRIMARY KEY(`ModuleTaskID`)");
    }
}
