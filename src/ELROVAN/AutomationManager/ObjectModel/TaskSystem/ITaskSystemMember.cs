using System;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    /// <summary>
    /// A member of the task system (runbook, runbook job, project, module, task or parameter).
    /// </summary>
    public interface ITaskSystemMember
    {
        ParentAssociation Container { get; set; }
        Guid Key { get; }
        string Name { get; }
        string Type { get; }
        string UniqueName { get; }

        void VerifyParameterUsage(IParameter parameter);
    }
}
