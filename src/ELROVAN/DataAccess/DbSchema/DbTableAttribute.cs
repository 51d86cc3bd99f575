/*
 * Abstract attribute that carries the name of the database table a class maps to.
 */
using GalvoMex.Reflection;

namespace ELROVAN.DataAccess.DbSchema
{
    public abstract class DbTableAttribute : ELROVANAttribute
    {
        public string TableName { get; private set; }
        public DbTableAttribute(string tableName)
        {
            this.TableName = tableName;
        }
    }
}
