/*
 * Holds a stored tasklet record together with its decoded content, and builds one from an existing
 * record, exported XML, a task file, or a base64 CDATA node inside a package. Every construction
 * path ends in FromEntity, which succeeds only when TaskletDecoder, called through
 * TaskletContentHelper, can decrypt, decompress and parse the record's encoded content into task
 * data plus signer key info. Edit and export rights depend on whether this machine holds a
 * private-key certificate whose thumbprint matches the signer's, and the answer is cached per
 * instance. Export can re-encode the task data under a given certificate, replacing the record's
 * encoded content before it is serialized.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using GalvoMex;
using GalvoMex.ExtensionMethods;
using GalvoMex.Security;
using ELROVAN.ZLib;
using ELROVAN.AutomationManager.Entities.Tasklets;

namespace ELROVAN.AutomationManager.Tasklets
{
    public partial class Tasklet
    {
        public TaskletEntity Entity { get; private set; }

        public TaskletContent TaskletContent { get; set; }

        /// <summary>
        /// Sets the add-on GUID through the backing field, not the property, so construction never
        /// writes back to the record.
        /// </summary>
        private Tasklet(TaskletEntity entity, TaskletContent taskletContent)
        {
            Entity = entity;
            if (Entity != null)
            {
                _addonGUID = Entity.AddOnGUID;
            }
            TaskletContent = taskletContent;
        }

        public static Tasklet FromEntity(TaskletEntity entity)
        {
            Tasklet tasklet = null;
            TaskletContent taskletContent;
            // Returns null when the record is null or its content cannot be decoded, and every
            // factory below passes that null on to its caller.
            if (entity != null && TaskletContentHelper.InitializeFromEncodedContent(entity.EncodedContent, out taskletContent))
            {
                tasklet = new Tasklet(entity, taskletContent);
            }

            return tasklet;
        }

        private Guid _addonGUID;
        public Guid AddOnGUID
        {
            get
            {
                return _addonGUID;
            }
            private set
            {
                // Keeping the record in step means a later Export serializes the new add-on GUID.
                _addonGUID = value;
                if (Entity != null)
                {
                    Entity.AddOnGUID = _addonGUID;
                }
            }
        }

        private HelpFile _helpfile;
        public HelpFile HelpFile 
        {
            get
            {
                return _helpfile;
            }
            set
            {
                _helpfile = value;
                if (Entity != null)
                {
                    // Only the GUID is copied into the record; the help file object itself lives
                    // on the tasklet.
                    Entity.HelpFileGUID = _helpfile.HelpFileGUID;
                }
            }
        }

        /// <summary>
        /// Export rights are the same as edit rights.
        /// </summary>
        public bool ExportAllowed()
        {
            return EditAllowed();
        }

        private bool? _editAllowed;
        public bool EditAllowed()
        {
            // The first answer is cached, so it is not recomputed for the rest of the instance's
            // life, even after Sign changes the record's content.
            if (_editAllowed.HasValue)
            {
                return _editAllowed.Value;
            }

            bool editAllowed = false;

            if (TaskletContent.KeyInfoX509 != null)
            {
                // The first certificate in the signer's X509 data is treated as the signer.
                X509Certificate2 signerCertificate = (X509Certificate2)TaskletContent.KeyInfoX509.Certificates[0];

                X509Certificate2 localCertificate;
                // Editing is allowed only if the local store, under the configured certificate
                // name, has a certificate with a private key and the same thumbprint as the
                // signer.
                if (X509CertificateHelper.Instance.TryGetCertificateWithPrivateKey(ELROVANStrings.CONFIGURATION_CERTIFICATE_NAME, signerCertificate.Thumbprint, out localCertificate))
                {
                    editAllowed = true;
                }
                else
                {
                    editAllowed = false;
                }
            }
            else
            {
                // Content without X509 key info can be edited.
                editAllowed = true;
            }

            _editAllowed = editAllowed;
            return editAllowed;
        }

        /// <summary>
        /// Returns null when export is not allowed. Signing happens before serialization, so the
        /// XML carries the newly encoded content, and the change to the record stays after the
        /// call.
        /// </summary>
        public XmlDocument Export(X509Certificate2 certificate = null)
        {
            if (ExportAllowed())
            {
                if (certificate != null)
                {
                    // Sign throws InvalidOperationException if the content cannot be re-encoded.
                    Sign(certificate);
                }

                return Entity.ToXmlDocument();
            }

            return null;
        }

        public static Tasklet FromXml(XmlDocument taskletDoc)
        {
            return FromXml(taskletDoc, (XmlNode)null);
        }

        public static Tasklet FromXml(XmlDocument taskletDoc, XmlNode helpfilesNode)
        {
            // TaskletEntity.FromXml may return null, which FromEntity turns into a null tasklet.
            Tasklet tasklet = FromEntity(TaskletEntity.FromXml(taskletDoc));
            if (tasklet != null)
            {
                tasklet.LoadHelpFileFromEmbeddedPackageXml(helpfilesNode);
            }

            return tasklet;
        }

        private void LoadHelpFileFromEmbeddedPackageXml(XmlNode helpfilesNode)
        {
            Guid guid = Entity.HelpFileGUID;
            if (guid.IsValid())
            {
                if (helpfilesNode != null)
                {
                    // Assigning through the property also writes the loaded help file's GUID back
                    // to the record.
                    HelpFile = HelpFile.FromEmbeddedPackageXml(helpfilesNode, guid);
                }
                else
                {
                    // Without a helpfiles node, the help-file reference and its context id are
                    // cleared, so the tasklet does not point at a help file that was not supplied.
                    Entity.HelpFileGUID = Guid.Empty;
                    Entity.HelpFileContextId = 0;
                }
            }
        }

        public static Tasklet FromTskFileXml(XmlDocument taskletDoc, Guid addonGUID)
        {
            byte[] encodedTaskData;
            // Yields the record plus the raw task data read from the task file.
            TaskletEntity entity = TaskletEntity.FromTskFileXml(taskletDoc, out encodedTaskData);
            if (entity != null)
            {
                // Set on the record before FromEntity, so the constructor picks it up into the
                // add-on field.
                entity.AddOnGUID = addonGUID;

                if (encodedTaskData != null)
                {
                    byte[] encodedContent;
                    // The raw task data is compressed and then AES-encrypted before TaskletEncoder
                    // wraps it. If encoding fails, the whole import returns null rather than a
                    // tasklet with the record's previous content.
                    if (TaskletEncoder.EncodeContent(encodedTaskData.Compress().EncryptAes(), out encodedContent))
                    {
                        entity.EncodedContent = encodedContent;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return FromEntity(entity);
        }

        public static Tasklet FromEmbeddedPackageXml(XmlNode taskletNode, XmlNode helpfilesNode, bool markAsELROVANTasklet)
        {
            // Guid.Empty leaves the add-on GUID as it is stored in the record.
            return FromEmbeddedPackageXml(taskletNode, helpfilesNode, markAsELROVANTasklet, Guid.Empty);
        }

        /// <summary>
        /// Reads a tasklet embedded in a package: the node's CDATA holds the tasklet XML (UTF-16, base64).
        /// A valid <paramref name="addonGUID"/> makes the tasklet part of that add-on.
        /// </summary>
        public static Tasklet FromEmbeddedPackageXml(XmlNode taskletNode, XmlNode helpfilesNode, bool markAsELROVANTasklet, Guid addonGUID)
        {
            // A null node, or a first child that is not CDATA, gives null.
            XmlCDataSection cData = taskletNode == null ? null : taskletNode.FirstChild as XmlCDataSection;
            if (cData == null)
            {
                return null;
            }

            // Encoding.Unicode is UTF-16 little-endian. Convert.FromBase64String throws
            // FormatException on malformed input, and that exception is not caught here.
            XmlDocument taskletDoc = XmlOperations.CreateDocument(System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(cData.Data)));
            Tasklet tasklet = FromXml(taskletDoc, helpfilesNode);
            if (tasklet != null)
            {
                if (markAsELROVANTasklet)
                {
                    // OR-ing keeps any flags already set.
                    tasklet.Entity.Flags |= TaskFlags.ELROVANTasklet;
                }
                if (addonGUID.IsValid())
                {
                    // Only a valid GUID overrides; the private setter also updates the record.
                    tasklet.AddOnGUID = addonGUID;
                }
            }

            return tasklet;
        }

        private void Sign(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            byte[] encodedContent = null;
            TaskletContent taskletContent;
            // Re-encodes the current raw task data under the given certificate and stores only the
            // resulting encoded content on the record; TaskletContent keeps its earlier values.
            if (TaskletContentHelper.InitializeFromEncodedTaskData(TaskletContent.EncodedTaskData, certificate, out taskletContent))
            {
                encodedContent = taskletContent.EncodedContentData;
                Entity.EncodedContent = encodedContent;
            }
            else
            {
                throw new InvalidOperationException(); //should not happen
            }
        }
    }

    public static class TaskletDecoder
    {
        public static bool DecodeContent(byte[] encodedContent, out byte[] encodedTaskData)
        {
            KeyInfoX509Data signerData;
            return DecodeContent(encodedContent, out encodedTaskData, out signerData);
        }

        /// <summary>
        /// Decrypts with AES, decompresses, and parses the result as ASCII XML. Returns true only
        /// when both the base64 TaskData CDATA and an X509Data element in the signature's KeyInfo
        /// are found. encodedTaskData can already be filled in when false is returned because the
        /// signature part is missing.
        /// </summary>
        public static bool DecodeContent(byte[] encodedContent, out byte[] encodedTaskData, out KeyInfoX509Data signerData)
        {
            bool success = false;
            encodedTaskData = null;
            signerData = null;
            try
            {
                byte[] docBytes = encodedContent.DecryptAes().Uncompress();

                XmlDocument doc = XmlOperations.CreateDocument(System.Text.Encoding.ASCII.GetString(docBytes));
                if (doc != null)
                {
                    XmlNode taskDataNode = doc.DocumentElement.SelectSingleNode("TaskData");
                    if (taskDataNode != null)
                    {
                        XmlCDataSection cDataSection = taskDataNode.FirstChild as XmlCDataSection;
                        if (cDataSection != null)
                        {
                            encodedTaskData = Convert.FromBase64String(cDataSection.Data);
                            success = true;
                        }
                    }

                    if (success)
                    {
                        // Reset so that success also requires the signer data, not just the task
                        // data.
                        success = false;
                        XmlNode signatureNode = doc.DocumentElement.SelectSingleNode("Signature");
                        if (signatureNode != null)
                        {
                            XmlNode keyInfoNode = signatureNode.SelectSingleNode("KeyInfo");
                            if (keyInfoNode != null)
                            {
                                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                                // XPath matches namespaced elements only through a prefix, so the
                                // XML-DSig namespace is bound to one here for the X509Data lookup.
                                nsmgr.AddNamespace("namespace", SignedXml.XmlDsigNamespaceUrl);
                                XmlNode xmlNode = keyInfoNode.SelectSingleNode("namespace:X509Data", nsmgr);
                                if (xmlNode != null)
                                {
                                    signerData = new KeyInfoX509Data();
                                    signerData.LoadXml((XmlElement)xmlNode);
                                    success = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as bad base64 or a decryption error, goes to the handler, and
                // the method returns false instead of throwing.
                ExceptionHandler.HandleException(e);
            }
            return success;
        }
    }

    public static class TaskletContentHelper
    {
        /// <summary>
        /// Encoding direction: produces encoded content and signer info from raw task data and a
        /// certificate. The out value is null on failure.
        /// </summary>
        public static bool InitializeFromEncodedTaskData(byte[] encodedTaskData, X509Certificate2 certificate, out TaskletContent taskletContent)
        {
            bool success = false;
            TaskletContent loadedContent = null;

            byte[] encodedContentData;
            KeyInfoX509Data signerData;
            if (TaskletEncoder.EncodeContent(encodedTaskData, certificate, out encodedContentData, out signerData))
            {
                loadedContent = new TaskletContent(encodedContentData, encodedTaskData, signerData);
                success = true;
            }

            taskletContent = loadedContent;
            return success;
        }

        /// <summary>
        /// Decoding direction, used by FromEntity: recovers raw task data and signer info from
        /// encoded content. The out value is null on failure.
        /// </summary>
        public static bool InitializeFromEncodedContent(byte[] encodedContentData, out TaskletContent taskletContent)
        {
            bool success = false;
            TaskletContent loadedContent = null;

            byte[] encodedTaskData;
            KeyInfoX509Data signerData;
            if (TaskletDecoder.DecodeContent(encodedContentData, out encodedTaskData, out signerData))
            {
                loadedContent = new TaskletContent(encodedContentData, encodedTaskData, signerData);
                success = true;
            }

            taskletContent = loadedContent;
            return success;
        }
    }
}
