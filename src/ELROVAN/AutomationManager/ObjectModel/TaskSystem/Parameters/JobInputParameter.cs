/*
 * Groups the job parameters supplied for one task container of a job, along with its identifiers
 * and names; the constructor starts with an empty parameter list so readers can add to it
 * directly.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.ObjectModel.Expressions;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters
{
  public class JobInputParameter
  {
    #region "Properties"

    public Guid Identifier { get; set; }
    public string Type { get; set; }
    public Guid TaskContainerGuid { get; set; }
    public string TaskContainerName { get; set; }
    public Guid JobGuid { get; set; }
    public string JobName { get; set; }
    public List<JobParameter> JobParameters { get; set; }

    #endregion

    public JobInputParameter()
    {
      JobParameters = new List<JobParameter>();
    }
  }
}
