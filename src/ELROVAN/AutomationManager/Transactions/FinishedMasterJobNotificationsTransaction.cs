/*
 * The ".finishedmjn" transaction carries a master job id and its final JobStatusType. Both are
 * always written as child elements of the root and read back in ReadFromXml, which always returns
 * true.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;

namespace ELROVAN.AutomationManager.Transactions
{
    [Transaction(".finishedmjn")]
    public class FinishedMasterJobNotificationsTransaction : BaseTransaction
    {
        private const string ELEMENT_MASTER_JOB_ID = "MasterJobId";
        private const string ELEMENT_FINAL_STATUS = "FinalStatus";

        public Guid MasterJobId { get; private set; }
        public JobStatusType FinalStatus { get; private set; }

        internal FinishedMasterJobNotificationsTransaction()
        {
        }

        public FinishedMasterJobNotificationsTransaction(Guid masterJobId, JobStatusType finalStatus)
        {
            MasterJobId = masterJobId;
            FinalStatus = finalStatus;
        }

        protected override bool ReadFromXml(XmlNode rootNode)
        {
            MasterJobId = XmlOperations.GetGuidNodeValue(rootNode, ELEMENT_MASTER_JOB_ID);
            // JobStatusType.Unknown is passed as the default value when FinalStatus is read.
            FinalStatus = XmlOperations.GetEnumNodeValue<JobStatusType>(rootNode, ELEMENT_FINAL_STATUS, JobStatusType.Unknown, false);
            return true;
        }

        protected override void WriteToXml(XmlNode rootNode)
        {
            XmlOperations.SetGuidNodeValue(rootNode, ELEMENT_MASTER_JOB_ID, MasterJobId);
            XmlOperations.SetEnumNodeValue(rootNode, ELEMENT_FINAL_STATUS, FinalStatus);
        }
    }
}
