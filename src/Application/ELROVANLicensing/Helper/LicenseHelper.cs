using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using it = ELROVANLicensing.Resources._5;

namespace ELROVAN.Licensing.Helper
{
    public static class LicenseHelper
    {
        public static string DefaultLicBoundaryField
        {
            get { return it.aoj(41071); }
        }

        public static string GetLicBoundaryString(IDbClient dbClient)
        {
            return GetLicBoundaryString(dbClient, DefaultLicBoundaryField);
        }

        public static string GetLicBoundaryString(IDbClient dbClient, string field)
        {
            return GetLicBoundaryString(dbClient.Type, field);
        }

        public static string GetLicBoundaryString(DbType databaseType, string field)
        {
            string retVal = string.Empty;
            try
            {
                switch (databaseType)
                {
                    case DbType.ORACLE:
                        retVal = it.aoj(110964) + field + it.aoj(110973);
                        break;
                    case DbType.DB2:
                        retVal = it.aoj(110994) + field + it.aoj(111004);
                        break;
                    case DbType.MYSQL:
                        retVal = it.aoj(111026) + field + it.aoj(111035);
                        break;
                    case DbType.MSSQLCE:
                        retVal = it.aoj(111067) + field + it.aoj(111085);
                        break;
                    default:
                        retVal = it.aoj(110606) + field + it.aoj(111085);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return retVal;
        }
    }
}
