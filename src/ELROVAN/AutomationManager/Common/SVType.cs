/*
 * Single-bit uint flags for system and server roles, combined with bitwise OR; every member except
 * All is one bit, and All is a mask rather than a role.
 */
namespace ELROVAN.AutomationManager.Common
{
    [System.Flags]
    public enum SVType : uint
    {

        Workstation = 0x00000001,

        Server = 0x00000002,

        SQLServer = 0x00000004,

        DomainCtrl = 0x00000008,

        DomainBakctrl = 0x00000010,

        TimeSource = 0x00000020,

        AFP = 0x00000040,

        Novell = 0x00000080,

        DomainMember = 0x00000100,

        LocalListOnly = 0x40000000,

        PrintQServer = 0x00000200,

        DialinServer = 0x00000400,

        XenixServer = 0x00000800,

        ServerMFPN = 0x00004000,

        NT = 0x00001000,

        WFW = 0x00002000,

        ServerNT = 0x00008000,

        PotentialBrowser = 0x00010000,

        BackupBrowser = 0x00020000,

        MasterBrowser = 0x00040000,

        DomainMaster = 0x00080000,

        DomainEnum = 0x80000000,

        Windows = 0x00400000,

        /// <summary>
        /// All covers only bits 0x0001 to 0x8000, so masking with it drops PotentialBrowser and
        /// every higher flag, e.g. (MasterBrowser | Server) &amp; All gives Server.
        /// </summary>
        All = 0x0000FFFF,

        TerminalServer = 0x02000000,

        ClusterNT = 0x01000000,

        ClusterVSNT = 0x04000000
    }
}
