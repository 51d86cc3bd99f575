// ReSharper disable once CheckNamespace
namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    /// <summary>
    /// Holds four flags, all false by default; Parameter's XML constructor reads each with false as
    /// the fallback.
    /// </summary>
    public class ParameterInputOptions
    {
        public bool Confirm { get; set; }

        public bool Force { get; set; }

        public bool Required { get; set; }

        public bool Validation { get; set; }
    }
}
