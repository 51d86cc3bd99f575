using System;

namespace GalvoMex.Xml
{
    /// <summary>
    /// Provides a default implementation of the <see cref="ISerializeXML"/> interface to allow for easy Xml and Unit Test
    /// support for common classes.
    /// </summary>
    public abstract class XmlSerializable: ISerializeXML
    {
        private readonly XmlEncodingType _encodingType;

        /// <summary>
        /// Specifies the packaging node for the XML
        /// </summary>
        public abstract string RootNodeName { get; }

        /// <summary>
        /// Initializes the instance from the root element of an XML document.
        /// </summary>
        /// <param name="rootNode">The root element of the <see cref="System.Xml.XmlDocument"/> that should be used to initialize the
        ///                        instance. Typically this would be the first child under the root document node.</param>
        /// <returns>Returns <c>true</c> if the instance was successfully initialized; otherwise <c>false</c>.</returns>
        public abstract bool FromXml(System.Xml.XmlNode rootNode);

        /// <summary>
        /// Initializes the instance of an XML document
        /// </summary>
        /// <param name="rootNode">The root element of the <see cref="System.Xml.XmlDocument"/> that should be used to initialize the
        /// instance. Typically this would be the first child under the root document node.</param>
        protected abstract void ToXml(System.Xml.XmlNode rootNode);

        /// <summary>
        /// Initializes a new instance of the XmlSerializable class
        /// </summary>
        protected XmlSerializable() : this(XmlEncodingType.UTF_8)
        {
        }

        /// <summary>
        /// Initializes a new instance of the XmlSerializable class
        /// </summary>
        /// <param name="encodingType">The <see cref="Xml.XmlEncodingType"/> to use when encoding to and decoding from a string.</param>
        protected XmlSerializable(XmlEncodingType encodingType)
        {
            _encodingType = encodingType;
        }

        /// <summary>
        /// Initializes the instance from an Xml data packet
        /// </summary>
        /// <param name="xml">The xml to use to initialize the instance</param>
        /// <returns>Returns <c>true</c> if the instance was successfully initialized; otherwise <c>false</c>.</returns>
        public bool FromXml(string xml)
        {
            bool bReturn = false;

            //Parse the packet
            try
            {
                var document = XmlOperations.CreateDocument(xml, _encodingType);
                if ((document != null) && (document.DocumentElement != null))
                    bReturn = FromXml(document.DocumentElement);
            }
            catch (Exception)
            {
                // ignored
            }

            return bReturn;
        }

        /// <summary>
        /// Transforms the instance into valid Xml
        /// </summary>
        /// <returns>Returns an <see cref="System.Xml.XmlDocument"/> that contains valid Xml data about the instance</returns>
        public System.Xml.XmlDocument ToXmlDocument()
        {
            var returnVal = XmlOperations.CreateDocument($"<{RootNodeName} />", _encodingType);

            ToXml(returnVal.DocumentElement);

            return returnVal;
        }

        /// <summary>
        /// Transforms the instance into valid Xml
        /// </summary>
        /// <returns>Returns an <see cref="System.Xml.XmlNode"/> that contains valid Xml data about the instance</returns>
        public System.Xml.XmlNode ToXmlNode()
        {
            var document = ToXmlDocument();
            var node = document.DocumentElement;

            return node;
        }

        /// <summary>
        /// Get the xml as a UTF-16 encoded byte array
        /// </summary>
        /// <returns>The xml as a byte array or null if there is no node to convert</returns>
        /// <remarks>This operation will first call <see cref="ToXmlNode"/> and then use the outer xml
        /// of the returned XmlNode to get the string. The returned string is encoded as UTF-16.
        /// If the returned XmlNode is null then null is returned.</remarks>
        public byte[] ToBytes()
        {
            var node = ToXmlNode();
            if (node == null) return null;

            var returnVal = System.Text.Encoding.Unicode.GetBytes(node.OuterXml);
            return returnVal;
        }
    }
}
