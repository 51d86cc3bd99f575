/*
 * Pairs a run's arguments with the worker's cancel flag as the worker's result.
 */
namespace ELROVAN.AutomationManager.Common.TimedExecution
{
  public class TimedExecutionResult
  {
    public TimedExecutionArgs ExecutionArgs { get; set; }
    public bool ExecutionCanceled { get; set; }
  }
}
