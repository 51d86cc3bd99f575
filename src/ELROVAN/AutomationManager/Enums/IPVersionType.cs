/*
 * IP protocol versions, IPv4 being zero and the default.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum IPVersionType
    {
        IPv4 = 0,
        IPv6 = 1,
    }
}
