/*
 * Trust setting states, DISABLED being zero and the default.
 */
namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public enum TrustSettingStateType
    {
        DISABLED,
        CONFIGURABLE,
        ENABLED
    }
}
