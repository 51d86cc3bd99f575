/*
 * Works out how much of one licensed count its consumers use and labels how far that use goes past
 * the licensed total. TryRefresh first calls TryGetUsedCount, which refreshes every consumer
 * against the database and sums UsedCount times Weight over their elements, and then compares the
 * result with Total. Only when a limited, nonzero Total is exceeded does TryGetBoundary query the
 * database. It combines the consumers' statements through GetBoundarySql and scales the row limit
 * by the common weight step from DetermineStepSize. Create maps a count type to its concrete
 * subclass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.Licensing;
using ELROVAN.Licensing.Consumers;
using ELROVAN.Licensing.Count;
using ELROVAN.Licensing.Helper;

namespace ELROVAN.AutomationManager.Licensing.Count
{
    public abstract class AutomationManagerLicenseCount : LicenseCount
    {
        public LicenseCountType Type { get; private set; }

        protected IAutomationManagerLicenseProvider LicenseProvider { get; private set; }

        public string Boundary { get; set; }

        public override List<ILicenseConsumer> LicenseConsumers { get; protected set; }

        public int EvalModeLicenseCount_Full { get; protected set; }

        public int EvalModeLicenseCount_PoSh { get; protected set; }

        protected string CategoryName { get; set; }

        static AutomationManagerLicenseCount()
        {
            // Runs once per type before first use, so diagnostics from this class are filed under
            // the "License" category.
            ELROVANDiagnostics.AddCategoryAssociation(typeof(AutomationManagerLicenseCount), "License");
        }

        protected AutomationManagerLicenseCount(IAutomationManagerLicenseProvider licenseProvider, LicenseCountType type)
            : this(licenseProvider, type, type.ToString(), 0)
        {
        }

        protected AutomationManagerLicenseCount(IAutomationManagerLicenseProvider licenseProvider, LicenseCountType type, int count)
            : this(licenseProvider, type, type.ToString(), count)
        {
        }

        /// <summary>
        /// The other two constructors end here and pass the enum name as the name; Boundary stays
        /// empty until TryRefresh sets it.
        /// </summary>
        protected AutomationManagerLicenseCount(IAutomationManagerLicenseProvider licenseProvider, LicenseCountType type, string name, int count)
            : base((int)type, name, count)
        {
            LicenseProvider = licenseProvider;
            Type = type;
            LicenseConsumers = new List<ILicenseConsumer>();
            Boundary = string.Empty;
        }

        /// <summary>
        /// Any type without a subclass gives null, so callers must check the result.
        /// </summary>
        public static LicenseCount Create(IAutomationManagerLicenseProvider licenseProvider, LicenseCountType type, int count)
        {
            switch (type)
            {
                case LicenseCountType.Regular:
                    return new RegularLicenseCount(licenseProvider, count);
                case LicenseCountType.OEMCSC:
                    return new OEMCSCLicenseCount(licenseProvider, count);
                case LicenseCountType.Complimentary:
                    return new ComplimentaryLicenseCount(licenseProvider, count);
                case LicenseCountType.Total:
                    return new TotalLicenseCount(licenseProvider, count);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Consumers refresh in list order and the loop stops at the first failure; usedCount then
        /// stays 0 and that failure is returned. Example: elements with UsedCount 3 and Weight 1
        /// and with UsedCount 2 and Weight 0.5 give 3 + 1 = 4.
        /// </summary>
        public virtual Result TryGetUsedCount(IDbClient dbClient, out float usedCount)
        {
            Result result = Result.OKResult;
            usedCount = 0f;

            foreach (ILicenseConsumer consumer in LicenseConsumers)
            {
                result = consumer.TryRefreshUsedCount(dbClient);
                if (!(bool)result)
                    break;
            }

            if ((bool)result)
            {
                usedCount = LicenseConsumers.Sum(licenseConsumer =>
                    licenseConsumer.ConsumerElementList.Sum(element => element.UsedCount * element.Weight));
            }

            return result;
        }

        /// <summary>
        /// Counts the consumers of this license count and places its boundary: "Unlimited", "Unrestricted" (all
        /// consumers fit), "Red" (consumers but no licenses) or, from the data store, "Exclusive_" with the first
        /// consumer name outside the licensed ones ("Grey" when none could be found).
        /// </summary>
        public virtual Result TryRefresh(IDbClient dbClient)
        {
            float usedCount;
            Result result = TryGetUsedCount(dbClient, out usedCount);
            if ((bool)result)
            {
                // Used changes only after a successful count; on failure both Used and Boundary
                // keep their previous values.
                Used = usedCount;

                // The order of checks matters. With Total 10 and Used 10 the result is
                // "Unrestricted"; with Total 0 and Used 2 it is "Red"; only a case like Total 10
                // and Used 12 reaches the database query.
                if (IsUnlimited)
                    Boundary = "Unlimited";
                else if (Used <= Total)
                    Boundary = "Unrestricted";
                else if (Total == 0)
                    Boundary = "Red";
                else
                {
                    string boundary;
                    // If the query fails, Used has already been updated but Boundary keeps its old
                    // label.
                    result = TryGetBoundary(dbClient, out boundary);
                    if ((bool)result)
                        Boundary = boundary;
                }
            }

            return result;
        }

        public virtual Result TryGetBoundary(IDbClient dbClient, out string boundary)
        {
            boundary = string.Empty;
            Result result;
            IDataReader reader = null;

            try
            {
                // With nothing used there is nothing to place, so the boundary stays empty and the
                // result is OK. A positive Used also means at least one consumer exists, which
                // GetBoundarySql relies on.
                if (Used > 0f)
                {
                    IDbCommand command = dbClient.GetCommand();
                    try
                    {
                        command.CommandType = CommandType.Text;

                        float multiplier;
                        string boundarySql = GetBoundarySql(out multiplier);
                        // The multiplier turns licenses into weight steps. Example: with a step
                        // size of 0.5 the multiplier is 2, so Total 10 becomes 20 and the query
                        // keeps 21 rows.
                        int total = Total;
                        if (multiplier > 0f)
                            total = (int)Math.Ceiling((double)(total * multiplier));

                        // Each dialect keeps at most total + 1 rows of the combined statements,
                        // sorted by Name, and applies LicenseHelper.GetLicBoundaryString to them;
                        // the branches differ only in how rows are limited.
                        switch (dbClient.Type)
                        {
                            case ELROVAN.DataAccess.DbType.MYSQL:
                                // the consumer statements give five columns, the name twice: name them in a common table expression
                                command.CommandText = string.Concat(new object[] { "WITH U (Id, Name, Description, ParentId, SortName) AS (", boundarySql, ") SELECT ", LicenseHelper.GetLicBoundaryString(dbClient, "Name"), " FROM (SELECT Name FROM U ORDER BY Name LIMIT ", total + 1, ") AS L" });
                                break;
                            case ELROVAN.DataAccess.DbType.DB2:
                                command.CommandText = string.Concat(new object[] { "SELECT ", LicenseHelper.GetLicBoundaryString(dbClient, "Name"), " FROM (SELECT Name FROM (", boundarySql, ") AS U ORDER BY Name FETCH FIRST ", total + 1, " ROWS ONLY) AS L" });
                                break;
                            case ELROVAN.DataAccess.DbType.ORACLE:
                                // ROWNUM is filtered outside the ordered subquery, so the limit
                                // counts rows after sorting.
                                command.CommandText = string.Concat(new object[] { "SELECT ", LicenseHelper.GetLicBoundaryString(dbClient, "Name"), " FROM (SELECT Name FROM (", boundarySql, ") U ORDER BY Name) L WHERE ROWNUM <= ", total + 1, "" });
                                break;
                            case ELROVAN.DataAccess.DbType.MSSQLCE:
                                // Leaves the row limit and the ordering by Name to the client's
                                // GetTopSelectSql.
                                string topSelect = dbClient.GetTopSelectSql(total + 1, "Name", string.Format("({0}) AS U", boundarySql), null, "Name", null);
                                command.CommandText = "SELECT " + LicenseHelper.GetLicBoundaryString(dbClient, "Name") + " FROM (" + topSelect + ") AS L";
                                break;
                            default:
                                command.CommandText = string.Concat(new object[] { "SELECT ", LicenseHelper.GetLicBoundaryString(dbClient.Type, "Name"), " FROM (SELECT TOP ", total + 1, " Name FROM (", boundarySql, ") AS U ORDER BY Name) AS L" });
                                break;
                        }

                        result = dbClient.TryExecuteReader(command, out reader, true);
                        if ((bool)result)
                        {
                            // Only the first row's "Boundary" column is read.
                            if (reader.Read())
                                boundary = reader.GetString("Boundary");
                            reader.Close();

                            // the consumers were counted but none of them could be placed beyond the licensed ones
                            if (string.IsNullOrEmpty(boundary))
                                boundary = "Grey";
                        }
                    }
                    finally
                    {
                        if (command != null)
                            command.Dispose();
                    }
                }
                else
                {
                    result = Result.OKResult;
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a FailedResult after they are reported; the finally block
                // still releases the reader, and the inner finally has already disposed the
                // command.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        private string GetBoundarySql(out float licenseCountMultiplier)
        {
            // Starts from the first consumer's minimum weight and then takes the lowest over all
            // consumers; the first consumer is visited again, which has no effect.
            float minWeight = LicenseConsumers[0].ConsumerElementList.GetMinWeight();
            foreach (ILicenseConsumer consumer in LicenseConsumers)
            {
                minWeight = Math.Min(minWeight, consumer.ConsumerElementList.GetMinWeight());
            }

            // float.MaxValue marks the case with no positive weight; it is only logged and the SQL
            // is still built.
            if (minWeight == float.MaxValue)
                ELROVANDiagnostics.TraceCriticalWithCategory("License", "None of the license consumers has a weight above zero.", new object[0]);

            float stepSize = DetermineStepSize(LicenseConsumers);
            if (stepSize == 0f)
                ELROVANDiagnostics.TraceCriticalWithCategory("License", "The license consumer weights have no common step size.", new object[0]);

            // Example: a step of 0.5 gives a multiplier of 2, which TryGetBoundary uses to scale
            // Total.
            licenseCountMultiplier = 1f / stepSize;

            List<string> statements = new List<string>();
            foreach (ILicenseConsumer consumer in LicenseConsumers)
            {
                // Every consumer receives the same overall minimum weight and step size.
                statements.AddRange(consumer.GetBoundarySQLStatements(null, minWeight, stepSize));
            }

            return string.Join(" UNION ALL ", statements.ToArray());
        }

        /// <summary>
        /// Weights are multiplied by 10 and truncated, so only one decimal place counts (0.25
        /// becomes 2); zero and negative weights are skipped. Example: 1.5 and 2.0 become 15 and
        /// 20, whose greatest common divisor is 5, giving a step of 0.5.
        /// </summary>
        private static float DetermineStepSize(IEnumerable<ILicenseConsumer> licenseConsumers)
        {
            List<int> weights = new List<int>();
            foreach (ILicenseConsumer consumer in licenseConsumers)
            {
                weights.AddRange(consumer.ConsumerElementList
                    .FindAll(e => e.Weight > 0f)
                    .ConvertAll<int>(w => (int)(w.Weight * 10f)));
            }

            return ELROVANMath.GreatestCommonDivisor(weights) / 10f;
        }
    }
}
