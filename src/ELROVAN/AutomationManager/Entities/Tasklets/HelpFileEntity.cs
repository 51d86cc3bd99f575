/*
 * Describes a help file that is built in one of two ways. From configuration XML, a helpfile
 * element whose guid attribute matches the requested GUID supplies a relative source path. From an
 * embedded package node, the entity gets a name, a size, a CRC32 and base64 content. Both
 * FromConfigXml overloads funnel into TryLoadHelpFileEntityFromConfigXml; one takes the GUID as an
 * argument and the other reads it from the node's default attribute. FromEmbeddedPackageXml
 * decodes the data CDATA and then attempts decompression, keeping the decoded bytes if that fails.
 * The factories return null when the GUID fails IsValid or no matching node is found.
 */
using System;
using ELROVAN.AutomationManager.Entities.Resources;
using GalvoMex;
using System.Xml;
using System.IO;
using System.Globalization;
using ELROVAN.ZLib;

namespace ELROVAN.AutomationManager.Entities.Tasklets
{

    public class HelpFileEntity
    {
        /// <summary>
        /// The element and attribute names combined into the XPath query in
        /// TryLoadHelpFileEntityFromConfigXml.
        /// </summary>
        private const string HELPFILE_NODENAME = "helpfile";

        private const string HELPFILEGUID_ATTRIBUTENAME = "guid";

        #region Properties

        /// <summary>
        /// get or set the GUID
        /// </summary>
        public Guid HelpFileGUID { get; set; }

        /// <summary>
        /// get if was loaded from embedded XML
        /// </summary>
        public bool FromEmbeddedXML { get; private set; }

        /// <summary>
        /// Set only on the config path, from the matched element's InnerXml, so any markup inside
        /// that element is kept verbatim. It stays empty for embedded entities.
        /// </summary>
        public string RelativeSourceFile { get; private set; }

        /// <summary>
        /// Filled only on the embedded path; the config path leaves the default FileEntity created
        /// by the constructor.
        /// </summary>
        public FileEntity FileInfo { get; private set;}

        /// <summary>
        /// raw bytes
        /// </summary>
        public byte[] HelpFileBytes { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Because FileInfo is assigned a new FileEntity here and the setter is private, the
        /// embedded loader can write into its fields without a null check.
        /// </summary>
        public HelpFileEntity()
        {
            HelpFileGUID = Guid.Empty;
            FromEmbeddedXML = false;
            RelativeSourceFile = string.Empty;
            FileInfo = new FileEntity();
            HelpFileBytes = null;
        }

        #endregion

        /// <summary>
        /// Creates a new HelpFile entity from the configuration XML for the given help file GUID
        /// </summary>
        /// <param name="embeddedHelpFilesNode"></param>
        /// <param name="helpfileGUID"></param>
        /// <returns></returns>
        public static HelpFileEntity FromConfigXml(XmlNode embeddedHelpFilesNode, Guid helpfileGUID)
        {
            HelpFileEntity hfEntity = null;

            // The loader repeats this validity check, so this guard only skips the call.
            if (helpfileGUID.IsValid())
            {
                hfEntity = TryLoadHelpFileEntityFromConfigXml(embeddedHelpFilesNode, helpfileGUID);
            }

            return hfEntity;
        }


        /// <summary>
        /// Creates a new HelpFile entity from the configuration XML for the default help file
        /// </summary>
        /// <param name="embeddedHelpFilesNode"></param>
        /// <param name="defaultHelpfile"></param>
        /// <returns></returns>
        public static HelpFileEntity FromConfigXml(XmlNode embeddedHelpFilesNode, bool defaultHelpfile)
        {
            HelpFileEntity hfEntity = null;

            // The GUID comes from the default attribute on the helpfiles node itself; the matching
            // helpfile child is then looked up under that node.
            Guid helpfileguid = embeddedHelpFilesNode.GetGuidAttributeValue("default");
            if (helpfileguid.IsValid())
            {
                hfEntity = TryLoadHelpFileEntityFromConfigXml(embeddedHelpFilesNode, helpfileguid);
            }

            return hfEntity;
        }


        private static HelpFileEntity TryLoadHelpFileEntityFromConfigXml(XmlNode helpfilesNode, Guid helpfileGUID)
        {
            HelpFileEntity returnValue = null;

            // Any exception from the XPath lookup or the extension calls is swallowed and turned
            // into a null result.
            try
            {
                if (helpfileGUID.IsValid())
                {
                    // example of xpath:  helpfiles/helpfile[@guid="{AC9CF1C4-CE88-442B-A76E-DCA71F701345}"]
                    XmlNode entityNode = helpfilesNode.SelectSingleNode(string.Format("{0}[@{1}=\"{2}\"]",
                                                                                             HELPFILE_NODENAME,
                                                                                             HELPFILEGUID_ATTRIBUTENAME,
                                                                                             helpfileGUID.ToELROVANString()));
                    // The query is relative to the passed node, so only direct helpfile children
                    // are searched, and the attribute text must equal the GUID's extension string
                    // form exactly. When several children share a guid, SelectSingleNode returns
                    // only the first one.
                    if (entityNode != null)
                    {
                        returnValue = new HelpFileEntity();
                        returnValue.HelpFileGUID = helpfileGUID;
                        returnValue.RelativeSourceFile = entityNode.InnerXml;
                    }
                }
            }
            catch
            {
                returnValue = null;
            }
            

            return returnValue;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="helpfileNode"></param>
        public static HelpFileEntity FromEmbeddedPackageXml(XmlNode helpfileNode)
        {
            return LoadEntityFromEmbeddedXML(helpfileNode);
        }

        #region Private methods

        private static HelpFileEntity LoadEntityFromEmbeddedXML(XmlNode helpfileNode)
        {
            HelpFileEntity returnValue = null;

            if (helpfileNode != null)
            {
                //check guid first
                Guid helpfileGUID = helpfileNode.GetGuidNodeValue("guid");
                // Unlike the config path, which reads an attribute, this path reads the GUID from
                // a child element. A node without a valid GUID yields null, and no other field is
                // required before the entity is built.
                if (helpfileGUID.IsValid())
                {
                    returnValue = new HelpFileEntity();

                    returnValue.FileInfo.FileName = helpfileNode.GetNodeValue("filename");
                    returnValue.FileInfo.FileSize = helpfileNode.GetLongNodeValue("filesize");
                    // The timestamp is the time of loading in UTC, not a value taken from the XML.
                    returnValue.FileInfo.DateTime = DateTime.UtcNow;
                    returnValue.HelpFileBytes = HelpFileBytesFromXml(helpfileNode);
                    returnValue.FromEmbeddedXML = true;
                    // A missing or malformed CRC32 text ends up as 0 through CRC32FromString.
                    returnValue.FileInfo.CRC32 = CRC32FromString(helpfileNode.GetNodeValue("CRC32"));
                    returnValue.HelpFileGUID = helpfileGUID;
                }

            }
            return returnValue;
        }

        /// <summary>
        /// Converts passed CRC32 hexadecimal representation to an UInt32 value
        /// </summary>
        /// <param name="crc32"></param>
        /// <returns></returns>
        private static uint CRC32FromString(string crc32)
        {
            uint result;
            // Parses bare hex digits. For example, "1A2B" gives 4096 + 2560 + 32 + 11 = 6699,
            // while null, empty text or a value above FFFFFFFF fails and yields 0.
            if (uint.TryParse(crc32, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result) == false)
            {
                result = 0;
            }
            return result;
        }

        private static byte[] HelpFileBytesFromXml(XmlNode helpfileNode)
        {
            byte[] returnValue = null;
            if (helpfileNode != null)
            {
                XmlNode dataNode = helpfileNode.SelectSingleNode("data");
                if (dataNode != null)
                {
                    // Only a CDATA section as the data element's first child is decoded; any other
                    // first child, such as plain text, leaves the bytes null.
                    XmlCDataSection xmlDataCData = dataNode.FirstChild as XmlCDataSection;
                    if (xmlDataCData != null)
                    {
                        // FromBase64String throws on malformed input, and no handler in this chain
                        // catches it, so the exception propagates out of FromEmbeddedPackageXml.
                        returnValue = Convert.FromBase64String(xmlDataCData.Data);
                        returnValue = TryUncompressBytes(returnValue);
                    }   
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Try uncompress given data. This call is safe and returns passed value if uncompress is not possible
        /// </summary>
        /// <param name="compressedData"></param>
        /// <returns></returns>
        private static byte[] TryUncompressBytes(byte[] compressedData)
        {
            byte[] returnValue;
            // Any exception from Uncompress is caught. As a result, an uncompressed payload passes
            // through unchanged, and a corrupt compressed payload also comes back as its raw
            // decoded bytes.
            try
            {
                returnValue = compressedData.Uncompress();
            }
            catch
            {
                returnValue = compressedData; // uncompress failed, return what's on input.
            }
            return returnValue;
        }

        #endregion
    }
}
