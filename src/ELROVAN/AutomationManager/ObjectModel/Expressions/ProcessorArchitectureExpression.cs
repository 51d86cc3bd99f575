using System;
using System.Xml;
using ELROVAN.AutomationManager.Common.OperatingSystem;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;


namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// ProcessorArchitectureExpression class.
    /// </summary>
    public class ProcessorArchitectureExpression : Expression
    {
        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="owner">Owner task/context/parameter reader/...</param>
        /// <param name="expressionNode">Xml node representing this condition.</param>
        public ProcessorArchitectureExpression(object owner, XmlNode expressionNode): 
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
            int searchValue = int.Parse(this.Value);
            int actualValue = 0;
            bool result = false;
            FullAgent agent = subject as FullAgent;

            // When no agent is given we are dealing with the agent we are running on
            if (agent != null)
            {
                actualValue = agent.FullEntity.ExtendedInfo.ProcessorArchitecture;
            }
            else
            {
                actualValue = OSManager.GetProcessorArchitecture();
            }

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
