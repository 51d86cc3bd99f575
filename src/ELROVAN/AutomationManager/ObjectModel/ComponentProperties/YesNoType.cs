/*
 * Yes, no, or GLOBAL; YES is zero and the default.
 */
namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public enum YesNoType
    {
        YES,
        NO,
        GLOBAL
    }
}
