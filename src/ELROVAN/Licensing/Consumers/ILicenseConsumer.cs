using System.Collections.Generic;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.Licensing.Consumers
{
    /// <summary>
    /// Something that uses up licenses (agents, servers, people...).
    /// </summary>
    public interface ILicenseConsumer
    {
        LicenseConsumerElementList ConsumerElementList { get; }

        /// <summary>
        /// Counts the consumers of each element in the data store.
        /// </summary>
        Result TryRefreshUsedCount(IDbClient dbClient);

        /// <summary>
        /// Returns one SELECT per weight step; a consumer appears in as many of them as its weight holds steps.
        /// </summary>
        List<string> GetBoundarySQLStatements(IDbClient dbClient, float minWeight, float stepSize);
    }
}
