/*
 * Converts desktop and server usage counts to and from a small XML fragment, and wraps them in a
 * record that also carries period and collector details. FromXml and ToXml both start with a
 * DataOKResult holding the OperationFailed code, replace it with EntityCreated only once the root
 * element is reached, and turn any exception into a FailedResult. CollectionEntity parses its XML
 * text argument in its constructor through FromXml, so the counts are ready as soon as it is
 * built.
 */
using System;
using System.Xml;
using GalvoMex;
using GalvoMex.DataAccess;

namespace ELROVAN.AutomationManager.Entities.Licenses
{
    /// <summary>
    /// Definition of the RICollectionData table record
    /// </summary>
    public class CollectionDataEntity
    {
        /// <summary>
        /// The root name is used only when writing; FromXml reads the two counts from whatever root
        /// element the input has.
        /// </summary>
        private const string COLLECTION_ROOT_ELEMENT_NAME = "usagecollection";
        private const string COLLECTION_SERVER_COUNT = "servers";
        private const string COLLECTION_DESKTOP_COUNT = "desktops";

        public int DesktopCount { get; set; }
        public int ServerCount { get; set; }

        public CollectionDataEntity()
        {
            this.DesktopCount = 0;
            this.ServerCount = 0;
        }

        public CollectionDataEntity(int desktopCount, int serverCount)
        {
            this.DesktopCount = desktopCount;
            this.ServerCount = serverCount;
        }

        public static Result FromXml(string collectionData, out CollectionDataEntity entity)
        {
            entity = null;

            Result result;

            try 
	        {
                // This result is returned as is when the text is null or empty, cannot be turned
                // into a document, or has no root element; entity then stays null.
                result = new DataOKResult((int)CollectionOperationResult.OperationFailed);

                if (!string.IsNullOrEmpty(collectionData))
                {
                    XmlDocument xmlDataDoc = XmlOperations.CreateDocument(collectionData);

                    if (xmlDataDoc != null)
                    {
                        if (xmlDataDoc.DocumentElement != null)
                        {
                            entity = new CollectionDataEntity();

                            // Both counts are read from the root under the same names that ToXml
                            // writes them with, so ToXml output can be read back here.
                            entity.ServerCount = XmlOperations.GetIntNodeValue(xmlDataDoc.DocumentElement, COLLECTION_SERVER_COUNT);
                            entity.DesktopCount = XmlOperations.GetIntNodeValue(xmlDataDoc.DocumentElement, COLLECTION_DESKTOP_COUNT);

                            result = new DataOKResult((int)CollectionOperationResult.EntityCreated);
                        }
                    }
                }

	        }
	        catch (Exception exception)
	        {
                // Reset so that a half-filled entity is not handed back when one of the reads
                // throws.
                entity = null;

                result = new FailedResult(exception);
	        }

            return result;
        }

        public static Result ToXml(CollectionDataEntity entity, out string collectionData)
        {
            collectionData = string.Empty;

            Result result;

            try
            {
                result = new DataOKResult((int)CollectionOperationResult.OperationFailed);

                if (entity != null)
                {
                    // Parses a bare root element, for example <usagecollection />, so the two
                    // counts can be added under it.
                    string collectionDataDoc = string.Format("<{0} />", COLLECTION_ROOT_ELEMENT_NAME);
                    XmlDocument xmlDataDoc = XmlOperations.CreateDocument(collectionDataDoc);

                    if (xmlDataDoc != null)
                    {
                        if (xmlDataDoc.DocumentElement != null)
                        {
                            XmlOperations.SetIntNodeValue(xmlDataDoc.DocumentElement, COLLECTION_SERVER_COUNT, entity.ServerCount);
                            XmlOperations.SetIntNodeValue(xmlDataDoc.DocumentElement, COLLECTION_DESKTOP_COUNT, entity.DesktopCount);

                            // Only the root element's markup is returned, without any XML
                            // declaration; for 3 desktops and 5 servers it holds 5 under servers
                            // and 3 under desktops.
                            collectionData = xmlDataDoc.DocumentElement.OuterXml;

                            result = new DataOKResult((int)CollectionOperationResult.EntityCreated);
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
    }

    /// <summary>
    /// Definition of the RICollection table record
    /// </summary>
    public class CollectionEntity : IEntity
    {
        public Guid RowGuid { get; set; }
        public string Period { get; set; }
        public DateTime CollectedOn { get; set; }
        public Guid CollectedBy { get; set; }
        public string CollectedByName { get; set; }

        public CollectionDataEntity CollectionData { get; set; }

        /// <summary>
        /// CollectedByName starts empty and is not taken from any argument; the collection data
        /// text is parsed here rather than stored.
        /// </summary>
        public CollectionEntity(Guid rowGuid, string period, DateTime collectedOn, Guid collectedBy, string collectionData)
        {
            this.RowGuid = rowGuid;
            this.Period = period;
            this.CollectedOn = collectedOn;
            this.CollectedBy = collectedBy;
            this.CollectedByName = string.Empty;

            CollectionDataEntity entity;

            var result = CollectionDataEntity.FromXml(collectionData, out entity);

            // The parsed counts are kept only when the Result converts to true; otherwise
            // CollectionData is null, which callers must check before reading counts.
            if (result)
            {
                this.CollectionData = entity;
            }
            else
            {
                this.CollectionData = null;
            }
        }
    }
}
