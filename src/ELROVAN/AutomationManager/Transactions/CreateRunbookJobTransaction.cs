/*
 * Carries a job template and a tasks XML document as the ".createrbj" transaction, writing each to
 * its own child element of the root and reading it back. Both values are optional: a null value is
 * not written, and a missing element reads back as null.
 */
using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Transactions.Core;
using GalvoMex;
using GalvoMex.ExtensionMethods;

namespace ELROVAN.AutomationManager.Transactions
{
    [Transaction(".createrbj")]
    public class CreateRunbookJobTransaction : BaseTransaction
    {
        private const string ELEMENT_JOB_TEMPLATE = "JobTemplate";
        private const string ELEMENT_TASKS = "Tasks";

        public IJobTemplate Template { get; private set; }
        public XmlDocument Tasks { get; private set; }

        /// <summary>
        /// Leaves both properties null for ReadFromXml to fill.
        /// </summary>
        internal CreateRunbookJobTransaction()
        {
        }

        public CreateRunbookJobTransaction(IJobTemplate jobTemplate, XmlDocument tasks)
        {
            this.Template = jobTemplate;
            this.Tasks = tasks;
        }

        protected override bool ReadFromXml(XmlNode rootNode)
        {
            XmlNode jobTemplateNode = rootNode.SelectSingleNode(ELEMENT_JOB_TEMPLATE);
            this.Template = jobTemplateNode != null ?
                JobTemplate.CreateFromXml(jobTemplateNode) : null;


            XmlNode tasksNode = rootNode.SelectSingleNode(ELEMENT_TASKS);
            // WriteToXml places the tasks document element inside a Tasks element, so its InnerXml
            // holds that element and reparses into an equivalent document.
            this.Tasks = tasksNode != null ? XmlOperations.CreateDocument(tasksNode.InnerXml, XmlEncodingType.UTF_16) : null;

            // Returns true even when neither element is present.
            return true;
        }

        protected override void WriteToXml(XmlNode rootNode)
        {
            if (Template != null)
            {
                XmlNode jobTemplateNode = XmlOperations.CreateNode(rootNode, ELEMENT_JOB_TEMPLATE);
                Template.ToXml(jobTemplateNode);
            }

            if (Tasks != null)
                XmlOperations.ImportXmlNode(rootNode, ELEMENT_TASKS, Tasks.DocumentElement);
        }
    }
}
