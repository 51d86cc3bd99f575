/*
 * Reports license usage for mobile agents under ConsumerType 4, which is the only element here, at
 * weight 0.5. TryRefreshUsedCount counts Agent rows of that type through the Catalog, Product,
 * Edition and ConsumerType join and stores the count on the element. GetBoundarySQLStatements does
 * not step through weights. It returns one fixed query that lists Computer rows of Computer.Type 4
 * or 5 whose SecurityGroup catalog belongs to ConsumerType 4.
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
    internal class OEMCSCLicenseConsumer : ILicenseConsumer
    {
        public LicenseConsumerElementList ConsumerElementList { get; private set; }

        #region Constructor

        public OEMCSCLicenseConsumer()
        {
            // The label is the same as AgentLicenseConsumer's type 7 element, but this element
            // uses type 4.
            ConsumerElementList = new LicenseConsumerElementList
                {
                    new LicenseConsumerElement(4, "Automation Manager Mobile Agent", 0.5f),
                };
        }

        public override string ToString()
        {
            return "Service Orchestration Mobile Agent";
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
                        // UsedCount is zeroed first, so the element shows 0 if the query fails or
                        // yields no row.
                        consumerElement.UsedCount = 0;

                        result = dbClient.TryExecuteReader(command, out reader);

                        if (!result.Success)
                        {
                            // With a single element, a failure here ends the loop at once and the
                            // failed Result is returned.
                            break;
                        }

                        // COUNT returns one row, and its rowcount column is read once into
                        // UsedCount.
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
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // CloseReader runs on both the normal and the exception path, so the reader opened
                // for the count is always passed back to the client.
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        public List<string> GetBoundarySQLStatements(IDbClient dbClient, float minWeight, float stepSize)
        {
            // The list always holds exactly one entry, whatever minWeight and stepSize are. The
            // value 4 is written into the IN clause, matching the single element's Type.
            return new List<string>
                {
                    string.Format("SELECT [ComputerId], [Name], [Description], [ParentTreeId], [Name] FROM [Computer] INNER JOIN [SecurityGroup] ON [SecurityGroup].[SecurityGroupId] = [Computer].[ParentTreeId] INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [SecurityGroup].[CatalogId] INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId] INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId] INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId] WHERE (([Computer].[Type] = 4) OR ([Computer].[Type] = 5)) AND ([ConsumerType].[Type] IN ({0}))", 4)
                };
        }
    }
}
