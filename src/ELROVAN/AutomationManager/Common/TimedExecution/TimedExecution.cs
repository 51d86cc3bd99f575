/*
 * Signature for work run on a timer, receiving its execution arguments.
 */
namespace ELROVAN.AutomationManager.Common.TimedExecution
{
    public delegate void TimedExecution(TimedExecutionArgs executionArgs);
}
