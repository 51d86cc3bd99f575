/*
 * Component kinds, Agent first at zero and Unknown last.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum ComponentType
    {
        Agent = 0,
        Dispatcher = 1,   
        Console = 2,
        Deployer = 3,
        UpgradePack = 4,
        Unknown = 5
    }
}
