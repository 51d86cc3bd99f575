/*
 * Enabled, disabled, or GLOBAL; ENABLED is zero and the default.
 */
namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public enum EnabledDisabledType
    {
        ENABLED,
        DISABLED,
        GLOBAL
    }
}
