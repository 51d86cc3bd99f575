using System.Xml;
using ELROVAN.AutomationManager.Common.OperatingSystem;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// OSSuiteExpression class.
    /// </summary>
    public class OSSuiteExpression : Expression
    {
        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="expressionNode">Xml node representing this condition.</param>
        public OSSuiteExpression(object owner, XmlNode expressionNode) : 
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
            int searchValue = int.Parse(Value);
            int actualValue = 0;
            bool result = false;

            FullAgent agent = subject as FullAgent;

            // When no agent is given we are dealing with the agent we are running on
            if (agent != null)
            {
                actualValue = agent.FullEntity.ExtendedInfo.OSSuite;
            }
            else
            {
                actualValue = OSManager.GetOSSuite();
            }

            switch (Operator)
            {
                case "==":
                    result = ((searchValue & actualValue) > 0);
                    break;

                case "!=":
                    result = ((searchValue & actualValue) == 0);
                    break;
            }

            return result;
        }
    }
}
