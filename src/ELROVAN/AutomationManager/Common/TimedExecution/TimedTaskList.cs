/*
 * Holds a list of timed tasks, and sorting it puts the soonest due task first.
 */
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.Common.TimedExecution
{
  internal class TimedTaskList : List<TimedTask>
  {
    public TimedTaskList()
    {
    }
  }
}
