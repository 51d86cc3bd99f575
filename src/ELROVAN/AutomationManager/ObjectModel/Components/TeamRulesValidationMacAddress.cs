/*
 * Checks whether any of an agent's MAC addresses satisfies the expressions of this validator's
 * operand type, and adds one to SuccessCount or FailCount per applicable call. It splits the
 * semicolon-separated list and tests each trimmed address against all expressions of the matching
 * Type. It stops at the first address that satisfies the operator. It returns whether any
 * expression applied, not whether one matched.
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
	#region TeamRulesValidationMacAddress

	public class TeamRulesValidationMacAddress : TeamRulesValidation
	{
		#region Constructor(s)

		public TeamRulesValidationMacAddress(ExpressionOperandType type) : base(type)
		{
		}

		#endregion

		#region Overrides of TeamRulesValidation

		public override bool Apply(Agent agent, List<Expression> expressions, ConditionOperator ruleOperator)
		{
			var success = false;
			var equals = false;
			try
			{
				if (agent is FullAgent)
				{
					var entities = (agent as FullAgent).FullEntity.NetworkInfo.MACAddresses.Split(';');
                    for (int i = 0; i < entities.Length; )
					{
						equals = false;

						var equalCount = 0;
                        var notEqualCount = 0;
						var entity = entities[i];
						foreach (var expression in expressions)
						{
							if (expression.Type != Type)
								continue;

                            success = true;
                            // Trimming lets a list written with spaces after the semicolons still
                            // match. This is the only step that differs from the IP check.
                            if (expression.IsValid(entity.Trim()))
                            {
                                equalCount++;
                            }
                            else
                            {
                                notEqualCount++;
                            }
						}

						// Example with Or, addresses "a; b" and two expressions of this Type. For
						// a, both fail, so equals is false. For b, one passes, so equals is true,
						// the loop breaks and SuccessCount is incremented.
						if (equalCount > 0 || notEqualCount > 0)
						{
							if (ruleOperator == ConditionOperator.Or)
								equals = equalCount > 0;
							else if (ruleOperator == ConditionOperator.And)
								equals = (notEqualCount == 0);
						}

					    if (equals)
							break;
                        i++;
                    }
					// The loop runs at least once, because even an empty string splits into one
					// entry. Success is then fixed by whether any expression had this Type.
					if (success)
					{
						if (equals)
							SuccessCount++;
						else
							FailCount++;
					}
				}
			}
			catch (Exception ex)
			{
				ELROVANDiagnostics.TraceError("Error occured in evaluating rule : {0}", ex.Message);
			}
			return success;
		}

		#endregion
	}
	#endregion
}
