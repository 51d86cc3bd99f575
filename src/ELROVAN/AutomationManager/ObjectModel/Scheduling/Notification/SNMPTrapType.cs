/*
 * SNMP trap kinds: job notification or generic, from one.
 */
namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification
{
    public enum SNMPTrapType
    {
        JobNotification = 1,
        Generic = 2,
    }
}
