/*
 * Holds the outcome of a connection test (who ran it, when, and the result text) and converts it
 * to and from a small XML document. The root is testconnection, with testby, datetime and result
 * child nodes. ToXml writes those nodes using the same name constants that FromXml reads, so a
 * string produced by one can be parsed by the other. Both methods report errors through a returned
 * Result instead of throwing.
 */
using System;

using GalvoMex;
using GalvoMex.DataAccess;

namespace ELROVAN.AutomationManager.Entities.Licenses
{
    public class ReporterConnectionEntity
    {
        const string CONNECTION_ROOT_ELEMENT_NAME = "testconnection";
        const string CONNECTION_TEST_BY = "testby";
        const string CONNECTION_TEST_DATETIME = "datetime";
        const string CONNECTION_TEST_RESULT = "result";

        public Guid TestedBy { get; set; }
        public DateTime TestDateTime { get; set; }
        public String TestResult { get; set; }

        /// <summary>
        /// Defaults keep TestResult non-null and mark an untested state with Guid.Empty and
        /// DateTime.MinValue.
        /// </summary>
        public ReporterConnectionEntity()
        {
            TestedBy = Guid.Empty;
            TestDateTime = DateTime.MinValue;
            TestResult = "";
        }

        /// <summary>
        /// Translate an XML string to an instance.
        /// </summary>
        /// <param name="testConnection">The XML string.</param>
        /// <param name="entity">On success assigned an instance.</param>
        /// <returns>The outcome of the operation.</returns>
        /// <remarks>
        /// On failure the instance is not assigned.
        /// </remarks>
        public static Result FromXml(String testConnection, out ReporterConnectionEntity entity)
        {
            // Set before the try so the out parameter is definitely assigned. A null or empty
            // string, or a document without a root, leaves it null but still returns the
            // parameterless DataOKResult, so callers must check entity and not only the result.
            entity = null;

            try
            {
                var r = new DataOKResult();

                if (!String.IsNullOrEmpty(testConnection))
                {
                    var xmldoc = XmlOperations.CreateDocument(testConnection);
                    if (xmldoc != null)
                        if (xmldoc.DocumentElement != null)
                        {
                            // The root element's name is not checked, so any root carrying these
                            // child nodes is accepted.
                            entity = new ReporterConnectionEntity();

                            entity.TestResult = XmlOperations.GetNodeValue(xmldoc.DocumentElement, CONNECTION_TEST_RESULT);
                            entity.TestDateTime = XmlOperations.GetDateTimeNodeValue(xmldoc.DocumentElement, CONNECTION_TEST_DATETIME);
                            entity.TestedBy = XmlOperations.GetGuidNodeValue(xmldoc.DocumentElement, CONNECTION_TEST_BY);

                            r = new DataOKResult(1);
                        }
                }

                return r;
            }
            catch (Exception ex)
            {
                // Cleared again so that a partly filled instance, created before the exception, is
                // never handed back.
                entity = null;
                return new FailedResult(ex);
            }
        }

        /// <summary>
        /// Translate instance to an XML string.
        /// </summary>
        /// <param name="entity">The instance.</param>
        /// <param name="testConnection">On success assigned an instance XML string.</param>
        /// <returns>The outcome of the operation.</returns>
        /// <remarks>
        /// On failure the instance XML string is not assigned.
        /// </remarks>
        public static Result ToXml(ReporterConnectionEntity entity, out String testConnection)
        {
            // Starts empty, so a null entity or a missing root yields an empty string alongside a
            // non-failed result.
            testConnection = String.Empty;

            try
            {
                var r = new DataOKResult();

                if (entity != null)
                {
                    var xmldoc = XmlOperations.CreateDocument(String.Format(JupiterMessages.CREATEXMLROOTELEMENTFORMAT, CONNECTION_ROOT_ELEMENT_NAME));
                    if (xmldoc != null)
                        if (xmldoc.DocumentElement != null)
                        {
                            XmlOperations.SetGuidNodeValue(xmldoc.DocumentElement, CONNECTION_TEST_BY, entity.TestedBy);
                            XmlOperations.SetDateTimeNodeValue(xmldoc.DocumentElement, CONNECTION_TEST_DATETIME, entity.TestDateTime);
                            XmlOperations.SetNodeValue(xmldoc.DocumentElement, CONNECTION_TEST_RESULT, entity.TestResult);

                            // OuterXml of the root element gives just the element markup, without
                            // an XML declaration.
                            testConnection = xmldoc.DocumentElement.OuterXml;

                            r = new DataOKResult(1);
                        }
                }

                return r;
            }
            catch (Exception ex)
            {
                entity = null;
                return new FailedResult(ex);
            }
        }
	}
}
