/*
 * Builds the SQL select expression that prefixes "Exclusive_" to MAX of a column and names the
 * result Boundary. The string concatenation syntax differs by database type. The overloads resolve
 * the database type from an IDbClient and default the column to "Name".
 */
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.Licensing.Helper
{
    public static class LicenseHelper
    {
        public static string DefaultLicBoundaryField
        {
            get { return "Name"; }
        }

        public static string GetLicBoundaryString(IDbClient dbClient)
        {
            return GetLicBoundaryString(dbClient, DefaultLicBoundaryField);
        }

        public static string GetLicBoundaryString(IDbClient dbClient, string field)
        {
            return GetLicBoundaryString(dbClient.Type, field);
        }

        /// <summary>
        /// The field name is inserted into the SQL text verbatim. For example, field "Name" on
        /// Oracle gives 'Exclusive_' || MAX(Name) AS Boundary.
        /// </summary>
        public static string GetLicBoundaryString(DbType databaseType, string field)
        {
            string retVal = string.Empty;
            try
            {
                switch (databaseType)
                {
                    // Oracle joins strings with the || operator.
                    case DbType.ORACLE:
                        retVal = "'Exclusive_' || MAX(" + field + ") AS Boundary";
                        break;
                    // DB2 and MySQL use the CONCAT function instead of an operator.
                    case DbType.DB2:
                        retVal = "CONCAT('Exclusive_', MAX(" + field + ")) AS Boundary";
                        break;
                    case DbType.MYSQL:
                        retVal = "CONCAT('Exclusive_', MAX(" + field + ")) AS Boundary";
                        break;
                    // The N prefix makes the literal a Unicode string for SQL Server Compact.
                    case DbType.MSSQLCE:
                        retVal = "N'Exclusive_' + MAX(" + field + ") AS Boundary";
                        break;
                    // All other types use + concatenation, as SQL Server does.
                    default:
                        retVal = "'Exclusive_' + MAX(" + field + ") AS Boundary";
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // After an exception the method returns the empty string it started with.
                ExceptionHandler.HandleException(ex);
            }
            return retVal;
        }
    }
}
