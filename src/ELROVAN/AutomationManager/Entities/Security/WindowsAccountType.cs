/*
 * Kind of Windows account; Wisdom sits at -1, below Domain's zero.
 */
namespace ELROVAN.AutomationManager.Entities.Security
{
    public enum WindowsAccountType
    {
        Wisdom = -1,
        Domain = 0,
        Local = 1,
        Unknown = 2
    }
}
