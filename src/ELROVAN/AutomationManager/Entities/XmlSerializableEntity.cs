/*
 * Base class for XML-serializable entities that fixes UTF-16 as the encoding passed to the
 * serializable base for every subclass.
 */
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.Xml;

namespace ELROVAN.AutomationManager.Entities
{
    public abstract class XmlSerializableEntity : XmlSerializable, IEntity
    {
        protected XmlSerializableEntity() : base(XmlEncodingType.UTF_16)
        {
        }
    }
}
