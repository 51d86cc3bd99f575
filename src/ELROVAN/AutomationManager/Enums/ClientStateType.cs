/*
 * Client states; Online is an alias of Idle, so both compare equal.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum ClientStateType
    {
        Offline,
        Busy,
        Idle,
        Online = Idle,
    }
}
