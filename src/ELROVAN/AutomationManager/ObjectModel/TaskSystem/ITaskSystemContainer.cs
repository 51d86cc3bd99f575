using System;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    /// <summary>
    /// A task system member that holds other members and parameters.
    /// </summary>
    public interface ITaskSystemContainer : ITaskSystemMember
    {
        TaskSystemMemberList<ITaskSystemMember> Members { get; }
        TaskSystemMemberList<IParameter> Parameters { get; }
        Guid JobGuid { get; }
        string JobName { get; }
        Guid RowGuid { get; }
    }
}
