/*
 * Agent auto-update choices, Enabled being zero and default.
 */
namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{

    public enum AutoUpdateAgent // translated to strings
    {
        Enabled = 0,
        Disabled = 1,
        Never = 2
    }
}
