/*
 * Combinable bit flags stored on master jobs and job schedules; None is an alias of NoFlags
 * (zero).
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ELROVAN.AutomationManager.Entities.Jobs
{
    [Flags]
    public enum MasterJobFlags
    {
        NoFlags = 0,
        LaunchWindowFailJob = 0x01,
        LaunchWindowOverrideWindow = 0x02,
        LaunchWindowWaitForNext = 0x04,
        None = NoFlags,
    }
}
