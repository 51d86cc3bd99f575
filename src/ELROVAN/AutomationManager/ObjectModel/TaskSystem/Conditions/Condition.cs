/*
 * Builds a condition from its XML node: an enabled flag, a combining operator, the child
 * expressions and two actions. ActionTrue is read from the nodes ending in True and Action from
 * those ending in False. Evaluate combines the expressions' IsValid results by And or Or.
 * EvaluateAndTakeAction evaluates with no subject, traces the outcome, and passes it through
 * CalculateAction and SetParameter to yield the action type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Expressions;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions
{
  public class Condition : ExpressionContainerBase
  {
		public Condition(XmlNode conditionNode)
	  {
			Xml = conditionNode;
			Enabled = conditionNode.GetBoolNodeValue("Enabled", false);
			// Defaults to Or, so without this node a single valid expression is enough.
			Operator = conditionNode.GetEnumNodeValueFromStringNode<ConditionOperator>("ConditionOperator", ConditionOperator.Or);
			Expressions = new List<Expression>();
			XmlNode expressionsNode = conditionNode.SelectSingleNode("Expressions");
			if (expressionsNode != null)
	    {
		    foreach (XmlNode child in expressionsNode.ChildNodes)
		    {
					// Children for which the factory returns null are left out rather than added,
					// so the list can be shorter than the child count.
					Expression expression = ExpressionFactory.CreateExpression(this, child);
			    if (expression != null)
				    Expressions.Add(expression);
		    }
	    }

			When = conditionNode.GetEnumNodeValueFromStringNode<ConditionWhen>("When", ConditionWhen.True);
		  ActionTrue = new ConditionAction
		  {
			  Action = conditionNode.GetEnumNodeValue<ConditionActionType>("ConditionActionTrue", ConditionActionType.TakeNoAction),
			  SetParameter = conditionNode.GetBoolNodeValue("SetParameterTrue", false),
			  SetParameterName = conditionNode.GetNodeValue("SetParameterNameTrue"),
			  SetParameterValue = conditionNode.GetNodeValue("SetParameterValueTrue")
		  };

			Action = new ConditionAction
			{
				Action = conditionNode.GetEnumNodeValue<ConditionActionType>("ConditionActionFalse", ConditionActionType.TakeNoAction),
				SetParameter = conditionNode.GetBoolNodeValue("SetParameterFalse", false),
				SetParameterName = conditionNode.GetNodeValue("SetParameterNameFalse"),
				SetParameterValue = conditionNode.GetNodeValue("SetParameterValueFalse")
			};
		}

		/// <summary>
		/// Evaluates the expressions (joined by the condition operator) on the local machine.
		/// </summary>
		public bool Evaluate(object subject)
		{
			// A condition with no expressions counts as true under either operator.
			if (Expressions.Count == 0)
				return true;

			// And needs every expression valid; any other operator needs just one. Both stop
			// early: TrueForAll at the first false, Exists at the first true, so later IsValid
			// calls may not run.
			return Operator == ConditionOperator.And
				? Expressions.TrueForAll(e => e.IsValid(subject))
				: Expressions.Exists(e => e.IsValid(subject));
		}

		/// <summary>
		/// Evaluates the condition, sets the parameter its action names and returns the action to take.
		/// </summary>
		/// <param name="parameterSet">True when the action set a parameter.</param>
		public ConditionActionType EvaluateAndTakeAction(out bool parameterSet)
		{
			// Evaluated with a null subject, so every expression receives no object.
			bool result = Evaluate(null);
			ELROVANDiagnostics.Trace(string.Format("  Condition '{0}' evaluated: {1}", Guid, result));

			// The boolean result selects the action, parameter name and value; SetParameter then
			// applies them and reports through parameterSet.
			CalculateAction(result, out ConditionActionType action, out string parameterName, out string parameterValue);
			SetParameter(parameterName, parameterValue, out parameterSet);

			return action;
		}
	}
}
