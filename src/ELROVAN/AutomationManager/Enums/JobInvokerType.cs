/*
 * What started a job; after InvokeUnknown at zero each member counts up by one, so InvokeModule is
 * 12.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum JobInvokerType
    {
        InvokeUnknown = 0,
        InvokeManual,
        InvokeRecurring,
        InvokeImage,
        InvokeTeam,
        InvokeELROVANPowerFuse,
        InvokeSnapshot,
        InvokeNewAgent,
        InvokeBoot,
        InvokeRunBook,
        InvokeELROVANOrchestra,
        InvokeProject,
        InvokeModule
    }
}
