/*
 * Represents a resource of the Resource category: the parameterless constructor passes
 * ResourceCategoryType.Resource to BaseResourceEntity and adds a ResourceType field.
 */
#region Directives
using System;

using ELROVAN.AutomationManager;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
#endregion

namespace ELROVAN.AutomationManager.Entities.Resources
{
    [Serializable]
    public class ResourceEntity : BaseResourceEntity
    {
        public ResourceTypes ResourceType { get; set; }
        public ResourceEntity() : base(ResourceCategoryType.Resource) { }
    }
}
