namespace ELROVAN.AutomationManager.Common.OperatingSystem
{
    public enum OSVersionType
    {
        EarlierVersion = 0,
        MicrosoftWindows2000,       // NT 5.0
        MicrosoftWindowsXP,         // NT 5.1
        MicrosoftWindowsServer2003, // NT 5.2
        MicrosoftWindowsServer2003R2, // NT 5.2 but server 2003 R2
        MicrosoftWindowsVista,      // NT 6.0 Vista
        MicrosoftWindowsServer2008, // NT 6.0 Server 2008 (release version 6.0; build 6002)
        MicrosoftWindows7,          // NT 6.1 (Build 7600)
        MicrosoftWindowsServer2008R2,   // NT 6.1 (Build 7600)
        MicrosoftWindows8,          // NT 6.2
        MicrosoftWindowsServer2012, // NT 6.2
        MicrosoftWindows81,         // NT 6.3
        MicrosoftWindowsServer2012R2,   // NT 6.3
        MicrosoftWindows10,         // NT 10.0 Client
        MicrosoftWindowsServer2016, // NT 10.0 Server
        LaterVersion,
        AnyVersion
    }
}
