/*
 * Holds two flags, Value and ShowPrevious, both true until changed.
 */
namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
	public class InputTimingSetting
	{
		public bool Value { get; set; }
		public bool ShowPrevious { get; set; }

		public InputTimingSetting()
		{
			Value = true;
			ShowPrevious = true;
		}
	}
}
