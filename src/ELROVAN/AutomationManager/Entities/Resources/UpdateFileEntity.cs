/*
 * Describes an update file resource. Unlike ResourceEntity it has no parameterless constructor, so
 * every caller must choose the ResourceCategoryType passed to BaseResourceEntity.
 */
#region Directives
using System;
using GalvoMex;
using ELROVAN.AutomationManager.Enums;
#endregion

namespace ELROVAN.AutomationManager.Entities.Resources
{
    [Serializable]
    public class UpdateFileEntity : BaseResourceEntity
    {
        #region Enums
        /// <summary>
        /// Members after NotSpecified take 1 to 6 in declaration order (Console is 1, Shared is 6),
        /// so inserting a member shifts the numbers of those after it.
        /// </summary>
        public enum UpdateFileType
        {
            NotSpecified = 0,
            Console,
            Dispatcher,
            Agent,
            Deployment,
            SharedSystem,
            Shared
        }
        #endregion
        #region Properties
        public string Path { get; set; }
        public UpdateFileType UpdateType { get; set; }
        public string DateTimeHEX { get; set; }
        public Guid ProductCode { get; set; }
        #endregion
        #region Constructors
        public UpdateFileEntity(ResourceCategoryType category) : base(category) { }
        #endregion        
    }
}
