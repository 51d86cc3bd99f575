/*
 * Asks the XML operations utility for a new document built from a lone empty template element,
 * with UTF-16 as its encoding.
 */
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Utilities;
using GalvoMex;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Tasklets;

namespace ELROVAN.AutomationManager.Entities
{
    public static class Helper
    {
        public static XmlDocument GenerateXmlDocument()
        {
            return XmlOperations.CreateDocument("<template />", XmlEncodingType.UTF_16);
        }
    }
}
