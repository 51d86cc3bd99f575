using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Nodes;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Base;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;


namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// DateTimeExpression class.
    /// </summary>
    public partial class DateTimeExpression : Expression
    {
        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="expressionNode">Xml node representing this condition.</param>
        public DateTimeExpression(object owner, XmlNode expressionNode) 
            : base(owner, expressionNode)
        {
        }
    }
}
