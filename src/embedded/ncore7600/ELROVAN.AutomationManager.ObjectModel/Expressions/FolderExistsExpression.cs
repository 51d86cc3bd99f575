using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    public class FolderExistsExpression : Expression
    {
        public FolderExistsExpression(object owner, XmlNode expressionNode)
            : base(owner, expressionNode)
        {
        }
        
        private string GetAgentValue()
        {
            return FolderOperations.FolderExists(Operand).ToString();
        }
    }
}
