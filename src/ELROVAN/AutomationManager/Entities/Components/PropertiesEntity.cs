/*
 * Carries a properties XML string together with an owner id and an update guid. It keeps the XML
 * as text and does no parsing.
 */
using GalvoMex;
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class PropertiesEntity
    {
        public Guid OwnerID
        {
            set;
            get;
        }

        public Guid UpdateGuid
        {
            set;
            get;
        }

        public string PropertiesXml
        {
            set;
            get;
        }
    }
}
