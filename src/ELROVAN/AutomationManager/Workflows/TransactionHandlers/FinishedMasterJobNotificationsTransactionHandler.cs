using System;

using ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;

using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.Notification;
using GalvoMex.Scheduling;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Cache;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.DataAccess.Tables;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using GalvoMex.DataAccess.Database;
using GalvoMex.Security;
using System.Data.SqlClient;

namespace ELROVAN.AutomationManager.Workflows.TransactionHandlers
{
    /// <summary>
    /// Used for handling <see cref="FinishedMasterJobNotificationsTransaction"/>s.
    /// </summary>
    [TransactionHandler(typeof (FinishedMasterJobNotificationsTransaction))]
    internal class FinishedMasterJobNotificationsTransactionHandler : BaseTypedTransactionHandler<FinishedMasterJobNotificationsTransaction>
    {
        /// <summary>
        /// Called for processing the provided <see cref="ELROVAN.AutomationManager.Transactions.FinishedMasterJobNotificationsTransaction"/>.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for processing the transaction.</param>
        /// <param name="transaction">The transaction to process</param>
        /// <param name="strategy">The transaction process strategy that has been used for processing the transactions. The <see cref="BaseTypedTransactionHandler{T}"/> uses this strategy for calling the appropriate <see cref="ITransactionProcessStrategy"/> method to process the provided transaction, so this parameter is not used here. However in cases for which the transaction is processed in code in some way, this <see cref="ITransactionProcessStrategy"/> instance should be used</param>
        /// <returns>Returns the result of processing the task</returns>
        protected override Result TryProcess(IDbClient dbClient, FinishedMasterJobNotificationsTransaction transaction, ITransactionProcessStrategy strategy)
        {
            Result result;

            try
            {
                result = TrySendJobNotifications(dbClient, transaction.MasterJobId, transaction.FinalStatus);
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Tries sending notifications to the global notification recipients
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for getting notification recipients.</param>
        /// <param name="masterJobId">Guid of the master job</param>
        /// <param name="finalStatus">final status of the master job</param>
        /// <returns>Returns the result of the operation</returns>
        private static Result TrySendJobNotifications(IDbClient dbClient, Guid masterJobId, JobStatusType finalStatus)
        {
            Result result;
            MasterJobEntity masterJobEntity;
            GlobalProperties globalProperties;

            if ((result = CachedDataProvider.Instance.GlobalProperties.TryGet(dbClient, out globalProperties)).HasRecordsAffected)
            {
                bool sendSnmp;
                bool sendSmtp;
                if ((result = MasterJobWorkflows.TryCheckNotificationsEnabledForFinalStatus(globalProperties, finalStatus, out sendSmtp, out sendSnmp)).IsOk)
                {
                    if (sendSnmp || sendSmtp)
                    {
                        ELROVANDiagnostics.Trace(TraceCategories.JobNotification, "SMTP or SNMP notifications later to be sent for master job");
                        ELROVANDiagnostics.Trace(TraceCategories.JobNotification, string.Format("SMTP notifications enabled: {0}", sendSmtp));
                        ELROVANDiagnostics.Trace(TraceCategories.JobNotification, string.Format("SNMP notifications enabled: {0}", sendSnmp));
                        if ((result = MasterJobDataAccess.TryGetHistoryData(dbClient, masterJobId, false, out masterJobEntity)).HasRecordsAffected)
                        {
                            JobNotificationInfo jobNotificationInfo = new JobNotificationInfo(masterJobEntity);

                            if (sendSmtp)
                            {
                                globalProperties.JobNotificationSMTP.SendMessage(jobNotificationInfo);
                            }

                            if (sendSnmp)
                            {
                                globalProperties.JobNotificationSNMP.SendMessage(jobNotificationInfo);
                            }

                            ELROVANDiagnostics.Trace(TraceCategories.JobNotification, "SMTP and/or SNMP notifications successfully sent for master job");
                        }
                        else if (!result.IsOk)
                        {
                            ELROVANDiagnostics.Trace(TraceCategories.JobNotification, "Master job {0} does not exist anymore; no notifications need to be sent.", masterJobId.ToELROVANString(), result.Error);
                        }
                    }
                }
            }

            return result;
        }
    }
}
