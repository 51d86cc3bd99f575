/*
 * Minimal component contract: a settable name plus its identity record.
 */
using ELROVAN.AutomationManager.Entities.Identification;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public interface IComponentBaseEntity
    {
        string Name { get; set; }
        IdentityInfo IdentityInfo { get; set; }
    }
}
