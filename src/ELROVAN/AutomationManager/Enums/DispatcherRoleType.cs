/*
 * Byte-sized role bits a dispatcher combines by OR, e.g. GarbageCollector | TelemetryCollector =
 * 5.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum DispatcherRoleType : byte        
    {
        None                = 0x00,
        GarbageCollector    = 0x01,
        LicensingRole       = 0x02,
        TelemetryCollector  = 0x04
    }
}
