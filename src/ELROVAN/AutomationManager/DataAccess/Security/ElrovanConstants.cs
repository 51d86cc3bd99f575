namespace ELROVAN.AutomationManager.DataAccess.Security
{
    internal static class ElrovanConstants
    {
        /// <summary>The legacy (Ex) key of the old crypto, as the parameter passwords use it.</summary>
        public const long CRYPTOKEY = 19700219;
    }
}
