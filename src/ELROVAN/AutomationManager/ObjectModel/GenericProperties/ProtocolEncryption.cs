/*
 * How agent protocol encryption is applied; Dispatcher is zero.
 */
namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{

    public enum ProtocolEncryption
    {
        Dispatcher = 0,
        Force = 1,
        Disabled = 2
    }
}
