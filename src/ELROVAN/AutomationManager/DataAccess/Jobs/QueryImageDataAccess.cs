/*
 * Stores, reads and deletes compressed XML query images in the QueryImage table through an
 * IDbClient. Inserting serializes the image's root element, compresses the text and writes it
 * under a Guid made here, which is handed back. Reading decompresses the stored bytes and parses
 * them as a UTF-16 XML document. Every method catches exceptions, passes them to ExceptionHandler
 * and returns a FailedResult instead of throwing.
 */
using ELROVAN.AutomationManager.Entities.Query;
using ELROVAN.ZLib;
using System;
using System.Data;
using System.Xml;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using Trace = ELROVAN.DBTrace.Trace;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    public static class QueryImageDataAccess
    {
        #region QueryImage

        /// <summary>
        /// Returns a DataOKResult holding 1 when a row was found and 0 when none was; queryImage
        /// stays null when there is no row or the image column is null.
        /// </summary>
        public static Result TryGetQueryImage(IDbClient dbClient, Guid queryImageId, out XmlDocument queryImage)
        {
            Result result = null;
            // Declared outside the try so the finally block can close the reader even when reading
            // or parsing throws.
            IDataReader r = null;
            queryImage = null;
            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // The parameter name comes from Resources and must match @QueryID in the
                    // command text.
                    cmd.AddParameterWithValue(Resources.sQueryID, queryImageId);
                    cmd.CommandText = "SELECT image FROM QueryImage WITH (NOLOCK) WHERE QueryIMG_Nr=@QueryID";

                    result = dbClient.TryExecuteReader(cmd, out r);
                    // The reader is used only when execution succeeded; otherwise the failing
                    // Result from TryExecuteReader is returned unchanged.
                    if (result)
                    {
                        if (r.Read())
                        {
                            var bytes = r.GetBytes("image");
                            if (bytes != null)
                            {
                                // Must mirror the CompressText call in TryInsertQueryImage.
                                var stringValue = bytes.UncompressText();
                                queryImage = XmlOperations.CreateDocument(stringValue, XmlEncodingType.UTF_16);
                            }
                            // A row with a null image still counts as found, so callers need to
                            // check queryImage as well as the count.
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }
                        r.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref r);
            }
            
            return result;
        }

        /// <summary>
        /// queryImageId stays Guid.Empty unless the insert reports affected rows.
        /// </summary>
        public static Result TryInsertQueryImage(IDbClient dbClient, QueryImageEntity queryImage, out Guid queryImageId)
        {
            Result result;
            queryImageId = Guid.Empty;

            try
            {
                // Only the root element's OuterXml is kept, so an XML declaration or nodes outside
                // the root are not stored; a null image or a document without a root leaves this
                // empty.
                var strQueryXml = String.Empty;
                if (queryImage.Image != null)
                {
                    if (queryImage.Image.DocumentElement != null)
                    {
                        strQueryXml = queryImage.Image.DocumentElement.OuterXml.Trim();
                    }
                }

                // Empty or whitespace-only XML fails with a resource message before any database
                // call.
                if (!String.IsNullOrEmpty(strQueryXml))
                {
                    byte[] data = null;

                    ELROVANDiagnostics.TraceWithCategory(Trace.Categories.Error, "Before compress query XML");
                    data = strQueryXml.CompressText();
                    ELROVANDiagnostics.TraceWithCategory(Trace.Categories.Error, "After compress query XML");

                    using (var cmd = dbClient.GetCommand())
                    {
                        cmd.CommandType = CommandType.Text;

                        cmd.AddParameterWithValue(Resources.sAgentId, queryImage.AgentId);
                        cmd.AddParameterWithValue(Resources.sMasterJobId, queryImage.MasterJobId);
                        // Generated here so the id can be returned without reading it back from
                        // the database.
                        var id = Guid.NewGuid();
                        
                        cmd.AddParameterWithValue(Resources.sQueryId, id);
                        cmd.AddParameterWithValue(Resources.sAgentShortName, queryImage.AgentName);
                        cmd.AddParameterWithValue(Resources.sACO_ID, queryImage.QueryId);
                        cmd.AddParameterWithValue(Resources.sQueryImageData, data);

                        // Create XML image
                        cmd.CommandText = "INSERT INTO QueryImage (AgentID, MJ_Nr, QueryIMG_Nr, AgentName, ACO_ID, image) VALUES (@AgentID, @MasterJobID, @QueryID, @AgentShortName, @aco_id, @Image)";

                        ELROVANDiagnostics.TraceWithCategory(Trace.Categories.Error, "Query XML size of {0}", data.Length);
                        result = dbClient.TryExecute(cmd);

                        //### If querydata + xmld where saved, return new ID.
                        if (result.HasRecordsAffected)
                        {
                            // A result with no affected rows is still returned, but the id stays
                            // empty.
                            queryImageId = id;
                        }
                    }
                }
                else
                {
                    result = new FailedResult(Resources.IE21099_ExceptionMessage);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        #endregion

        #region QueryImages

        /// <summary>
        /// Removes every image row of the agent in one statement.
        /// </summary>
        public static Result TryDeleteQueryImagesForAgent(IDbClient dbClient, Guid agentId)
        {
            Result result = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "DELETE FROM QueryImage WHERE AgentID=@AgentId";
                    cmd.AddParameterWithValue(Resources.sAgentId, agentId);
                    result = dbClient.TryExecute(cmd);
                }
            }
            catch(Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }            

            return result;
        }

        public static Result TryDeleteSelectedInTempTable(IDbClient dbClient, string tempTableName)
        {
            Result result = null;

            try
            {
                // The table name is formatted into the SQL text rather than bound, so it must name
                // an existing table with a QueryIMG_Nr column when the command runs.
                var sql = String.Format(@"
                    DELETE 
                    FROM QueryImage
                    WHERE QueryImage.QueryImg_NR IN (
                      SELECT QueryIMG_Nr 
                      FROM {0}
                    )", tempTableName);
                
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;

                    result = dbClient.TryExecute(cmd);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        #endregion
    }
}
