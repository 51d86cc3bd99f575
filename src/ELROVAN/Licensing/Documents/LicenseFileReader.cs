/*
 * Turns license input into an XmlDocument. The input may be inline XML, or a file path that is
 * recognised by containing ".lic". ReadLicenseXml reads a file path through ReadLicenseData and
 * passes inline text through unchanged. It then parses the text with XmlOperations and clears the
 * encoding from the XML declaration.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using GalvoMex;

namespace ELROVAN.Licensing.Documents
{
    public static class LicenseFileReader
    {
        public static XmlDocument ReadLicenseXml(string licenseXml)
        {
            string xmlLicenseData;
            // Any string containing ".lic" anywhere is treated as a path, including XML text that
            // happens to contain it.
            if (licenseXml.Contains(".lic"))
            {
                xmlLicenseData = ReadLicenseData(licenseXml);
            }
            else
            {
                xmlLicenseData = licenseXml;
            }

            // A missing file gives an empty string from ReadLicenseData, so a bad path yields null
            // here.
            if (string.IsNullOrEmpty(xmlLicenseData))
            {
                return null;
            }

            XmlDocument retVal = XmlOperations.CreateDocument(xmlLicenseData, true);
            if (retVal != null)
            {
                if (retVal.DocumentElement != null)
                {
                    retVal.RemoveEncodingFromXmlDeclaration();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the whole file as bytes and decodes them as UTF-8; returns an empty string when
        /// the file does not exist.
        /// </summary>
        public static string ReadLicenseData(string filename)
        {
            string retVal = string.Empty;

            if (FileOperations.FileExists(filename))
            {
                Encoding encoding = Encoding.GetEncoding("utf-8");
                using (FileStream source = File.OpenRead(filename))
                {
                    using (BinaryReader binaryReader = new BinaryReader(source, encoding))
                    {
                        byte[] data = binaryReader.ReadBytes((int) source.Length);
                        retVal = encoding.GetString(data);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Only the first XmlDeclaration found among the document's top-level nodes is changed;
        /// setting Encoding to null drops the encoding attribute from the output XML.
        /// </summary>
        private static void RemoveEncodingFromXmlDeclaration(this XmlDocument document)
        {
            if (document == null)
            {
                return;
            }

            if (document.ChildNodes.Count <= 0)
            {
                return;
            }

            foreach (XmlNode nextNode in document)
            {
                if (nextNode is XmlDeclaration)
                {
                    ((XmlDeclaration)nextNode).Encoding = null;
                    break;
                }
            }
        }
    }
}
