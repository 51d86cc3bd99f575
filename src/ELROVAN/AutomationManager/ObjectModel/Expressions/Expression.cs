using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.Base;
using ELROVAN.AutomationManager.ObjectModel.Nodes;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Contexts;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Evaluators;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using GalvoMex;


namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// Expression class.
    /// </summary>
    public abstract class Expression
    {
        // Operators of the FQDN and IP address expressions.
        protected const string compareexactmatchstring = "==";
        protected const string smallerthanstring = "<";
        protected const string biggerthanstring = ">";
        protected const string smallereqstring = "<=";
        protected const string biggereqstring = ">=";
        protected const string notequalstring = "!=";
        protected const string likestring = "LIKE";
        protected const string notlikestring = "NOTLIKE";
        /// <summary>In the same subnet (the value holds address and subnet mask).</summary>
        protected const string exactmatchspaceerstring = "SUBNET";

        /// <summary>
        /// Gets the Xml element.
        /// </summary>
        /// <value>Xml element</value>
        public XmlNode Xml { get; private set; }

        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>Content owner</value>
        public object Owner { get; private set; }

        /// <summary>
        /// Gets / sets the operand.
        /// </summary>
        /// <value>Operand</value>
        public string Operand { get; set; }

        /// <summary>
        /// Gets the operator.
        /// </summary>
        /// <value>Operator</value>
        protected string Operator { get; private set; }

        /// <summary>
        /// Gets / sets the value.
        /// </summary>
        /// <value>Value</value>
        public string Value { get; set; }

        /// <summary>
        /// Gets / sets the description format.
        /// </summary>
        /// <value>Description format</value>
        protected bool IsStandardFormat { get; private set; }

        /// <summary>
        /// Gets the expression operand type.
        /// </summary>
        /// <value>Expression operand type</value>
        public ExpressionOperandType Type { get; private set; }

        /// <summary>
        /// Gets / sets whether or not the value has been passed.
        /// </summary>
        /// <value>Passed indicator</value>
        public bool IsPassed
        {
            get
            {
                return (this.Xml != null) && XmlOperations.GetBoolAttributeValue(this.Xml, "passed", false);
            }

            set
            {
                if (this.Xml != null)
                {
                    XmlOperations.SetBoolAttributeValue(this.Xml, "passed", value);
                }
            }
        }

        /// <summary>
        /// Gets the unique GUID for this expression.
        /// </summary>
        /// <value>GUID</value>
        private System.Guid Guid { get; set; }

        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="expressionNode">Xml node representing this condition.</param>
        public Expression(object owner, XmlNode expressionNode)
        {
            // Create the Expression
            if (expressionNode != null)
            {
                if (XmlOperations.NodeExist(expressionNode, "Operand"))
                {
                    this.Operand = XmlOperations.GetStringNodeValue(expressionNode, "Operand", string.Empty, false);
                }
                else
                {
                    this.Operand = string.Empty;
                }

                if (XmlOperations.NodeExist(expressionNode, "PassedXmlNode"))
                {
                    this.Xml = expressionNode.SelectSingleNode("PassedXmlNode");
                }

                this.Operator = XmlOperations.GetStringNodeValue(expressionNode, "Operator", string.Empty, false);
                this.Value = XmlOperations.GetStringNodeValue(expressionNode, "Value", string.Empty, false);
                this.IsStandardFormat = XmlOperations.GetBoolNodeValue(expressionNode, "IsStandardFormat", false, false);
                this.Type = this.GetExpressionType(expressionNode);
            }

            this.Owner = owner;
        }

        /// <summary>
        /// Validate this condition.
        /// </summary>
        /// <param name="subject">Subject under test (<see cref="IExecutionContext" />)</param>
        /// <returns>True if condition validated</returns>
        public abstract bool IsValid(object subject);

        /// <summary>
        /// Check whether this expression uses the given parameter.
        /// </summary>
        /// <param name="parameter">Parameter to check.</param>
        /// <returns>True, if uses parameter; false otherwise.</returns>
        public bool IsParameterUsed(IParameter parameter)
        {
            bool result = false;

            if (!this.IsPassed)
            {
                result = string.Equals(this.Operand, parameter.Name, System.StringComparison.OrdinalIgnoreCase) |
                    (this.Value?.Contains(parameter.ReferenceFormat, System.StringComparison.OrdinalIgnoreCase) == true);
            }

            return result;
        }

        /// <summary>
        /// Validate this condition.
        /// </summary>
        /// <returns>True if condition validated</returns>
        public bool IsValid() { return this.IsValid(null); }

        /// <summary>
        /// Gets the expression type/operand type attribute.
        /// </summary>
        /// <param name="expressionNode">XmlNode.</param>
        /// <returns>ExpressionOperandType</returns>
        private ExpressionOperandType GetExpressionType(XmlNode expressionNode)
        {
            ExpressionOperandType type = ExpressionOperandType.Generic;

            if (XmlOperations.NodeExist(expressionNode, "Type"))
            {
                type = XmlOperations.GetEnumNodeValueFromStringNode<ExpressionOperandType>(expressionNode, "Type", ExpressionOperandType.Generic, false);
            }

            return type;
        }
    }
}
