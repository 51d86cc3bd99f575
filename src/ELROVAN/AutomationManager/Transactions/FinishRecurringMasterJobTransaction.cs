/*
 * The ".finishrecmj" transaction carries a recurring master job id and the previous schedule time.
 * Both values are always written as child elements of the root and read back by matching
 * XmlOperations helpers. ReadFromXml applies no checks and always returns true.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;

namespace ELROVAN.AutomationManager.Transactions
{
    [Transaction(".finishrecmj")]
    public class FinishRecurringMasterJobTransaction : BaseTransaction
    {
        private const string ELEMENT_RECURRING_MASTER_JOB_ID = "RecurringMasterJobId";
        private const string ELEMENT_PREVIOUS_SCHEDULE_DATE_TIME = "PreviousScheduleDateTime";

        public Guid RecurringMasterJobId { get; private set; }
        public DateTime PreviousScheduleDateTime { get; private set; }

        /// <summary>
        /// Leaves the id at Guid.Empty and the time at DateTime.MinValue until ReadFromXml fills
        /// them.
        /// </summary>
        internal FinishRecurringMasterJobTransaction()
        {
        }

        public FinishRecurringMasterJobTransaction(Guid masterJobGuid, DateTime previousScheduleDateTime)
        {
            RecurringMasterJobId = masterJobGuid;
            PreviousScheduleDateTime = previousScheduleDateTime;
        }

        protected override bool ReadFromXml(XmlNode rootNode)
        {
            RecurringMasterJobId = XmlOperations.GetGuidNodeValue(rootNode, ELEMENT_RECURRING_MASTER_JOB_ID);
            PreviousScheduleDateTime = XmlOperations.GetDateTimeNodeValue(rootNode, ELEMENT_PREVIOUS_SCHEDULE_DATE_TIME);

            return true;
        }

        protected override void WriteToXml(XmlNode rootNode)
        {
            XmlOperations.SetGuidNodeValue(rootNode, ELEMENT_RECURRING_MASTER_JOB_ID, RecurringMasterJobId);
            XmlOperations.SetDateTimeNodeValue(rootNode, ELEMENT_PREVIOUS_SCHEDULE_DATE_TIME, PreviousScheduleDateTime);
        }
    }
}
