/*
 * Kinds of license count, Total being the last at four.
 */
namespace ELROVAN.AutomationManager.Licensing.Count
{
    public enum LicenseCountType
    {
        Unknown = 0,
        Regular = 1,
        OEMCSC = 2,
        Complimentary = 3,
        Total = 4
    }
}
