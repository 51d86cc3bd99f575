/*
 * Lists the variables a tasklet requires, each with a name, a description and a kind of value, and
 * serializes them as repeated Variable elements under one parent node. The list type creates one
 * Variable child per item on write and, on read, clears itself and builds one
 * TaskletRequiredVariable per child found.
 */
using GalvoMex;
using System.Collections.Generic;
using System.Xml;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class TaskletRequiredVariables : List<TaskletRequiredVariable>
    {

        public void ToXml(XmlNode reqVarsNode)
        {
            foreach (TaskletRequiredVariable tletVar in this)
            {
                XmlNode newVarNode = XmlOperations.CreateNode(reqVarsNode, "Variable");
                tletVar.ToXml(newVarNode);
            }
        }

        public void FromXml(XmlNode reqVarsNode)
        {
            Clear();
            if (reqVarsNode == null)
            {
                return;
            }
            foreach (XmlNode varNode in reqVarsNode.SelectNodes("Variable"))
            {
                var tletVar = new TaskletRequiredVariable();
                tletVar.FromXml(varNode);
                Add(tletVar);
            }
        }

    }

    public class TaskletRequiredVariable
    {
        /// <summary>
        /// Kind of value a variable holds; it is written and read through the enum helpers, so
        /// renaming or reordering members must stay compatible with values already stored.
        /// </summary>
        public enum VariableType { Text, Password, Credentials }

        public string Name { get; set; }
        public string Description { get; set; }
        public VariableType VarType { get; set; }

        public TaskletRequiredVariable()
        {
            InitProperties();
        }


        private void InitProperties()
        {
            Name = string.Empty;
            VarType = VariableType.Text;
            Description = string.Empty;
        }

        public void ToXml(XmlNode reqVarNode)
        {
            XmlOperations.SetNodeValue(reqVarNode, "Name", Name);
            XmlOperations.SetNodeValue(reqVarNode, "Description", Description);
            XmlOperations.SetEnumNodeValue<VariableType>(reqVarNode, "VarType", VarType);
        }

        public void FromXml(XmlNode reqVarNode)
        {
            Name = XmlOperations.GetNodeValue(reqVarNode, "Name", string.Empty);
            Description = XmlOperations.GetNodeValue(reqVarNode, "Description", string.Empty);
            // Text is passed as the fallback kind, matching the constructor default.
            VarType = XmlOperations.GetEnumNodeValue<VariableType>(reqVarNode, "VarType", VariableType.Text);
        }

    }
}
