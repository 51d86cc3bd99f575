/*
 * Defines the transaction with file extension ".createmj", which carries one job template. The
 * template is written by its own ToXml into a child JobTemplate element and rebuilt with
 * JobTemplate.CreateFromXml when the transaction is read back.
 */
#region using
using System.Xml;

using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;
#endregion

namespace ELROVAN.AutomationManager.Transactions
{
    [Transaction(".createmj")]
    public class CreateMasterJobTransaction : BaseTransaction
    {
        #region XML Elements
        private const string ELEMENT_JOB_TEMPLATE = "JobTemplate";
        #endregion

        #region Properties
        public IJobTemplate Template { get; private set; }
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// The parameterless constructor leaves Template null until FromXml fills it.
        /// </summary>
        internal CreateMasterJobTransaction()
            : base()
        {
        }

        public CreateMasterJobTransaction(IJobTemplate jobTemplate)
            : base()
        {
            Template = jobTemplate;
        }
        #endregion

        #region BaseTransaction
        protected override bool ReadFromXml(XmlNode rootNode)
        {
            var jobTemplateNode = rootNode.SelectSingleNode(ELEMENT_JOB_TEMPLATE);
            // An absent JobTemplate element yields a null Template but still counts as a
            // successful read.
            Template = jobTemplateNode != null ? JobTemplate.CreateFromXml(jobTemplateNode) : null;
            return true;
        }

        protected override void WriteToXml(XmlNode rootNode)
        {
            // A null template writes no element, which reads back as null, so the round trip stays
            // consistent.
            if (this.Template != null)
            {
                XmlNode jobTemplateNode = XmlOperations.CreateNode(rootNode, ELEMENT_JOB_TEMPLATE);
                this.Template.ToXml(jobTemplateNode);
            }
        }
        #endregion
    }
}
