/*
 * Names Windows suite and edition markers as distinct bits of a uint, so one value can carry
 * several.
 */
namespace ELROVAN.AutomationManager.Common
{
    /// <summary>
    /// Members combine by OR: WindowsServerEnterpriseEdition | BackOfficeComponentsInstalled gives
    /// 0x6, and HasFlag tests each bit.
    /// </summary>
    [System.Flags]
    public enum OSSuite : uint
    {

        BackOfficeComponentsInstalled = 0x00000004,

        WindowsServerWebEdition = 0x00000400,

        WindowsServerComputeClusterEdition = 0x00004000,

        WindowsServerDatacenterEdition = 0x00000080,

        WindowsServerEnterpriseEdition = 0x00000002,

        WindowsXPEmbedded = 0x00000040,

        WindowsHomeEdition = 0x00000200,

        WindowsSmallBusinessServer = 0x00000001,

        WindowsSmallBusinessRestrictedServer = 0x00000020,

        WindowsStorageServer = 0x00002000
    }
}
