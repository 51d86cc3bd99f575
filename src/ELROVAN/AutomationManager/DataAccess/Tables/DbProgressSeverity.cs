/*
 * Severity of a stored progress entry; Info is zero.
 */
namespace ELROVAN.AutomationManager.DataAccess.Tables
{
    public enum DbProgressSeverity
    {
        Info = 0,
        Error = 1,
    }
}
