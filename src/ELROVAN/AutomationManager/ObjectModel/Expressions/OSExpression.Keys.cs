using ELROVAN.AutomationManager.Common.OperatingSystem;

namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    public partial class OSExpression
    {
        /// <summary>
        /// Gets the Windows version of an agent's OS key; <see cref="OSVersionType.EarlierVersion"/> (0) when unknown.
        /// </summary>
        internal static OSVersionType OSKey2OSVersion(string key)
        {
            return string.IsNullOrEmpty(key) ? OSVersionType.EarlierVersion : OSManager.GetOSVersion(key);
        }
    }
}
