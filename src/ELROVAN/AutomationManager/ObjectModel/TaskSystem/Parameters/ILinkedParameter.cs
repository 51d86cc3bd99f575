using System;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
    /// <summary>
    /// A parameter whose value is shared with the parameters it links to.
    /// </summary>
    public interface ILinkedParameter : IParameter, IParameterValueProvider
    {
        void Attach(IParameter parameter);
        void ApplyLinks();
        void UnapplyLinks();
        void RemoveLink(Guid referenceGuid);
    }
}
