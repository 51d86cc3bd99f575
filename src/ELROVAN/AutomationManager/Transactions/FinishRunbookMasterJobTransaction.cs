/*
 * Defines the transaction with file extension ".finishrbmj", which reports the end of a runbook
 * master job. It carries the master job id, the finish status, a flag named ScheduledOk and an
 * optional XML document of tasks. All of these are child elements of the root. The tasks
 * document's root element is imported under its own element. On reading, that element's inner XML
 * is parsed back into a new document.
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
    [Transaction(".finishrbmj")]
    public class FinishRunbookMasterJobTransaction : BaseTransaction
    {
        #region XML Elements
        private const string ELEMENT_RUNBOOK_MASTER_JOB_ID = "RunbookMasterJobId";
        private const string ELEMENT_FINISH_STATUS = "FinishStatus";
        /// <summary>
        /// The XML element for RunbookTasks is named "LastExecutedTasks", which is the same name
        /// FinishRunbookJobTransaction uses.
        /// </summary>
        private const string ELEMENT_RUNBOOK_TASKS = "LastExecutedTasks";
        private const string ELEMENT_SCHEDULED_OK = "ScheduledOk";
        #endregion

        #region Properties
        public Guid RunbookMasterJobId { get; private set; }
        public JobStatusType FinishStatus { get; private set; }
        public XmlDocument RunbookTasks { get; private set; }
        public bool ScheduledOk { get; private set; }
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// The parameterless constructor leaves all properties at their defaults until FromXml
        /// fills them.
        /// </summary>
        internal FinishRunbookMasterJobTransaction()
            : base()
        {
        }

        public FinishRunbookMasterJobTransaction(Guid runbookMasterJobId, XmlDocument tasks, JobStatusType finishStatus, bool scheduledOk)
            : base()
        {
            this.RunbookMasterJobId = runbookMasterJobId;
            this.RunbookTasks = tasks;
            this.FinishStatus = finishStatus;
            this.ScheduledOk = scheduledOk;
        }
        #endregion

        #region BaseTransaction
        protected override bool ReadFromXml(XmlNode rootNode)
        {
            this.RunbookMasterJobId = XmlOperations.GetGuidNodeValue(rootNode, ELEMENT_RUNBOOK_MASTER_JOB_ID);
            this.FinishStatus = XmlOperations.GetEnumNodeValue<JobStatusType>(rootNode, ELEMENT_FINISH_STATUS, JobStatusType.Unknown);

            var tasksNode = rootNode.SelectSingleNode(ELEMENT_RUNBOOK_TASKS);
            // An absent tasks element leaves RunbookTasks null.
            this.RunbookTasks = tasksNode != null ? XmlOperations.CreateDocument(tasksNode.InnerXml) : null;

            // ScheduledOk falls back to false as its default.
            this.ScheduledOk = XmlOperations.GetBoolNodeValue(rootNode, ELEMENT_SCHEDULED_OK, false);

            return true;
        }

        protected override void WriteToXml(XmlNode rootNode)
        {
            XmlOperations.SetGuidNodeValue(rootNode, ELEMENT_RUNBOOK_MASTER_JOB_ID, this.RunbookMasterJobId);
            XmlOperations.SetEnumNodeValue<JobStatusType>(rootNode, ELEMENT_FINISH_STATUS, this.FinishStatus);

            // The elements are looked up by name when read, so the order in which they are written
            // here does not matter to ReadFromXml.
            XmlOperations.SetBoolNodeValue(rootNode, ELEMENT_SCHEDULED_OK, ScheduledOk);

            if (this.RunbookTasks != null)
            {
                XmlOperations.ImportXmlNode(rootNode, ELEMENT_RUNBOOK_TASKS, this.RunbookTasks.DocumentElement);
            }
        }
        #endregion
    }
}
