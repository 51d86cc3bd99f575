/*
 * Reads resource records from the database through an IDbClient: a resource's file id, its folder
 * id, or a full ResourceFileEntity built from the resource joined with its file row and an XML
 * info column. Each method builds a parameterized text command, runs it with TryExecuteReader and
 * reads at most the first row. When no row matches, the method returns whatever TryExecuteReader
 * returned. When a row is read it returns DataOKResult(1), and when an exception is caught it
 * returns a FailedResult after passing the exception to ExceptionHandler. The folder-id overload
 * without a client borrows one from ClientPool and hands it back afterwards.
 */
using System;
using System.Globalization;
using ELROVAN.AutomationManager.Entities.Resources;
using GalvoMex;
using ELROVAN.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using GalvoMex.DataAccess;

namespace ELROVAN.AutomationManager.DataAccess.Repository
{
    using System.Data;
    using ELROVAN.DataAccess.DbClient;

    public static class ResourceDataAccess
    {
        /// <summary>
        /// Looks the resource up by the RESOURCEID column, whereas TryGetFolderId matches on ID.
        /// fileId stays Guid.Empty when no row matches.
        /// </summary>
        public static Result TryGetFileId(IDbClient dbClient, Guid resourceId, out Guid fileId)
        {
            Result ret = Result.OKResult;
            fileId = Guid.Empty;

            IDataReader dr = null;
            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT FILEID FROM RESOURCES WHERE RESOURCEID = @RESOURCEID";
                    cmd.AddParameterWithValue("@RESOURCEID", resourceId);

                    ret = dbClient.TryExecuteReader(cmd, out dr, true);
                    if (ret)
                    {
                        if (dr.Read())
                        {
                            fileId = dr.GetGuid("FILEID");
                            ret = new DataOKResult(1);
                        }
                        // The finally block also calls CloseReader, which covers the case where
                        // Read or GetGuid throws before this line is reached.
                        dr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so callers learn of the failure only through the
                // returned Result.
                ret = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dr);
            }

            return ret;
        }

        /// <summary>
        /// Names of child elements read from the document element of the resource's Info XML in
        /// TryGetData.
        /// </summary>
        private const string ELEMENT_PATH = "path";
        private const string ELEMENT_USERNAME = "username";
        private const string ELEMENT_PASSWORD = "password";
        private const string ELEMENT_URLRESOURCE = "urlresource";
        private const string ELEMENT_PARSE_CONTENT = "parsefilecontent";
        private const string ELEMENT_SKIP_ENV_VARS = "skipenvironmentvariables";

        /// <summary>
        /// The INNER JOIN means a resource without a matching FILES row yields no row. resourceFile
        /// then stays null and the reader's result is returned unchanged.
        /// </summary>
        public static Result TryGetData( IDbClient dbClient, Guid resourceId, out ResourceFileEntity resourceFile )
        {
            Result ret = Result.OKResult;
            resourceFile = null;

            IDataReader dr = null;
            try
            {
                using ( IDbCommand cmd = dbClient.GetCommand() )
                {
                    cmd.CommandType = CommandType.Text;
                    // INFO is converted to nvarchar(max) so it arrives as text for GetXmlDocument.
                    // DATE is converted with style 121, so it arrives as text in one fixed format
                    // (yyyy-mm-dd hh:mi:ss.mmm) before ToDate is applied.
                    cmd.CommandText = "SELECT R.ID, R.VENDOR, R.PRODUCTNAME, R.MSIPRODUCTCODE, R.COMMENT, R.FOLDERID, R.RESOURCETYPE, R.ENABLED, R.VERSION, CONVERT(nvarchar(max),R.INFO) as INFO, F.FILEID, F.FILENAME, CONVERT(NVARCHAR,F.DATE, 121) as DATE, F.FILESIZE, F.CRC32, F.ATTRIBUTES FROM RESOURCE_FILE_VIEW AS R " + "INNER JOIN FILES AS F ON (R.FILEID = F.FILEID) WHERE R.ID = @ID";
                    cmd.AddParameterWithValue("@ID", resourceId);

                    ret = dbClient.TryExecuteReader(cmd, out dr, true);
                    if (ret)
                    {
                        if (dr.Read())
                        {
                            resourceFile = new ResourceFileEntity();

                            resourceFile.ID = dr.GetGuid("ID");
                            resourceFile.Vendor = dr.GetString("Vendor");
                            resourceFile.MSIProductCode = dr.GetString("MsiProductCode");
                            resourceFile.Comment = dr.GetString("Comment");
                            resourceFile.ProductName = dr.GetString("ProductName");
                            resourceFile.FolderID = dr.GetGuid("FolderID");
                            resourceFile.FileInfo.FileName = dr.GetString("FileName");
                            resourceFile.Enabled = dr.GetBoolean("Enabled");
                            resourceFile.FileInfo.FileID = dr.GetGuid("FileID");
                            resourceFile.ResourceType = dr.GetIntAsEnum<ResourceTypes>("ResourceType"); ;
                            resourceFile.Version = dr.GetString("Version");
                            uint crc;
                            // CRC32 is stored as hex text. For example, "1A2B" parses to 6699.
                            // Empty or invalid text makes TryParse fail and leaves crc at 0.
                            uint.TryParse(dr.GetString("CRC32"), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out crc);
                            // A zero checksum, whether parsed or caused by a failed parse, leaves
                            // FileInfo.CRC32 at its constructed value.
                            if (crc > 0)
                            {
                                resourceFile.FileInfo.CRC32 = crc;
                            }
                            resourceFile.FileInfo.DateTime = dr.GetString("Date").ToDate();
                            resourceFile.FileInfo.FileSize = dr.GetLong("FileSize");
                            resourceFile.FileInfo.Attributes = dr.GetInt("Attributes");
                            resourceFile.Info = dr.GetXmlDocument("Info");

                            // With no Info document, every TypeInfo field keeps its constructed
                            // value. With a document, the two flags fall back to false when their
                            // elements are absent.
                            if (resourceFile.Info != null)
                            {
                                resourceFile.TypeInfo.Password = resourceFile.Info.DocumentElement.GetNodeValue(ELEMENT_PASSWORD);
                                resourceFile.TypeInfo.Path = resourceFile.Info.DocumentElement.GetNodeValue(ELEMENT_PATH);
                                resourceFile.TypeInfo.UrlResource = resourceFile.Info.DocumentElement.GetNodeValue(ELEMENT_URLRESOURCE);
                                resourceFile.TypeInfo.ParseFileContent = resourceFile.Info.DocumentElement.GetBoolNodeValue(ELEMENT_PARSE_CONTENT, false);
                                resourceFile.TypeInfo.Username = resourceFile.Info.DocumentElement.GetNodeValue(ELEMENT_USERNAME);
                                resourceFile.TypeInfo.SkipEnvVars = resourceFile.Info.DocumentElement.GetBoolNodeValue(ELEMENT_SKIP_ENV_VARS, false);
                            }

                            // The count of 1 records that a single row was read; only the first
                            // row is ever read.
                            ret = new DataOKResult(1);
                        }
                        dr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ret = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dr);
            }

            return ret;
        }

        /// <summary>
        /// Convenience overload for callers without a client. It delegates to the overload below
        /// and returns the client to the pool in the finally block on every path, including when
        /// TryGetClient failed.
        /// </summary>
        public static Result TryGetFolderId(Guid resourceId, out Guid folderId)
        {
            Result ret = Result.OKResult;
            folderId = Guid.Empty;

            IDbClient client = null;
            try
            {
                ret = ClientPool.TryGetClient(out client);
                if (ret)
                {
                    // Exceptions from the inner overload are mostly caught there already. Its
                    // ArgumentNullException cannot occur here because the call only runs when
                    // TryGetClient succeeded.
                    ret = TryGetFolderId(client, resourceId, out folderId);
                }					
            }
            catch ( Exception ex )
            {
                ExceptionHandler.HandleException( ex );
                ret = new FailedResult( ex );
            }
            finally
            {
                ClientPool.ReturnClient(ref client);
            }			

            return ret;
        }

        /// <summary>
        /// Unlike the other methods here, a null client throws ArgumentNullException before the try
        /// block, so it propagates to the caller instead of becoming a FailedResult.
        /// </summary>
        public static Result TryGetFolderId(IDbClient dbClient, Guid resourceId, out Guid folderId)
        {
            Result ret = Result.OKResult;

            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            folderId = Guid.Empty;

            IDataReader dr = null;
            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Matches on the ID column. folderId stays Guid.Empty when no row is found.
                    cmd.CommandText = "SELECT FOLDERID FROM RESOURCES WHERE ID = @ID";
                    cmd.AddParameterWithValue("@ID", resourceId);

                    ret = dbClient.TryExecuteReader(cmd, out dr, true);
                    if (ret)
                    {
                        if (dr.Read())
                        {
                            folderId = dr.GetGuid("FOLDERID");
                            ret = new DataOKResult(1);
                        }
                        dr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                ret = new FailedResult(ex);
            }
            finally
            {
                // Runs after both success and failure, so the reader is released even when GetGuid
                // throws.
                dbClient.CloseReader(ref dr);
            }
            return ret;
        }        
    }
}
