/*
 * Builds a DB2 statement that deletes at most a given number of rows. It deletes from a fullselect
 * of the table, which is filtered by an optional WHERE clause and capped with FETCH FIRST.
 */
using System;
using System.Text;
using GalvoMex;

namespace ELROVAN.DataAccess.DbClient.Vendors
{
    internal partial class DB2SyntaxHelper
    {
        /// <summary>
        /// DB2 deletes from a fullselect limited with FETCH FIRST.
        /// </summary>
        public override string TopDelete(int top, string from, string[] primaryKeyColumnNames, string where = null)
        {
            string strSql = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(string.Format("DELETE FROM (SELECT * FROM {0}", from));

                if (!string.IsNullOrEmpty(where))
                    sb.Append(string.Format(" WHERE {0}", where));

                // For example, top 10, from T and where X = 1 give DELETE FROM (SELECT * FROM T
                // WHERE X = 1 FETCH FIRST 10 ROWS ONLY).
                sb.Append(string.Format(" FETCH FIRST {0} ROWS ONLY)", top));

                strSql = sb.ToString();
            }
            catch (Exception ex)
            {
                // Any exception is passed to the handler, and the method then returns the empty
                // string it started with.
                ExceptionHandler.HandleException(ex);
            }

            return strSql;
        }
    }
}
