using System;
using System.Xml;
using ELROVAN.AutomationManager.Common.OperatingSystem;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// OSTypeExpression class.
    /// </summary>
    public class OSTypeExpression : Expression
    {
        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="expressionNode">Xml node representing this condition.</param>
        public OSTypeExpression(object owner, XmlNode expressionNode): 
            base(owner, expressionNode)
        {
        }

        /// <summary>
        /// Validate this condition.
        /// </summary>
        /// <param name="subject">Subject under test (<see cref="FullAgent" />)</param>
        /// <returns>True if condition validated</returns>
        public override bool IsValid(object subject)
        {
            string actualValue = string.Empty;
            string searchValue = null;
            bool result = false;

            FullAgent agent = subject as FullAgent;
            if (agent == null)
            {
                // When no agent is given we are dealing with the agent we are running on
                actualValue = OSManager.GetOsType();
                if (actualValue == null)
                {
                    return false;
                }
                actualValue = actualValue.Trim().ToUpper();
            }
            else
            {
                if ((agent.FullEntity.ExtendedInfo != null) && (agent.FullEntity.ExtendedInfo.OSType != null))
                {
                    actualValue = agent.FullEntity.ExtendedInfo.OSType.Trim().ToUpper();
                }
            }

            if (Value == null)
            {
                return false;
            }
            searchValue = Value.Trim().ToUpper();

            switch (Operator)
            {
                case "==":
                    result = searchValue.Equals(actualValue);
                    break;
                case "!=":
                    result = !searchValue.Equals(actualValue);
                    break;
            }

            return result;
        }
    }
}
