using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    public class FileExistsExpression : Expression
    {
        public FileExistsExpression(object owner, XmlNode expressionNode)
            : base(owner, expressionNode)
        {
        }
        
        private string GetAgentValue()
        {
            return FileOperations.FileExists(Operand).ToString();
        }
    }
}
