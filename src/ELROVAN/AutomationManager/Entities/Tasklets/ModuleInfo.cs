using System;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class ModuleInfo
    {
        #region Properties

        /// <summary>
        /// Module guid
        /// </summary>
        public Guid ModuleIdentifier { get; set; }

        /// <summary>
        /// module name
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Module root folder
        /// </summary>
        public string ModuleFolderPath { get; set; }

        #endregion
    }
}
