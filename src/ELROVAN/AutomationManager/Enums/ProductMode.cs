/*
 * Product mode; Undefined aliases Unknown at -1, and Full is zero.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum ProductMode
    {
        Unknown = -1,
        Full = 0,
        PoSh = 1,
        Undefined = Unknown,
    }
}
