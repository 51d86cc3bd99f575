/*
 * Ways to identify a component: GUID, MAC address or NetBIOS name.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum IdentificationMethodType
    {
        GUID = 0,
        MACADDRESS = 1,
        NETBIOSNAME = 2
    }
}
