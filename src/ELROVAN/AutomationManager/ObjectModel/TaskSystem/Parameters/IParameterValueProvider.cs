namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    /// <summary>
    /// Provides values to, and takes values from, the parameters linked to it.
    /// </summary>
    public interface IParameterValueProvider
    {
        object ProvideValues(IParameter parameter);
        void ProcessValues(ParameterValues values);
    }
}
