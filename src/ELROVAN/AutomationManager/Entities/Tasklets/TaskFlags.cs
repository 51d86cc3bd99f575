/*
 * Each value is a distinct bit, so a task can carry several, e.g. Windows | Tasklet = 9.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public enum TaskFlags
    {
        None = 0,
        Windows = 1,
        Linux_Unix = 2,
        Apple = 4,
        Tasklet = 8,
        RequiresResource = 16,
        HasPrerequisites = 32,
        EasterEgg = 64,
        Development = 128,
        ELROVANTasklet = 256,
        Obsolete = 512
    }
}
