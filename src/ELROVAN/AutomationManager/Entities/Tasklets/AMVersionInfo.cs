/*
 * Round-trips a single technical version string through a TechnicalVersion child element of a
 * given XML node.
 */
using GalvoMex;
using System.Xml;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{
    public class AMVersionInfo
    {
        public string TechnicalVersion { get; set; }

        public void ToXml(XmlNode amversionNode)
        {
            XmlOperations.SetNodeValue(amversionNode, "TechnicalVersion", TechnicalVersion);
        }


        public void FromXml(XmlNode amversionNode)
        {
            // A missing AMVersion section yields an empty version rather than keeping the previous
            // value.
            if (amversionNode != null)
            {
                TechnicalVersion = XmlOperations.GetNodeValue(amversionNode, "TechnicalVersion");
            }
            else
            {
                TechnicalVersion = string.Empty;
            }
        }
    }
}
