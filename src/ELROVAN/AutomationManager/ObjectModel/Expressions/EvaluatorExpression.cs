#region

using System;
using System.Xml;
using GalvoMex;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Evaluators;

#endregion

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    ///     EvaluatorExpression is an <see cref="Expression" /> that checks against some other run-time values (such as a
    ///     registry key)
    /// </summary>
    public class EvaluatorExpression : Expression
    {
        #region Constructors

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="expressionNode"></param>
        public EvaluatorExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Checks the operand against the run-time value
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        public override bool IsValid(object subject)
        {
            /*
             * An Evaluator Expression compares the Value to an Operand gathered at run-time.
             * Evaluator Expressions are used e.g. when checking against specific registry
             * settings or checking certain Computer details.
             */
            var agentValue = GetAgentValue();
            if (agentValue == null) return false;
            if (Value == null) return false;
            var stringValue = Value.Trim().ToUpper();
            var current = agentValue.Trim().ToUpper();

            switch (Operator)
            {
                case "EQ":
                    return current.Equals(stringValue);
                case "LT":
                    return current.CompareTo(stringValue) < 0;
                case "GT":
                    return current.CompareTo(stringValue) > 0;
                case "LE":
                    return current.CompareTo(stringValue) <= 0;
                case "GE":
                    return current.CompareTo(stringValue) >= 0;
                case "NEQ":
                    return !current.Equals(stringValue);
                case "LIKE":
                    return StringLike.Like(current, stringValue, StringLike.CompareMethod.Text);
                case "NOTLIKE":
                    return !StringLike.Like(current, stringValue, StringLike.CompareMethod.Text);
            }

            return false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Uses an XPATH expression to match a run-time value
        /// </summary>
        /// <returns></returns>
        private string GetAgentValue()
        {
            var match = ((Evaluator) Owner)
                .QueryResultsXml.SelectSingleNode("//Evaluator[@requestValue=\"" + Operand + "\"]");
            if (match == null) return string.Empty;
            return match.NextSibling != null ? match.NextSibling.InnerText : string.Empty;
        }

        #endregion
    }
}
