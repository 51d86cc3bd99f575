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
            ELROVANDiagnostics.AddCategoryAssociation(typeof(AutomationManagerLicenseCount), "");
        }

        protected AutomationManagerLicenseCount(IAutomationManagerLicenseProvider licenseProvider, LicenseCountType type)
            : this(licenseProvider, type, type.ToString(), 0)
        {
        }

        protected AutomationManagerLicenseCount(IAutomationManagerLicenseProvider licenseProvider, LicenseCountType type, int count)
            : this(licenseProvider, type, type.ToString(), count)
        {
        }

        protected AutomationManagerLicenseCount(IAutomationManagerLicenseProvider licenseProvider, LicenseCountType type, string name, int count)
            : base((int)type, name, count)
        {
            LicenseProvider = licenseProvider;
            Type = type;
            LicenseConsumers = new List<ILicenseConsumer>();
        }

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
                default:
                    return null;
            }
        }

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

        public virtual Result TryGetBoundary(IDbClient dbClient, out string boundary)
        {
            boundary = string.Empty;
            Result result;
            IDataReader reader = null;

            try
            {
                if (Used > 0f)
                {
                    IDbCommand command = dbClient.GetCommand();
                    try
                    {
                        command.CommandType = CommandType.Text;

                        float multiplier;
                        string boundarySql = GetBoundarySql(out multiplier);
                        int total = Total;
                        if (multiplier > 0f)
                            total = (int)Math.Ceiling((double)(total * multiplier));

                        switch (dbClient.Type)
                        {
                            case ELROVAN.DataAccess.DbType.MYSQL:
                                command.CommandText = string.Concat(new object[] { "", LicenseHelper.GetLicBoundaryString(dbClient, ""), "", boundarySql, "", total + 1, "" });
                                break;
                            case ELROVAN.DataAccess.DbType.DB2:
                                command.CommandText = string.Concat(new object[] { "", LicenseHelper.GetLicBoundaryString(dbClient, ""), "", boundarySql, "", total + 1, "" });
                                break;
                            case ELROVAN.DataAccess.DbType.ORACLE:
                                command.CommandText = string.Concat(new object[] { "", LicenseHelper.GetLicBoundaryString(dbClient, ""), "", boundarySql, "", total + 1, "" });
                                break;
                            case ELROVAN.DataAccess.DbType.MSSQLCE:
                                string topSelect = dbClient.GetTopSelectSql(total + 1, "", string.Format("", boundarySql), "", "", "");
                                command.CommandText = "" + LicenseHelper.GetLicBoundaryString(dbClient, "") + "" + topSelect + "";
                                break;
                            default:
                                command.CommandText = string.Concat(new object[] { "", LicenseHelper.GetLicBoundaryString(dbClient.Type, ""), "", total + 1, "", boundarySql, "" });
                                break;
                        }

                        result = dbClient.TryExecuteReader(command, out reader, true);
                        if ((bool)result)
                        {
                            if (reader.Read())
                                boundary = reader.GetString("");
                            reader.Close();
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
            float minWeight = LicenseConsumers[0].ConsumerElementList.GetMinWeight();
            foreach (ILicenseConsumer consumer in LicenseConsumers)
            {
                minWeight = Math.Min(minWeight, consumer.ConsumerElementList.GetMinWeight());
            }

            if (minWeight == float.MaxValue)
                ELROVANDiagnostics.TraceCriticalWithCategory("", "", new object[0]);

            float stepSize = DetermineStepSize(LicenseConsumers);
            if (stepSize == 0f)
                ELROVANDiagnostics.TraceCriticalWithCategory("", "", new object[0]);

            licenseCountMultiplier = 1f / stepSize;

            List<string> statements = new List<string>();
            foreach (ILicenseConsumer consumer in LicenseConsumers)
            {
                statements.AddRange(consumer.GetBoundarySQLStatements(null, minWeight, stepSize));
            }

            return string.Join("", statements.ToArray());
        }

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
