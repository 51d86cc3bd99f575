using System.Collections.Generic;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Lists the tables of a datastore by their proper names.
    /// </summary>
    public interface ITableNameProvider
    {
        List<string> TableNames { get; }
    }
}
