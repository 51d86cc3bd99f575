/*
 * Holds one outcome of a condition: the action type and an optional parameter assignment, and can
 * tell whether that assignment's value refers to a given parameter.
 */
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions
{
	public class ConditionAction
	{
		public ConditionActionType Action { get; set; }
		public bool SetParameter { get; set; }
		public string SetParameterName { get; set; }
		public string SetParameterValue { get; set; }

		public bool IsParameterUsed(IParameter parameter)
		{
			bool result = false;
			if (SetParameter)
			{
				// Case-insensitive substring search for the parameter's reference format; without
				// SetParameter the answer is false.
				result = SetParameterValue.Contains(parameter.ReferenceFormat, System.StringComparison.OrdinalIgnoreCase);
			}
			return result;
		}
	}
}
