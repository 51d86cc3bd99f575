/*
 * Reports license usage for service desk users, tracked as a single element of ConsumerType 0 with
 * weight 0.5. A Consumer row counts when its parent, named by ParentTreeId, is a UserGroup
 * (through its Collection), a Portal or an OrgUnit whose Catalog leads through Product and Edition
 * to ConsumerType 0. TryRefreshUsedCount builds that three-branch count query and stores the count
 * on the element. GetBoundarySQLStatements emits the matching row-listing query once per weight
 * step. Both queries write type 0 into their text rather than taking it from the element.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.Licensing.Consumers;

namespace ELROVAN.AutomationManager.Licensing.Consumers
{
    internal class ServiceOrchestrationLicenseConsumer : ILicenseConsumer
    {
        public LicenseConsumerElementList ConsumerElementList { get; private set; }

        #region Constructor

        public ServiceOrchestrationLicenseConsumer()
        {
            // Type 0 here must match the literal 0 in both queries below. Changing it here alone
            // changes neither query.
            ConsumerElementList = new LicenseConsumerElementList
                {
                    new LicenseConsumerElement(0, "SO MSP Automated Service Catalog Service Ticket Online", 0.5f)
                };
        }

        public override string ToString()
        {
            return "Service Orchestration MSP Service Desk User";
        }
        #endregion

        public Result TryRefreshUsedCount(IDbClient dbClient)
        {
            Result result;
            IDataReader reader = null;

            try
            {
                result = Result.OKResult;

                // The list holds one element, so the loop body runs once.
                foreach (LicenseConsumerElement consumerElement in ConsumerElementList)
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        // The query is three SELECTs joined by UNION ALL, one per kind of parent.
                        // A UserGroup reaches its catalog through Collection, while Portal and
                        // OrgUnit hold a CatalogId directly. Each branch ends in the same Product,
                        // Edition and ConsumerType chain filtered to type 0. The leading space in
                        // each appended piece keeps keywords from running together.
                        StringBuilder commandTextBuilder = new StringBuilder();
                        commandTextBuilder.Append("SELECT COUNT([ConsumerId]) AS [rowcount]");
                        commandTextBuilder.Append(" FROM [Consumer]");
                        commandTextBuilder.Append(" INNER JOIN [UserGroup] ON [UserGroup].[UserGroupId] = [Consumer].[ParentTreeId]");
                        commandTextBuilder.Append(" INNER JOIN [Collection] ON [Collection].[CollectionId] = [UserGroup].[CollectionId]");
                        commandTextBuilder.Append(" INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [Collection].[CatalogId]");
                        commandTextBuilder.Append(" INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId]");
                        commandTextBuilder.Append(" INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId]");
                        commandTextBuilder.Append(" INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId]");
                        commandTextBuilder.Append(" WHERE [ConsumerType].[Type] = 0");
                        // UNION ALL keeps each COUNT row, so the result set has three rows, one
                        // per parent kind, rather than a single total.
                        commandTextBuilder.Append(" UNION ALL");
                        commandTextBuilder.Append(" SELECT COUNT([ConsumerId]) AS [rowcount]");
                        commandTextBuilder.Append(" FROM [Consumer]");
                        commandTextBuilder.Append(" INNER JOIN [Portal] ON [Portal].[PortalId] = [Consumer].[ParentTreeId]");
                        commandTextBuilder.Append(" INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [Portal].[CatalogId]");
                        commandTextBuilder.Append(" INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId]");
                        commandTextBuilder.Append(" INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId]");
                        commandTextBuilder.Append(" INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId]");
                        commandTextBuilder.Append(" WHERE [ConsumerType].[Type] = 0");
                        commandTextBuilder.Append(" UNION ALL");
                        commandTextBuilder.Append(" SELECT COUNT([ConsumerId]) AS [rowcount]");
                        commandTextBuilder.Append(" FROM [Consumer]");
                        commandTextBuilder.Append(" INNER JOIN [OrgUnit] ON [OrgUnit].[OrgUnitId] = [Consumer].[ParentTreeId]");
                        commandTextBuilder.Append(" INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [OrgUnit].[CatalogId]");
                        commandTextBuilder.Append(" INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId]");
                        commandTextBuilder.Append(" INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId]");
                        commandTextBuilder.Append(" INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId]");
                        commandTextBuilder.Append(" WHERE [ConsumerType].[Type] = 0");
                        command.CommandText = commandTextBuilder.ToString();
                        command.CommandType = CommandType.Text;
                        // UsedCount is zeroed before running, so a failed query or an empty reader
                        // leaves 0.
                        consumerElement.UsedCount = 0;

                        result = dbClient.TryExecuteReader(command, out reader);

                        // A failure ends the loop and that Result is returned as is.
                        if (!result.Success)
                        {
                            break;
                        }

                        // Read is called once, so UsedCount takes the rowcount of the first row
                        // the reader returns.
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
                // Any exception is passed to ExceptionHandler and becomes the returned
                // FailedResult.
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // CloseReader is reached on every path, including after an exception thrown
                // between opening and closing the reader.
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        public List<string> GetBoundarySQLStatements(IDbClient dbClient, float minWeight, float stepSize)
        {
            // The float returned by GetMaxWeight is widened to double, and the loop counter is
            // double as well.
            double maxWeight = ConsumerElementList.GetMaxWeight();
            List<string> statements = new List<string>();

            // Every step adds the same text, so only the number of statements depends on the
            // weights. For example, minWeight 0.0, stepSize 0.25 and a maximum of 0.5 visit 0.0,
            // 0.25 and 0.5, giving three identical statements. A minWeight above the maximum gives
            // an empty list, and a stepSize of zero or less never ends the loop.
            for (double count = minWeight; count <= maxWeight; count += stepSize)
            {
                // This listing repeats the three parent branches of the count query, filtered to
                // type 0. It returns the id, name, description and parent id of each matching
                // Consumer.
                statements.Add("SELECT [ConsumerId], [Name], [Description], [ParentTreeId], [Name] FROM [Consumer] INNER JOIN [UserGroup] ON [UserGroup].[UserGroupId] = [Consumer].[ParentTreeId] INNER JOIN [Collection] ON [Collection].[CollectionId] = [UserGroup].[CollectionId] INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [Collection].[CatalogId] INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId] INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId] INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId] WHERE [ConsumerType].[Type] = 0 UNION ALL SELECT [ConsumerId], [Name], [Description], [ParentTreeId], [Name] FROM [Consumer] INNER JOIN [Portal] ON [Portal].[PortalId] = [Consumer].[ParentTreeId] INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [Portal].[CatalogId] INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId] INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId] INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId] WHERE [ConsumerType].[Type] = 0 UNION ALL SELECT [ConsumerId], [Name], [Description], [ParentTreeId], [Name] FROM [Consumer] INNER JOIN [OrgUnit] ON [OrgUnit].[OrgUnitId] = [Consumer].[ParentTreeId] INNER JOIN [Catalog] ON [Catalog].[CatalogId] = [OrgUnit].[CatalogId] INNER JOIN [Product] ON [Product].[ProductId] = [Catalog].[ProductId] INNER JOIN [Edition] ON [Edition].[EditionId] = [Product].[EditionId] INNER JOIN [ConsumerType] ON [ConsumerType].[ConsumerTypeId] = [Edition].[ConsumerTypeId] WHERE [ConsumerType].[Type] = 0");
            }

            return statements;
        }
    }
}
