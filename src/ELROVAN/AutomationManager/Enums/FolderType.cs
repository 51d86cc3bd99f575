/*
 * Kinds of folder tree, numbered from one so zero names none.
 */
namespace ELROVAN.AutomationManager.Enums
{

    public enum FolderType
    {
        Modules = 1,
        Resources = 2,
        Projects = 3,
        CustomProperties = 4,
        Runbooks = 5,
        Team = 6
    }
}
