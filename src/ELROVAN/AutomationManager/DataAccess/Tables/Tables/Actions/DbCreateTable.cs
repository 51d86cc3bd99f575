/*
 * Turns a table definition into a CREATE TABLE statement, runs it through the base action, and
 * rewraps any failure with a message naming the table.
 */
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions;

internal class DbCreateTable : DbTableAction
{
    public DbCreateTable(string tableName, string sql)
        : base(tableName, CreateTableStatement(tableName, sql))
    {
    }

    /// <summary>
    /// The table definitions give either the whole CREATE TABLE statement or only its column list, with or
    /// without the parentheses.
    /// </summary>
    private static string CreateTableStatement(string tableName, string sql)
    {
        // Text already starting with CREATE, ignoring case and leading whitespace, is used as is.
        if (System.Text.RegularExpressions.Regex.IsMatch(sql, @"^\s*CREATE\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
            return sql;
        }
        string columns = System.Text.RegularExpressions.Regex.Replace(sql, @"/\*.*?\*/", string.Empty, System.Text.RegularExpressions.RegexOptions.Singleline).Trim();
        return string.Format(columns.StartsWith("(") ? "CREATE TABLE {0} {1}" : "CREATE TABLE {0} ({1})", tableName, columns);
    }

    public override Core.Result TryExecute(IDbClient dbClient)
    {
        var result = base.TryExecute(dbClient);

        // A successful result is returned unchanged; a failed one keeps its error inside the new
        // message.
        return
            result ?
                result :
                new Core.FailedResult
                (
                    string.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.ErrorCreatingTable, TableName, result.Error)
                );
    }
}
