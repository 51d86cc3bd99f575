/*
 * Extends ResourceEntity with file details, so it inherits the Resource category. The constructor
 * creates TypeInfo, so it is non-null on a new instance, while Info stays null until a document is
 * assigned.
 */
#region Directives
using System;
#endregion
namespace ELROVAN.AutomationManager.Entities.Resources
{
    [Serializable]
    public class ResourceFileEntity : ResourceEntity
    {

        public string Vendor { get; set; }
        public string Comment { get; set; }
        public string MSIProductCode { get; set; }
        public Guid FolderID { get; set; }
        public System.Xml.XmlDocument Info { get; set; }
        public ResourceFileTypeInfo TypeInfo { get; set; }
        public ResourceFileEntity() : base()
        {
            TypeInfo = new ResourceFileTypeInfo();
        }

    }
}
