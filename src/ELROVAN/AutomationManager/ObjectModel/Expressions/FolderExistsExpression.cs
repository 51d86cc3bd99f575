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
        
        /// <summary>
        /// Checks whether the folder in the operand (environment variables expanded) exists; the value (True or False) tells
        /// which outcome matches, a "not equal" operator inverts it.
        /// </summary>
        public override bool IsValid(object subject)
        {
            if (string.IsNullOrEmpty(Operand))
            {
                return false;
            }

            Operand = System.Environment.ExpandEnvironmentVariables(Operand);

            bool exists = bool.Parse(GetAgentValue());
            bool expected = string.IsNullOrEmpty(Value) || !Value.Trim().Equals(bool.FalseString, System.StringComparison.OrdinalIgnoreCase);

            switch (Operator)
            {
                case notequalstring:
                case "<>":
                case "NEQ":
                case CompareOperator.NOTEQUALS:
                    return exists != expected;
                default:
                    return exists == expected;
            }
        }

        private string GetAgentValue()
        {
            return FolderOperations.FolderExists(Operand).ToString();
        }
    }
}
