using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

internal class DbCreateTable : DbTableAction
{
    public DbCreateTable(string tableName, string sql)
        : base(tableName, sql)
    {
    }

    public override Core.Result TryExecute(IDbClient dbClient)
    {
        var result = base.TryExecute(dbClient);

        return
            result ?
                result :
                new Core.FailedResult
                (
                    string.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.ErrorCreatingTable, TableName, result.Error)
                );
    }
}
