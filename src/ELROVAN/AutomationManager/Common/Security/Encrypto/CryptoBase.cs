using ELROVAN.AutomationManager.Common.Interfaces;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    /// <summary>
    /// Base class for crypto algorithms.
    /// </summary>
    public class CryptoBase
    {
        /// <summary>
        /// Default ctor.
        /// </summary>
        public CryptoBase()
        {
        }
    }
}
