/*
 * Holds a registration record and moves it to and from an XML document whose root is registration.
 * The record has a UTC time, a URL, a product site id, client credentials and a typed component
 * id. FromXml reads every field from the root element of the input, ToXmlDoc builds a new document
 * field by field, and ToXml calls ToXmlDoc and returns the root's markup as text. Each method
 * starts with a DataOKResult holding the OperationFailed code, swaps in EntityCreated on success,
 * and reports exceptions as a FailedResult. ReportEntity is a separate record for one report tied
 * to a collection row, with its attempts, status, request and response text.
 */
using System;
using System.Security;
using System.Xml;
using GalvoMex;
using GalvoMex.DataAccess;

namespace ELROVAN.AutomationManager.Entities.Licenses
{
    public class ReportConfigurationEntity
    {
        /// <summary>
        /// Used only when writing; FromXml accepts any root name and reads the children of whatever
        /// root it finds.
        /// </summary>
        private const string REPORT_CONFIG_ROOT_ELEMENT_NAME = "registration";
        private const string REPORT_CONFIG_DATETIME = "datetime";
        private const string REPORT_CONFIG_URL = "url";
        private const string REPORT_CONFIG_PRODUCTSITEID = "productsiteid";
        private const string REPORT_CONFIG_CLIENTID = "clientid";
        private const string REPORT_CONFIG_SECRET = "secret";
        private const string REPORT_CONFIG_COMPONENT = "component";
        private const string REPORT_CONFIG_TYPE = "type";

        public DateTime RegistrationUTCDateTime { get; set; }
        public string Url { get; set; }
        public Guid ProductSiteId { get; set; }
        /// <summary>
        /// Client id and secret are held as SecureString in memory and are converted to and from
        /// plain text only when reading or writing XML.
        /// </summary>
        public SecureString ClientId { get; set; }
        public SecureString Secret { get; set; }
        public Guid ComponentId { get; set; }
        public int ComponentType { get; set; }

        public static Result FromXml(string reportConfigData, out ReportConfigurationEntity entity)
        {
            entity = null;

            Result result;

            try
            {
                result = new DataOKResult((int)ReportOperationResult.OperationFailed);

                // A null or empty string, a failed parse or a missing root all leave entity null
                // and return the OperationFailed result.
                if (!string.IsNullOrEmpty(reportConfigData))
                {
                    XmlDocument xmlDataDoc = XmlOperations.CreateDocument(reportConfigData);

                    if (xmlDataDoc != null)
                    {
                        if (xmlDataDoc.DocumentElement != null)
                        {
                            entity = new ReportConfigurationEntity();

                            entity.RegistrationUTCDateTime = XmlOperations.GetDateTimeNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_DATETIME);
                            entity.Url = XmlOperations.GetNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_URL);
                            entity.ProductSiteId = XmlOperations.GetGuidNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_PRODUCTSITEID);
                            // The text read from the XML is converted straight to SecureString, so
                            // the entity itself has no plain-text field for the credentials.
                            entity.ClientId = XmlOperations.GetNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_CLIENTID).ToSecureString();
                            entity.Secret = XmlOperations.GetNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_SECRET).ToSecureString();
                            // The component element carries two values: its text is the component
                            // GUID and its type attribute is the component type number, so both
                            // reads target the same element.
                            XmlNode componentNode = xmlDataDoc.DocumentElement.SelectSingleNode(REPORT_CONFIG_COMPONENT);
                            entity.ComponentId = XmlOperations.GetGuidNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_COMPONENT);
                            entity.ComponentType = XmlOperations.GetIntAttributeValue(componentNode, REPORT_CONFIG_TYPE);

                            result = new DataOKResult((int)ReportOperationResult.EntityCreated);
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                // Cleared so that a partly filled entity is not returned when a later read throws.
                entity = null;

                result = new FailedResult(exception);
            }

            return result;
        }

        public static Result ToXmlDoc(ReportConfigurationEntity entity, out XmlDocument reportConfigDoc)
        {
            reportConfigDoc = null;

            Result result;

            try
            {
                result = new DataOKResult((int)ReportOperationResult.OperationFailed);

                if (entity != null)
                {
                    // Starts from a bare <registration /> element and adds each field under it in
                    // the order time, URL, site id, client id, secret, component.
                    string reportConfigDocSkeleton = string.Format("<{0} />", REPORT_CONFIG_ROOT_ELEMENT_NAME);
                    XmlDocument xmlDataDoc = XmlOperations.CreateDocument(reportConfigDocSkeleton);

                    if (xmlDataDoc != null)
                    {
                        if (xmlDataDoc.DocumentElement != null)
                        {
                            XmlOperations.SetDateTimeNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_DATETIME, entity.RegistrationUTCDateTime);
                            XmlOperations.SetNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_URL, entity.Url);
                            XmlOperations.SetGuidNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_PRODUCTSITEID, entity.ProductSiteId);
                            // The credentials are turned back into plain strings here, so the
                            // returned document holds them as readable text.
                            XmlOperations.SetNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_CLIENTID, entity.ClientId.ToNormalString());
                            XmlOperations.SetNodeValue(xmlDataDoc.DocumentElement, REPORT_CONFIG_SECRET, entity.Secret.ToNormalString());
                            // Unlike the other fields, the component element is created and kept
                            // so that the type attribute can be attached to it on the next line;
                            // its text comes from ToELROVANString on the GUID.
                            XmlNode componentNode = XmlOperations.CreateNode(xmlDataDoc.DocumentElement, REPORT_CONFIG_COMPONENT, entity.ComponentId.ToELROVANString());
                            XmlOperations.SetIntAttributeValue(componentNode, REPORT_CONFIG_TYPE, entity.ComponentType);

                            // The whole document is handed out, not just the root, so callers can
                            // keep working with it as an XmlDocument.
                            reportConfigDoc = xmlDataDoc;

                            result = new DataOKResult((int)ReportOperationResult.EntityCreated);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                entity = null;

                result = new FailedResult(exception);
            }

            return result;
        }

        public static Result ToXml(ReportConfigurationEntity entity, out string reportConfigData)
        {
            reportConfigData = string.Empty;

            Result result;

            try
            {
                result = new DataOKResult((int)ReportOperationResult.OperationFailed);

                if (entity != null)
                {
                    XmlDocument reportConfigDoc;

                    // When this result converts to false it is returned unchanged and the text
                    // stays empty.
                    result = ReportConfigurationEntity.ToXmlDoc(entity, out reportConfigDoc);

                    if (result)
                    {
                        // Only the root element's markup is produced, so the text has no XML
                        // declaration.
                        reportConfigData = reportConfigDoc.DocumentElement.OuterXml;

                        result = new DataOKResult((int)ReportOperationResult.EntityCreated);
                    }
                }
            }
            catch (Exception exception)
            {
                entity = null;

                result = new FailedResult(exception);
            }

            return result;
        }
    }

    /// <summary>
    /// Definition of the RIReport table record
    /// </summary>
    public class ReportEntity : IEntity
    {
        public Guid RowGuid { get; set; }
        public Guid CollectionRowGuid { get; set; }
        public DateTime GeneratedDateTime { get; set; }
        public DateTime? ReportedDateTime { get; set; }
        public Guid? ReportedBy { get; set; }
        public string ReportedByName { get; set; }
        public int? ReportStatus { get; set; }
        public int ReportAttempts { get; set; }
        public string Request { get; set; }
        public string Response { get; set; }

        /// <summary>
        /// A new report gets a fresh RowGuid, Guid.Empty as its collection link, DateTime.MinValue
        /// as its generation time and zero attempts; the nullable reporting fields start as null.
        /// </summary>
        public ReportEntity()
        {
            this.RowGuid = Guid.NewGuid();
            this.CollectionRowGuid = Guid.Empty;
            this.GeneratedDateTime = DateTime.MinValue;
            this.ReportedDateTime = null;
            this.ReportedBy = null;
            this.ReportedByName = null;
            this.ReportStatus = null;
            this.ReportAttempts = 0;
            this.Request = null;
            this.Response = null;
        }
    }
}
