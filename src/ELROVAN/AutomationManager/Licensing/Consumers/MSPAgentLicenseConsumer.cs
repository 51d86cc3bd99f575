/*
 * Reports license usage for the MSP agent offering, which tracks two ConsumerType values, 1 and 7,
 * each at weight 0.5. TryRefreshUsedCount counts agents per type through the Agent, Catalog,
 * Product, Edition and ConsumerType join, stores each count on its element, and stops at the first
 * failed query. GetBoundarySQLStatements produces one agent-listing query per weight step, and
 * fills its IN filter from the types the element list gives for that weight. Types 1 and 7 also
 * appear in AgentLicenseConsumer with the same count query, so the same agents are counted by both
 * consumers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.Licensing.Consumers;

namespace ELROVAN.AutomationManager.Licensing.Consumers
{
    internal class MSPAgentLicenseConsumer : ILicenseConsumer
    {
        public LicenseConsumerElementList ConsumerElementList { get; private set; }

        #region Constructor

        public MSPAgentLicenseConsumer()
        {
            // The long descriptions are labels only. TryRefreshUsedCount filters on the first
            // argument, the Type.
            ConsumerElementList = new LicenseConsumerElementList()
                {
                    new LicenseConsumerElement(1, "OEM ver of Quamenia AM MSP Agent (Full installer product code: 31B2FF88-B93D 2.0)", 0.5f),
                    new LicenseConsumerElement(7, "OEM ver of Quamenia AM MSP Agent (MSP installer product code: F7270E0E-AA4F-48A6-A047-D27DDDC3F609 2.0)", 0.5f)
                };
        }

        public override string ToString()
        {
            return "Service Orchestration MSP Agent";
        }
        #endregion

        public Result TryRefreshUsedCount(IDbClient dbClient)
        {
            Result result;

            IDataReader reader = null;

            try
            {
                result = Result.OKResult;

                foreach (LicenseConsumerElement consumerElement in ConsumerElementList)
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        string commandText = string.Format("SELECT COUNT([AgentId]) AS [rowcount] FROM [Agent] INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [Agent].[CatalogId] INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId] INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId] INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId] WHERE [ConsumerType].[Type] = {0}", consumerElement.Type);
                        command.CommandText = commandText;
                        command.CommandType = CommandType.Text;
                        // UsedCount is reset to 0 first, so a failed or empty read leaves 0 for
                        // this element.
                        consumerElement.UsedCount = 0;

                        result = dbClient.TryExecuteReader(command, out reader);

                        // On failure the loop ends and the failed Result is returned. The
                        // remaining element is left with its previous count.
                        if (!result.Success)
                        {
                            break;
                        }

                        if (reader.Read())
                        {
                            consumerElement.UsedCount = reader.GetInt("rowcount");
                        }

                        // The reader is closed here before the next command reuses the variable.
                        // The finally block covers the exception path.
                        reader.Close();
                    }
                }
            }

            catch (Exception exception)
            {
                result = new FailedResult(exception);
                // The exception is reported to ExceptionHandler, and the caller receives it
                // wrapped in a FailedResult.
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        public List<string> GetBoundarySQLStatements(IDbClient dbClient, float minWeight, float stepSize)
        {
            List<string> statements = new List<string>();
            float maxWeight = this.ConsumerElementList.GetMaxWeight();

            // Each weight from minWeight to the maximum, inclusive, adds one statement. Both
            // elements weigh 0.5, so if GetMaxWeight returns 0.5, minWeight 0.5 yields exactly one
            // statement and minWeight 1.0 yields none.
            for (float tempWeight = minWeight; tempWeight <= maxWeight; tempWeight += stepSize)
            {
                string types = this.ConsumerElementList.GetTypesForWeight(tempWeight);
                statements.Add(string.Format("SELECT [Agent].[AgentId], [Agent].[Name], [Agent].[Description], [Agent].[CatalogId], [Agent].[Name] FROM [Agent] INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [Agent].[CatalogId] INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId] INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId] INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId] WHERE [ConsumerType].[Type] IN ({0})", types));
            }

            return statements;
        }
    }
}
