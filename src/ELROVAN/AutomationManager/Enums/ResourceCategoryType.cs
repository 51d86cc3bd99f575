/*
 * Purposes a resource serves, with Unknown as the zero default.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum ResourceCategoryType
    {
        Unknown = 0,
        Resource = 1,
        DispatcherUpdate = 2,
        AgentUpdate = 3,
        ComponentUpdate = 4,
        Job = 5,
    }
}
