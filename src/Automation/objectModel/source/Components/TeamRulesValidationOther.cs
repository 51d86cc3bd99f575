using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Expressions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;
using ELROVAN.Resource;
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
	}
	#endregion
}
