/*
 * Reads an encrypted XML resource embedded in the executing assembly, decrypts it through the
 * stream that AesCryptoProvider returns, and parses the result into an XmlDocument. A missing
 * resource, a parse that yields null, or any exception all end with null being returned, after a
 * critical trace or the shared exception handler.
 */
using System;
using System.IO;
using GalvoMex.Security;
using System.Xml;
using System.Reflection;

namespace ELROVAN.AutomationManager.Licensing
{
    public static class AssemblyBlacklistLoader
    {
        public static XmlDocument Load() {
            XmlDocument doc = null;

            try
            {
                // Open the file and decrypt it.
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ELROVAN.AutomationManager.Licensing.Blacklisted_Assemblies.xml");
                if (stream != null)
                {
                    using (var aesCryptoProvider = new AesCryptoProvider())
                    {
                        using (Stream cryptoStream = aesCryptoProvider.GetDecryptStream(stream))
                        {
                            doc = Core.XmlOperations.CreateDocumentFromStream(cryptoStream);
                        }
                    }
                }

                if (doc == null)
                    Core.ELROVANDiagnostics.TraceCritical("Unable to load or parse 'blacklisted_assemblies.xml' file.");
            }
            catch (Exception ex)
            {
                // Disposing the streams can throw after the document was already parsed, so the
                // document is cleared here and a reported failure never comes back with a
                // document.
                doc = null;
                Core.ExceptionHandler.HandleException(ex);
            }

            return doc;
        }
    }
}
