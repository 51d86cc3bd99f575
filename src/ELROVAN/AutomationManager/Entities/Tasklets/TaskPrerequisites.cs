/*
 * Holds the prerequisites a tasklet declares, each a description with an optional link and link
 * text, and writes or reads them as repeated Prerequisite elements under one parent node. The list
 * type creates one child node per item on write and one TaskPrerequisite per matching child on
 * read, while each item maps its own three fields to and from that child.
 */
using GalvoMex;
using System.Collections.Generic;
using System.Xml;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class TaskPrerequisites : List<TaskPrerequisite>
    {

        public void ToXml(XmlNode prereqsNode)
        {
            foreach (TaskPrerequisite tletVar in this)
            {
                XmlNode newPreNode = XmlOperations.CreateNode(prereqsNode, "Prerequisite");
                tletVar.ToXml(newPreNode);
            }
        }

        public void FromXml(XmlNode prereqsNode)
        {
            // Clearing first makes FromXml a full replacement, and a null node leaves the list
            // empty rather than keeping old items.
            Clear();
            if (prereqsNode == null)
            {
                return;
            }
            foreach (XmlNode preNode in prereqsNode.SelectNodes("Prerequisite"))
            {
                var prereq = new TaskPrerequisite();
                prereq.FromXml(preNode);
                Add(prereq);
            }
        }

    }

    public class TaskPrerequisite
    {
        public string Description { get; set; }
        public string Url { get; set; }
        public string UrlText { get; set; }

        public TaskPrerequisite()
        {
            InitProperties();
        }


        /// <summary>
        /// Every field starts as an empty string, so a fresh instance never carries null text.
        /// </summary>
        private void InitProperties()
        {
            Description = string.Empty;
            Url = string.Empty;
            UrlText = string.Empty;
        }

        public void ToXml(XmlNode prereqNode)
        {
            XmlOperations.SetNodeValue(prereqNode, "Description", Description);
            XmlOperations.SetNodeValue(prereqNode, "Url", Url);
            XmlOperations.SetNodeValue(prereqNode, "UrlText", UrlText);
        }

        public void FromXml(XmlNode prereqNode)
        {
            Description = XmlOperations.GetNodeValue(prereqNode, "Description", string.Empty);
            Url = XmlOperations.GetNodeValue(prereqNode, "Url", string.Empty);
            UrlText = XmlOperations.GetNodeValue(prereqNode, "UrlText", string.Empty);
        }

    }
}
