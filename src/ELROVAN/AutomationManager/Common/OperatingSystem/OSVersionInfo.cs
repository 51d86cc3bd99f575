using System;

namespace ELROVAN.AutomationManager.Common.OperatingSystem
{
    /// <summary>
    /// OS Version Info struct
    /// </summary>
    public struct OSVersionInfo
    {
        /// <summary>
        /// version
        /// </summary>
        public OSVersionType Version
        {
            get;
            set;
        }

        /// <summary>
        /// the service pack
        /// </summary>
        public int ServicePack
        {
            get;
            set;
        }

        /// <summary>
        /// Bit Version. x86 = 32, x64 = 64
        /// </summary>
        public int BitVersion
        {
            get;
            set;
        }
    }
}
