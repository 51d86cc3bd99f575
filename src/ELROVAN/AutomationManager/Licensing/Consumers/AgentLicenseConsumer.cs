/*
 * Reports license usage for agent editions. The constructor fixes seven consumer elements, and
 * each one pairs a ConsumerType value with a label and a weight. TryRefreshUsedCount runs one
 * COUNT query per element, which walks from Agent through Catalog, Product and Edition to
 * ConsumerType, and writes the result into that element's UsedCount. GetBoundarySQLStatements
 * builds agent-listing queries over the same join for stepped weights, and takes its type filter
 * from the element list. Both methods read the same ConsumerElementList, so changing an entry
 * affects both counting and listing.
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
    internal class AgentLicenseConsumer : ILicenseConsumer
    {
        public LicenseConsumerElementList ConsumerElementList { get; private set; }

        #region Constructor

        public AgentLicenseConsumer()
        {
            // Types 1, 2, 3, 5, 6, 7 and 8 are listed here, and type 4 is used by
            // OEMCSCLicenseConsumer instead. The third argument is the weight, and type 6 carries
            // 0.0.
            ConsumerElementList = new LicenseConsumerElementList()
                {
                    new LicenseConsumerElement(1, "Automation Manager MSP Agent", 0.5f),
                    new LicenseConsumerElement(2, "Automation Manager Advanced SCCM Agent", 4.0f),
                    new LicenseConsumerElement(3, "Automation Manager Advanced Agent", 8.0f),
                    new LicenseConsumerElement(5, "Automation Manager Standard SCCM Agent", 4.0f),
                    new LicenseConsumerElement(6, "Automation Manager Standard Agent", 0.0f),
                    new LicenseConsumerElement(7, "Automation Manager Mobile Agent", 0.5f),
                    new LicenseConsumerElement(8, "Automation Manager SCCM Agent", 4.0f),
                };
        }

        public override string ToString()
        {
            return "Standard and Advanced Automation Manager Agent(s)";
        }
        #endregion

        public Result TryRefreshUsedCount(IDbClient dbClient)
        {
            Result result;

            IDataReader reader = null;

            try
            {
                result = Result.OKResult;

                // Each element gets its own command, and the element's Type is formatted into the
                // WHERE clause as the value to match.
                foreach (LicenseConsumerElement consumerElement in ConsumerElementList)
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        string commandText = string.Format("SELECT COUNT([AgentId]) AS [rowcount] FROM [Agent] INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [Agent].[CatalogId] INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId] INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId] INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId] WHERE [ConsumerType].[Type] = {0}", consumerElement.Type);
                        command.CommandText = commandText;
                        command.CommandType = CommandType.Text;
                        // UsedCount is zeroed before the query runs, so an element whose query
                        // fails or returns no row reports 0 rather than an old value.
                        consumerElement.UsedCount = 0;

                        result = dbClient.TryExecuteReader(command, out reader);

                        // The first failed query stops the loop, and its Result is what the method
                        // returns. Elements after it are not visited and keep whatever UsedCount
                        // they had.
                        if (!result.Success)
                        {
                            break;
                        }

                        // COUNT yields a single row, so one Read is enough. The reader is then
                        // closed before the next element's command is created.
                        if (reader.Read())
                        {
                            consumerElement.UsedCount = reader.GetInt("rowcount");
                        }

                        reader.Close();
                    }
                }
            }

            catch (Exception exception)
            {
                // An exception anywhere in the loop is passed to ExceptionHandler and turned into
                // the FailedResult that is returned.
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // The finally hands the last reader to CloseReader, so a reader that is still open
                // when an exception is thrown is handled too.
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        public List<string> GetBoundarySQLStatements(IDbClient dbClient, float minWeight, float stepSize)
        {
            List<string> statements = new List<string>();
            float maxWeight = this.ConsumerElementList.GetMaxWeight();

            // The loop adds one statement per weight step, from minWeight up to and including the
            // maximum. For example, minWeight 0.5, stepSize 0.5 and a maximum of 2.0 give weights
            // 0.5, 1.0, 1.5 and 2.0, which produce four statements. If minWeight is above the
            // maximum, the list is empty. stepSize must be positive for the loop to end.
            for (float tempWeight = minWeight; tempWeight <= maxWeight; tempWeight += stepSize)
            {
                string types = this.ConsumerElementList.GetTypesForWeight(tempWeight);
                statements.Add(string.Format("SELECT [Agent].[AgentId], [Agent].[Name], [Agent].[Description], [Agent].[CatalogId], [Agent].[Name] FROM [Agent] INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [Agent].[CatalogId] INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId] INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId] INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId] WHERE [ConsumerType].[Type] IN ({0})", types));
            }

            return statements;
        }
    }
}
