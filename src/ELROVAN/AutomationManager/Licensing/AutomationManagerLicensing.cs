/*
 * Contract for the product license data source: beyond the base provider, it finds an attached
 * orchestration, reads the evaluation-mode flag, and reads or refreshes per-counter usage, each
 * returning a Result with values through out parameters; AddLicenseConsumers alone returns nothing
 * and takes MSP, orchestration and evaluation flags.
 */
using ELROVAN.AutomationManager.Licensing.Count;

namespace ELROVAN.AutomationManager.Licensing
{
    using ELROVAN.AutomationManager.Enums;
    using GalvoMex;
    using ELROVAN.Licensing;

    public interface IAutomationManagerLicenseProvider : ILicenseDataProvider<AutomationManagerLicense>
    {
        Result TryFindAttachedOrchestration(out bool found);
        Result TryGetEvalModeDBFlag(out ProductMode evalModeDBFlag);
        Result TryGetCounterUsedCount(AutomationManagerLicenseCount counter, out float usedCount);
        Result TryRefreshCounter(AutomationManagerLicenseCount counter);
        void AddLicenseConsumers(AutomationManagerLicenseCount count, bool isMSP, bool orchestrationFound, bool isEvaluation);
    }
}
