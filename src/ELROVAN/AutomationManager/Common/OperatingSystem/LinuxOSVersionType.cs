/*
 * Names Unix-family target systems; UNKNOWN is zero, so it is the default value.
 */
using System;

namespace ELROVAN.AutomationManager.Common.OperatingSystem
{
    public enum LinuxOSVersionType
    {
        UNKNOWN = 0,
        AnyVersion = 1,
        LinuxSuSe = 2,
        LinuxRedHat = 3,
        AIX = 4,
        LinuxUbuntu = 5,
        SunOS = 6
    }
}
