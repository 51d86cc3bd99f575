/*
 * Looks up one help file row by its GUID with a parameterised query. It reports whether the row
 * was found, along with the CRC32 and file id stored in it.
 */
using System;
using System.Data;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;

namespace ELROVAN.AutomationManager.DataAccess.Tasklets
{
    public static partial class HelpDataAccess
    {
        /// <summary>
        /// Checks whether a help file row exists; returns the CRC32 and the file id it holds.
        /// </summary>
        public static Result TryHelpFileExists(IDbClient dbClient, Guid helpFileId, out bool exists, out uint crc32, out Guid fileId)
        {
            // The outputs are set first, so a missing row, a failed query or an exception leaves
            // them as false, 0 and Guid.Empty.
            exists = false;
            crc32 = 0U;
            fileId = Guid.Empty;
            Result result;
            // The reader is declared outside the try so the finally block can close it on every
            // path.
            IDataReader reader = null;
            try {
                using (IDbCommand dbCommand = dbClient.GetCommand()) {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = "SELECT CRC32, FileID FROM HelpFiles WHERE HelpFileGUID = @HelpFileGUID";
                    dbCommand.AddParameterWithValue("@HelpFileGUID", helpFileId);
                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);
                    if (result) {
                        if (reader.Read()) {
                            exists = true;
                            // The CRC32 column is read as a string and converted by
                            // CRC32FromString.
                            crc32 = CRC32FromString(reader.GetString("CRC32"));
                            fileId = reader.GetGuid("FileID");
                        }
                        reader.Close();
                        // A missing row still counts as success. The data result carries 1 when
                        // the row was found and 0 when it was not.
                        result = new DataOKResult(exists ? 1 : 0);
                    }
                }
            }
            catch (Exception ex) {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally {
                // This also runs after the explicit Close above, and when opening the reader
                // failed or threw.
                dbClient.CloseReader(ref reader);
            }
            return result;
        }
    }
}
