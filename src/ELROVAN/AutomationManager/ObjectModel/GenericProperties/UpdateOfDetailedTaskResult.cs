/*
 * When detailed task results are updated: per job or per task.
 */
namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{

    public enum UpdateOfDetailedTaskResult
    {
        OnJobCompletion = 0,
        OnTaskCompletion = 1
    }
}
