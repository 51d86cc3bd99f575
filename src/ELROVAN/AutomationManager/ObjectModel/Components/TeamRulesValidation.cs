/*
 * Base of the team rule checks. Each instance keeps the operand type it was made for and counters
 * of successes and failures, both starting at zero. Deriving classes decide in Apply whether an
 * agent passes a list of expressions joined by an operator.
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
	public abstract class TeamRulesValidation
	{
		#region Constructor(s)

		protected TeamRulesValidation(ExpressionOperandType type)
		{
            Type = type;
            SuccessCount = 0;
            FailCount = 0;
        }

		#endregion

		#region Properties

		protected ExpressionOperandType Type { get; set; }

        public int SuccessCount { get; set; }

        public int FailCount { get; set; }
        #endregion

        #region Abstract members

        public abstract bool Apply(Agent agent, List<Expression> expressions, ConditionOperator ruleOperator);

		#endregion
	}
}
