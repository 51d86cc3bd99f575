/*
 * The ".createrbmj" transaction carries only a job template. The template is written to a
 * JobTemplate child of the root when present, and rebuilt from that child by
 * JobTemplate.CreateFromXml.
 */
using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;

namespace ELROVAN.AutomationManager.Transactions
{
    [Transaction(".createrbmj")]
    public class CreateRunbookMasterJobTransaction : BaseTransaction
    {
        private const string ELEMENT_JOB_TEMPLATE = "JobTemplate";

        public IJobTemplate Template { get; private set; }

        internal CreateRunbookMasterJobTransaction()
        {
        }

        public CreateRunbookMasterJobTransaction(IJobTemplate jobTemplate)
        {
            this.Template = jobTemplate;
        }

        protected override bool ReadFromXml(XmlNode rootNode)
        {
            XmlNode jobTemplateNode = rootNode.SelectSingleNode(ELEMENT_JOB_TEMPLATE);
            this.Template = jobTemplateNode != null ?
                JobTemplate.CreateFromXml(jobTemplateNode) : null;
            
            // Always returns true. A missing JobTemplate element just leaves Template null, and
            // WriteToXml then skips it.
            return true;
        }

        protected override void WriteToXml(XmlNode rootNode)
        {
            if (Template != null)
            {
                XmlNode jobTemplateNode = XmlOperations.CreateNode(rootNode, ELEMENT_JOB_TEMPLATE);
                Template.ToXml(jobTemplateNode);
            }
        }
    }
}
