// ReSharper disable once CheckNamespace
namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    public class ParameterInputTiming
    {
        /// <summary>
        /// Gets the configuration for the "prompt for value when importing a building block" feature.
        /// </summary>
        public InputTimingSetting ImportBuildingBlockSetting { get; private set; } = new InputTimingSetting();

        /// <summary>
        /// Gets the configuration for the "prompt for value when scheduling a job" feature.
        /// </summary>
        public InputTimingSetting ScheduleJobSetting { get; private set; } = new InputTimingSetting();
    }
}
