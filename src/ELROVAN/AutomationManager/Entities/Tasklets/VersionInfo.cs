using System;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class VersionInfo
    {
        #region Properties

        /// <summary>
        /// Version
        /// </summary>
        public Int32 Version { get; set; }

        /// <summary>
        /// Minimum auto upgradeable version
        /// </summary>
        public Int32 MinimumAutoUpgradableVersion { get; set; }

        /// <summary>
        /// Last modified on
        /// </summary>
        public DateTime LastModifiedOn { get; set; }
        #endregion
    }
}
