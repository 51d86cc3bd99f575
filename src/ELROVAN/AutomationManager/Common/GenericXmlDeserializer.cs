/*
 * Turns an XML string into an object of the requested type with XmlSerializer, tracing any failure
 * and returning default(T) instead of throwing, so callers must check for null or default.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using GalvoMex;

namespace ELROVAN.AutomationManager.Common
{
    public static class GenericXmlDeserializer
    {
        #region Static Methods

        public static T FromXml<T>(string xml)
        {
            T returnValue = default(T);

            try
            {
                // A type XmlSerializer cannot map makes this constructor throw, and a null xml
                // makes StringReader throw; both are caught by the outer catch.
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                using (TextReader tr = new StringReader(xml))
                {
                    try
                    {
                        returnValue = (T)serializer.Deserialize(tr);
                    }
                    catch (InvalidOperationException ioe)
                    {
                        ELROVANDiagnostics.TraceError("  Error:" + ioe.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                ELROVANDiagnostics.TraceError("  Error:" + e.ToString());
            }

            return returnValue;
        }

        #endregion
    }
}
