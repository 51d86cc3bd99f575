/*
 * Maps a DbType to its vendor-specific syntax helper and passes the given server-info provider to
 * each helper.
 */
using System;
using ELROVAN.DataAccess.DbClient.Vendors;

namespace ELROVAN.DataAccess
{
    internal static class SqlSyntaxHelperFactory
    {
        public static ISqlSyntaxHelper Create(DbType vendor, IDbServerInfoProvider dbServerInfoProvider)
        {
            switch (vendor)
            {
                case DbType.MSSQL:
                    return new MsSqlSyntaxHelper(dbServerInfoProvider);
                case DbType.MYSQL:
                    return new MySqlSyntaxHelper(dbServerInfoProvider);
                case DbType.DB2:
                    return new DB2SyntaxHelper(dbServerInfoProvider);
                case DbType.ORACLE:
                    return new OracleSyntaxHelper(dbServerInfoProvider);
                case DbType.MSSQLCE:
                    return new MsSqlCeSyntaxHelper(dbServerInfoProvider);
                case DbType.MSSQLAZURE:
                    return new MsSqlAzureSyntaxHelper(dbServerInfoProvider);
            }

            // Any DbType value without a case, including an integer cast to DbType, reaches this
            // exception instead of getting a default helper.
            throw new NotImplementedException(string.Format("Unknown database type '{0}'.", vendor));
        }
    }
}
