/*
 * Defines the transaction with file extension ".finishrbj", which reports the end of a runbook
 * job. It carries the job id, the id of its master job, the finish status and an optional XML
 * document of the last executed tasks. Ids and status are written as child elements. The tasks
 * document's root element is imported under a LastExecutedTasks element. On reading, the inner XML
 * of that element is parsed into a new XmlDocument.
 */
#region using
using System;
using System.Xml;

using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;

#endregion

namespace ELROVAN.AutomationManager.Transactions
{
    [Transaction(".finishrbj")]
    public class FinishRunbookJobTransaction : BaseTransaction
    {
        #region XML Elements
        private const string ELEMENT_RUNBOOK_JOB_ID = "RunbookJobId";
        private const string ELEMENT_RUNBOOK_MASTERJOB_ID = "RunbookMasterJobId";
        private const string ELEMENT_FINISH_STATUS = "FinishStatus";
        private const string ELEMENT_LAST_EXECUTED_TASKS = "LastExecutedTasks";
        #endregion

        #region Properties
        public Guid RunbookJobId { get; private set; }
        public Guid RunbookMasterJobId { get; private set; }
        public JobStatusType FinishStatus { get; private set; }
        public XmlDocument LastExecutedTasks { get; private set; }
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// The parameterless constructor leaves the ids empty and the status at the enum's default
        /// until FromXml fills them.
        /// </summary>
        internal FinishRunbookJobTransaction()
            : base()
        {
        }

        public FinishRunbookJobTransaction(Guid runbookJobId, Guid runbookMasterJobId, XmlDocument lastExecutedTasks, JobStatusType finishStatus)
            : base()
        {
            this.RunbookJobId = runbookJobId;
            this.RunbookMasterJobId = runbookMasterJobId;
            this.LastExecutedTasks = lastExecutedTasks;
            this.FinishStatus = finishStatus;
        }
        #endregion

        #region BaseTransaction
        protected override bool ReadFromXml(XmlNode rootNode)
        {
            this.RunbookJobId = XmlOperations.GetGuidNodeValue(rootNode, ELEMENT_RUNBOOK_JOB_ID);
            this.RunbookMasterJobId = XmlOperations.GetGuidNodeValue(rootNode, ELEMENT_RUNBOOK_MASTERJOB_ID);
            // JobStatusType.Unknown is passed as the fallback status.
            this.FinishStatus = XmlOperations.GetEnumNodeValue<JobStatusType>(rootNode, ELEMENT_FINISH_STATUS, JobStatusType.Unknown);

            var lastExecutedTasks = rootNode.SelectSingleNode(ELEMENT_LAST_EXECUTED_TASKS);
            // Only the content of the LastExecutedTasks element is parsed, so the wrapper itself
            // is not part of the rebuilt document. Without the element the property is null.
            this.LastExecutedTasks = lastExecutedTasks != null ? XmlOperations.CreateDocument(lastExecutedTasks.InnerXml) : null;

            return true;
        }

        protected override void WriteToXml(XmlNode rootNode)
        {
            XmlOperations.SetGuidNodeValue(rootNode, ELEMENT_RUNBOOK_JOB_ID, this.RunbookJobId);
            XmlOperations.SetGuidNodeValue(rootNode, ELEMENT_RUNBOOK_MASTERJOB_ID, this.RunbookMasterJobId);
            XmlOperations.SetEnumNodeValue<JobStatusType>(rootNode, ELEMENT_FINISH_STATUS, this.FinishStatus);

            // With no tasks document, no LastExecutedTasks element is written, and reading then
            // gives null again.
            if (this.LastExecutedTasks != null)
            {
                XmlOperations.ImportXmlNode(rootNode, ELEMENT_LAST_EXECUTED_TASKS, this.LastExecutedTasks.DocumentElement);
            }
        }
        #endregion
    }
}
