/*
 * Names Apple target systems; an unset field defaults to UNKNOWN.
 */
using System;

namespace ELROVAN.AutomationManager.Common.OperatingSystem
{
    public enum MacOSVersionType
    {
        UNKNOWN = 0,
        AnyVersion = 1,
        Darwin = 2
    }
}
