/*
 * Evaluates the expressions of this validator's operand type against the agent object itself
 * rather than a list of addresses. Each applicable call adds to either SuccessCount or FailCount.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Expressions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;
using ELROVAN.ServiceAccess;


namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	#region TeamRulesValidationOther

	public class TeamRulesValidationOther : TeamRulesValidation
	{
		#region Constructor(s)

		public TeamRulesValidationOther(ExpressionOperandType type) : base(type)
		{
		}

		#endregion

		#region Overrides of TeamRulesValidation

		/// <summary>
		/// Evaluates the expressions of this type with the agent as subject and counts a success or a failure.
		/// </summary>
		public override bool Apply(Agent agent, List<Expression> expressions, ConditionOperator ruleOperator)
		{
			var success = false;
			try
			{
				var equalCount = 0;
				var notEqualCount = 0;
				foreach (var expression in expressions)
				{
					if (expression.Type != Type)
						continue;

					success = true;
					if (expression.IsValid(agent))
						equalCount++;
					else
						notEqualCount++;
				}

				if (success)
				{
					// Any operator other than Or is treated as And. With three expressions where
					// one fails, Or gives true and And gives false.
					var equals = ruleOperator == ConditionOperator.Or ? equalCount > 0 : notEqualCount == 0;
					if (equals)
						SuccessCount++;
					else
						FailCount++;
				}
			}
			catch (Exception ex)
			{
				// An exception skips the counters, but it can still return true if an expression
				// had already applied.
				ELROVANDiagnostics.TraceError("Error occured in evaluating rule : {0}", ex.Message);
			}
			return success;
		}

		#endregion
	}
	#endregion
}
