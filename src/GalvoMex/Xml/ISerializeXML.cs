namespace GalvoMex.Xml
{
    using System.Xml;

    /// <summary>
    /// An object that can be written to and initialized from XML.
    /// </summary>
    public interface ISerializeXML
    {
        bool FromXml(XmlNode rootNode);

        bool FromXml(string xml);

        XmlDocument ToXmlDocument();

        XmlNode ToXmlNode();
    }
}
