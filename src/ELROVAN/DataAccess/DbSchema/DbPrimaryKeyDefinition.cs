/*
 * Holds a named primary key with its column names and a clustered flag. The constructor copies the
 * params array into a new list, so later changes to the caller's array are not seen.
 */
using System.Collections.Generic;

namespace ELROVAN.DataAccess.DbSchema
{

    public partial class DbPrimaryKeyDefinition
    {
        public string Name { get; private set; }
        public IEnumerable<string> ColumnNames { get; private set; }

        public bool IsClustered { get; private set; }

        public DbPrimaryKeyDefinition(string name, bool isClustered = false, params string[] columnNames)
        {
            Name = name;
            ColumnNames = new List<string>(columnNames);
            IsClustered = isClustered;
        }
    }
}
