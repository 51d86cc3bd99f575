/*
 * Kinds of resource an entity can represent, numbered from zero.
 */
namespace ELROVAN.AutomationManager.Entities.Resources
{
    public enum ResourceTypes
    {
        Database = 0,
        FileShare = 1,
        FTP = 2,
        ResourcePackage = 3,
        HTTP = 4
    }
}
