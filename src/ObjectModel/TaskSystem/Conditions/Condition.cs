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
			Operator = conditionNode.GetEnumNodeValueFromStringNode<ConditionOperator>("ConditionOperator", ConditionOperator.Or);
			Expressions = new List<Expression>();
			XmlNode expressionsNode = conditionNode.SelectSingleNode("Expressions");
			if (expressionsNode != null)
	    {
		    foreach (XmlNode child in expressionsNode.ChildNodes)
		    {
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
				SetParameter = conditionNode.GetBoolNodeValue("SetParameterTrueCopy", false),
				SetParameterName = conditionNode.GetNodeValue("SetParameterNameFalse"),
				SetParameterValue = conditionNode.GetNodeValue("SetParameterValueFalse")
			};
		}
	}
}
