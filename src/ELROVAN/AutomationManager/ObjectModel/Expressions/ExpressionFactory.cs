/*
 * Maps an expression XML node to the Expression subclass that will evaluate it. The Type child
 * node picks the subclass, except that an owner that is an Evaluator forces an EvaluatorExpression
 * whatever the node says. Each subclass gets the same owner and node, and the base constructor
 * parses them into operand, operator, value and type. Types with no case here, Generic among them,
 * yield null, so callers must handle a null result.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Evaluators;
using GalvoMex;


namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// Expression Factory class.
    /// </summary>
    internal static class ExpressionFactory
    {
        /// <summary>
        /// Create a particular Condition based on the type.
        /// </summary>
        /// <param name="expressionNode">XmlNode element representing the condition type and content node.</param>
        /// <returns>
        /// Expression implementation - based on declared type.
        /// </returns>
        internal static Expression CreateExpression(object owner, XmlNode expressionNode)
        {
            // Generic is the default passed to the reader, and Generic has no case below, so it
            // ends in the null branch.
            ExpressionOperandType eof = XmlOperations.GetEnumNodeValueFromStringNode<ExpressionOperandType>(expressionNode, "Type", ExpressionOperandType.Generic, false);
            // This check runs after the read so that it overrides whatever Type the node declares.
            if (owner is Evaluator)
            {
                eof = ExpressionOperandType.Evaluator;
            }

            // Each case passes the owner and node through unchanged; the subclass constructor does
            // all parsing.
            switch (eof)
            {
                case ExpressionOperandType.Registry:
                    return new RegistryExpression(owner, expressionNode);

                case ExpressionOperandType.OS:
                    return new OSExpression(owner, expressionNode);

                case ExpressionOperandType.LinuxOS:
                    return new OSLinuxExpression(owner, expressionNode);

                case ExpressionOperandType.MacOS:
                    return new OSMacExpression(owner, expressionNode);

                case ExpressionOperandType.OSType:
                    return new OSTypeExpression(owner, expressionNode);

                case ExpressionOperandType.DateTime:
                    return new DateTimeExpression(owner, expressionNode);
       
                case ExpressionOperandType.EnvironmentVariable:
                    return new EnvironmentVariableExpression(owner, expressionNode);

                case ExpressionOperandType.ProcessorArchitecture:
                    return new ProcessorArchitectureExpression(owner, expressionNode);

                case ExpressionOperandType.BitVersion:
                    return new BitVersionExpression(owner, expressionNode);

                case ExpressionOperandType.ComputerFunction:
                    return new ComputerFunctionExpression(owner, expressionNode);

                case ExpressionOperandType.Parameter:
                    return new ParameterExpression(owner, expressionNode);

                case ExpressionOperandType.FQDN:
                    return new FDQNExpression(owner, expressionNode);

                case ExpressionOperandType.OSSuite:
                    return new OSSuiteExpression(owner, expressionNode);

                case ExpressionOperandType.FileVersion:
                    return new FileVersionExpression(owner, expressionNode);

                case ExpressionOperandType.FileExists:
                    return new FileExistsExpression(owner, expressionNode);

                case ExpressionOperandType.FolderExists:
                    return new FolderExistsExpression(owner, expressionNode);

                case ExpressionOperandType.IP:
                    return new IPAddressExpression(owner, expressionNode);

                case ExpressionOperandType.MacAddress:
                    return new MACAddressExpression(owner, expressionNode);

                case ExpressionOperandType.PreviousTaskStatus:
                    return new PreviousTaskStatusExpression(owner, expressionNode);

                case ExpressionOperandType.FirstDispatcherAccess:
                    return new FirstDispatcherAccessExpression(owner, expressionNode);

                case ExpressionOperandType.Evaluator:
                    return new EvaluatorExpression(owner, expressionNode);

                // Unmatched types return null rather than throwing.
                default:
                    return null;
            }
        }
    }
}
