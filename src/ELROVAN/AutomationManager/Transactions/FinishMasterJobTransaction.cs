/*
 * The ".finishmj" transaction carries a master job id, a DoCheckCompleted flag and an optional
 * document of last executed tasks, each in its own child element of the root. The id and the flag
 * are always written. The tasks document is written only when it is not null, and a missing
 * element reads back as null.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;

namespace ELROVAN.AutomationManager.Transactions
{
    [Transaction(".finishmj")]
    public class FinishMasterJobTransaction : BaseTransaction
    {
        private const string ELEMENT_MASTER_JOB_ID = "MasterJobId";
        private const string ELEMENT_LAST_EXECUTED_TASKS = "LastExecutedTasks";
        private const string ELEMENT_DO_CHECK_COMPLETED = "DoCheckCompleted";

        public Guid MasterJobId { get; private set; }
        public XmlDocument LastExecutedTasks { get; private set; }
        public bool DoCheckCompleted { get; private set; }

        internal FinishMasterJobTransaction()
        {
        }

        public FinishMasterJobTransaction(Guid masterJobId, XmlDocument latestExecutedTasks, bool doCheckCompleted)
        {
            MasterJobId = masterJobId;
            LastExecutedTasks = latestExecutedTasks;
            DoCheckCompleted = doCheckCompleted;
        }

        protected override bool ReadFromXml(XmlNode rootNode)
        {
            MasterJobId = XmlOperations.GetGuidNodeValue(rootNode, ELEMENT_MASTER_JOB_ID);
            // A missing DoCheckCompleted element reads as true, so a payload without it behaves as
            // if the check was requested.
            DoCheckCompleted = XmlOperations.GetBoolNodeValue(rootNode, ELEMENT_DO_CHECK_COMPLETED, true);

            XmlNode lastExecutedTasksNode = rootNode.SelectSingleNode(ELEMENT_LAST_EXECUTED_TASKS);
            // The tasks document element is written inside LastExecutedTasks, so reparsing its
            // InnerXml rebuilds an equivalent document.
            LastExecutedTasks = lastExecutedTasksNode != null ?
                XmlOperations.CreateDocument(lastExecutedTasksNode.InnerXml, XmlEncodingType.UTF_16) : null;

            return true;
        }

        protected override void WriteToXml(XmlNode rootNode)
        {
            XmlNode masterJobIdNode = XmlOperations.SetGuidNodeValue(rootNode, ELEMENT_MASTER_JOB_ID, MasterJobId);
            XmlOperations.SetBoolNodeValue(rootNode, ELEMENT_DO_CHECK_COMPLETED, DoCheckCompleted);

            if (LastExecutedTasks != null)
                XmlOperations.ImportXmlNode(rootNode, ELEMENT_LAST_EXECUTED_TASKS, LastExecutedTasks.DocumentElement);
        }
    }
}
