/*
 * Reads and writes rows of a HelpFiles table keyed by a help-file GUID, while the file content
 * itself is stored separately through FilesDataAccess under a FileID that the row points to.
 * Saving goes through TrySaveHelpFile: it checks that the database level supports add-on help,
 * asks whether a row exists, then stores the bytes first and writes the row second so the row
 * carries the stored FileID. Two static fields cache the database-level answer for every later
 * call. Reads parse CRC32, DateTime and FileSize back from the text forms that
 * AddAddOnSQLSaveParameters writes.
 */
using ELROVAN.AutomationManager.Entities.Resources;
using ELROVAN.AutomationManager.Entities.Tasklets;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.DataAccess.Files;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using System.IO;

namespace ELROVAN.AutomationManager.DataAccess.Tasklets
{
    public static partial class HelpDataAccess
    {
        /// <summary>
        /// Set together and never reset; once true, the database level is not checked again.
        /// </summary>
        private static bool _dbLevelChecked;
        private static bool _dbSupportsAddOnHelp;
        /// <summary>
        /// While CheckCurrentDBLevel reports changed as false, this returns false without caching,
        /// so the next call checks again; only a call that sees changed as true reads the support
        /// flag and caches it.
        /// </summary>
        private static bool DBSupportsAddOnHelp() {
            if (!_dbLevelChecked) {
                bool changed;
                AddOnHelper.CheckCurrentDBLevel(out changed);
                if (!changed)
                    return false;
                _dbLevelChecked = true;
                _dbSupportsAddOnHelp = AddOnHelper.DBSupportsAddOnHelp;
            }
            return _dbSupportsAddOnHelp;
        }
        public static Result TryGetFileId(IDbClient dbClient, Guid helpFileId, out Guid fileId) {
            // With no matching row, result keeps the value from TryExecuteReader and fileId stays
            // Guid.Empty; only a found row turns it into DataOKResult(1).
            Result result = Result.NotOK;
            fileId = Guid.Empty;
            IDataReader reader = null;
            try {
                using (IDbCommand dbCommand = dbClient.GetCommand()) {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.AddParameterWithValue("@HelpFileGUID", helpFileId);
                    dbCommand.CommandText = "SELECT FileID FROM HelpFiles WHERE HelpFileGUID = @HelpFileGUID";
                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);
                    if (result) {
                        if (reader.Read()) {
                            fileId = reader.GetGuid("FileID");
                            result = new DataOKResult(1);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex) {
                // Exceptions become a FailedResult, so callers get a failure value instead of a
                // thrown exception.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally {
                // The finally releases the reader even when Read or a getter throws.
                dbClient.CloseReader(ref reader);
            }
            return result;
        }
        public static Result TryGetData(IDbClient dbClient, Guid helpFileId, out HelpFileEntity helpFile) {
            Result result = Result.NotOK;
            helpFile = null;
            IDataReader reader = null;
            try {
                using (IDbCommand dbCommand = dbClient.GetCommand()) {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = "SELECT FileName, CRC32, DateTime, FileSize, FileID FROM HelpFiles WHERE HelpFileGUID = @HelpFileGUID";
                    dbCommand.AddParameterWithValue("@HelpFileGUID", helpFileId);
                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);
                    if (result) {
                        if (reader.Read()) {
                            helpFile = new HelpFileEntity();
                            helpFile.HelpFileGUID = helpFileId;
                            helpFile.FileInfo.FileName = reader.GetString("FileName");
                            // CRC32 is stored as hex text; text that doesn't parse gives 0, and
                            // then the entity keeps its own default CRC32.
                            uint crc32 = CRC32FromString(reader.GetString("CRC32"));
                            if (crc32 > 0U)
                                helpFile.FileInfo.CRC32 = crc32;
                            // The text was written as yyyyMMddHHmmss and is turned back into a
                            // date here.
                            helpFile.FileInfo.DateTime = reader.GetString("DateTime").ToDate();
                            helpFile.FileInfo.FileSize = reader.GetLong("FileSize");
                            helpFile.FileInfo.FileID = reader.GetGuid("FileID");
                            result = new DataOKResult(1);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex) {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally {
                dbClient.CloseReader(ref reader);
            }
            return result;
        }
        public static Result TrySaveHelpFiles(IDbClient dbClient, IEnumerable<HelpFileEntity> helpfiles, out bool dbLevelTooLow) {
            // When the level is unsupported the out flag stays true and the result is null rather
            // than a failure result, so callers must check the flag.
            dbLevelTooLow = true;
            if (!DBSupportsAddOnHelp())
                return null;
            dbLevelTooLow = false;
            // Stops at the first failed file; files saved before it stay saved. An empty
            // collection gives OKResult.
            foreach (HelpFileEntity current in helpfiles) {
                Result result = HelpDataAccess.TrySaveHelpFile(dbClient, current, out dbLevelTooLow);
                if (!result)
                    return result;
            }
            return Result.OKResult;
        }
        public static Result TrySaveHelpFile(IDbClient dbClient, HelpFileEntity helpfile, out bool dbLevelTooLow) {
            dbLevelTooLow = true;
            if (!HelpDataAccess.DBSupportsAddOnHelp())
                return null;
            dbLevelTooLow = false;
            bool exists;
            uint existing;
            Guid fileId;
            // Gives whether a row exists, the CRC32 stored for it and its FileID.
            Result result = HelpDataAccess.TryHelpFileExists(dbClient, helpfile.HelpFileGUID, out exists, out existing, out fileId);
            if (!result)
                return result;
            if (exists) {
                // Copying the stored FileID onto the entity makes the bytes step treat this as an
                // update and replace the content under the same id.
                helpfile.FileInfo.FileID = fileId;
                result = HelpDataAccess.TryUpdateHelpFile(dbClient, helpfile, existing);
            }
            else
                result = HelpDataAccess.TryInsertHelpFile(dbClient, helpfile);
            return result;
        }
        private static Result TryInsertHelpFile(IDbClient dbClient, HelpFileEntity helpfile) {
            // Bytes are stored before the row, so a failed store writes no row; 0 is passed
            // because there is no stored CRC to compare against.
            Result result = HelpDataAccess.TrySaveHelpFileBytes(dbClient, helpfile, 0U);
            if (!result)
                return result;
            result = null;
            string commandText = "INSERT INTO HelpFiles (HelpFileGUID, FileName, CRC32, DateTime, FileSize, FileID) VALUES (@HelpFileGUID, @FileName, @CRC32, @DateTime, @FileSize, @FileID)";
            using (IDbCommand command = dbClient.GetCommand())
            {
                command.CommandText = commandText;
                AddAddOnSQLSaveParameters(helpfile, command);
                result = dbClient.TryExecute(command, true);
            }
            return result;
        }
        private static Result TryUpdateHelpFile(IDbClient dbClient, HelpFileEntity helpfile, uint existingFileCRC) {
            Result result = HelpDataAccess.TrySaveHelpFileBytes(dbClient, helpfile, existingFileCRC);
            if (!result)
                return result;
            result = null;
            // Uses the same parameter set as the insert, with HelpFileGUID as the key.
            string commandText = "UPDATE HelpFiles SET FileName = @FileName, CRC32 = @CRC32, DateTime = @DateTime, FileSize = @FileSize, FileID = @FileID WHERE HelpFileGUID = @HelpFileGUID";
            using (IDbCommand command = dbClient.GetCommand())
            {
                command.CommandText = commandText;
                AddAddOnSQLSaveParameters(helpfile, command);
                result = dbClient.TryExecute(command, true);
            }
            return result;
        }
        public static Result TryDeleteHelpFile(IDbClient dbClient, Guid HelpFileGUID) {
            Result result = null;
            // Returns null when the level is unsupported; unlike the save methods there is no out
            // flag to tell this apart.
            if (!DBSupportsAddOnHelp())
                return null;
            string commandText = "DELETE FROM HelpFiles WHERE HelpFileGUID = @HelpFileGUID";
            using (IDbCommand command = dbClient.GetCommand()) {
                command.CommandText = commandText;
                command.AddParameterWithValue("@HelpFileGUID", HelpFileGUID);
                result = dbClient.TryExecute(command, true);
            }
            return result;
        }
        private static void AddAddOnSQLSaveParameters(HelpFileEntity helpfile, IDbCommand cmd) {
            cmd.AddParameterWithValue("@HelpFileGUID", helpfile.HelpFileGUID);
            cmd.AddParameterWithValue("@FileName", helpfile.FileInfo.FileName);
            // The CRC32 is written as 8 uppercase hex digits, e.g. 255 becomes "000000FF", which
            // CRC32FromString reads back.
            cmd.AddParameterWithValue("@CRC32", helpfile.FileInfo.CRC32.ToString("X8"));
            cmd.AddParameterWithValue("@DateTime", helpfile.FileInfo.DateTime.ToString("yyyyMMddHHmmss"));
            // FileSize goes in as decimal text and is read back with GetLong.
            cmd.AddParameterWithValue("@FileSize", helpfile.FileInfo.FileSize.ToString());
            cmd.AddParameterWithValue("@FileID", helpfile.FileInfo.FileID);
        }
        /// <summary>
        /// Returns null, not a failure result, when the entity, its FileInfo or its bytes are
        /// missing, or when deleting or storing fails.
        /// </summary>
        private static Result TrySaveHelpFileBytes(IDbClient dbClient, HelpFileEntity helpfile, uint existingFileCRC) {
            Result result = null;
            if (helpfile == null)
                return result;
            FileEntity fileInfo = helpfile.FileInfo;
            if (fileInfo == null)
                return result;
            Guid fileId = helpfile.FileInfo.FileID;
            bool isUpdate = false;
            // A valid FileID means content is already stored; if both CRCs are equal, e.g. 0x1234
            // on both sides, nothing is written and OKResult is returned.
            if (fileId.IsValid()) {
                isUpdate = true;
                uint currentCRC = helpfile.FileInfo.CRC32;
                if (currentCRC.Equals(existingFileCRC)) {
                    result = Result.OKResult;
                    return result;
                }
            }
            MemoryStream memoryStream = HelpDataAccess.TryGetStreamFromFileBytes(helpfile.HelpFileBytes);
            if (memoryStream == null)
                return result;
            bool canStore = true;
            // The old content is deleted before new content is stored under the same id; if the
            // delete fails, nothing is stored and the result stays null.
            if (isUpdate && !FilesDataAccess.TryDeleteFile(dbClient, fileId))
                canStore = false;
            if (canStore) {
                // New content gets a fresh GUID, which is written back to the entity only after
                // the store succeeds, so the following INSERT or UPDATE uses it.
                if (!fileId.IsValid())
                    fileId = Guid.NewGuid();
                if (FilesDataAccess.TryStoreFile(dbClient, fileId, memoryStream, true)) {
                    helpfile.FileInfo.FileID = fileId;
                    result = Result.OKResult;
                }
            }
            // Once created, the stream is closed on every path, whether or not the store worked.
            memoryStream.Close();
            memoryStream.TryDispose(false);
            return result;
        }
        /// <summary>
        /// Null input gives null; otherwise the stream wraps the given array, and any exception is
        /// reported and also gives null.
        /// </summary>
        private static MemoryStream TryGetStreamFromFileBytes(byte[] fileBytes) {
            MemoryStream memoryStream = null;
            if (fileBytes != null)
            {
                try
                {
                    memoryStream = new MemoryStream(fileBytes);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
            return memoryStream;
        }
        private static uint CRC32FromString(string crc32) {
            uint result;
            // Parsing is hex with the invariant culture: "FFFFFFFF" gives 4294967295, while null,
            // "0x1A" or a value over eight digits such as "1FFFFFFFF" fails and gives 0.
            if (!uint.TryParse(crc32, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
                result = 0U;
            return result;
        }
    }
}
