/*
 * Exposes an existing MasterJobSchema as a WhatSettings template, handing its id, name, tasks and
 * runbook and project flags to the base.
 */
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    public class WhatEventJob : WhatSettings
    {
        public WhatEventJob(MasterJobSchema schema) : base(schema.ModuleId, schema.ModuleName, schema.Tasks, schema.IsRunbook, schema.IsProject)
        {

        }
    }
}
