#region

using System;
using System.Xml;
using GalvoMex;

#endregion

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    ///     Environment Variable is an <see cref="Expression" /> that compares a value to a run-time environment variable
    /// </summary>
    public class EnvironmentVariableExpression : Expression
    {
        #region Constructors

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="expressionNode"></param>
        public EnvironmentVariableExpression(object owner, XmlNode expressionNode) : base(owner, expressionNode)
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
             * An Environment Variable Expression compares the Value to an Operand containing
             * an environment variable. Environment Variable Expressions return false if they
             * resolve to NULL.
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
        ///     Gets the value of an enrivonment variable
        /// </summary>
        /// <returns></returns>
        private string GetAgentValue()
        {
            return Operand != null ? Environment.GetEnvironmentVariable(Operand) : string.Empty;
        }

        #endregion
    }
}
