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

    }

    public class TaskletRequiredVariable
    {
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

    }
}
