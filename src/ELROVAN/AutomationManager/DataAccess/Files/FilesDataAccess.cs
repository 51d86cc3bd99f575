/*
 * Stores a stream in the FileBlock table as numbered rows of at most 7000 bytes and reads them
 * back in BlockID order into a target stream. TryStoreFile splits the stream and inserts one row
 * per chunk under the file's Guid. TryRestoreFile first asks TryGetMaxBlocks for the block count,
 * then pages through the rows with TryGetReader, writing each chunk, keeping a CRC32, reporting
 * progress and optionally throttling. The delete methods remove blocks by file, by agent, or for
 * files not tied to an open job. Every public method catches exceptions, passes them to
 * ExceptionHandler and returns a FailedResult instead of throwing, and streams are left open for
 * the caller.
 */
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Common.ProgressReporting;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.Security;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using Microsoft.Win32;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ELROVAN.AutomationManager.DataAccess.Files
{
    /// <summary>
    /// Provides routines for storing and retrieving files from the database
    /// </summary>
    public static class FilesDataAccess
    {
        /// <summary>
        /// Largest number of bytes put in one FileBlock row; TryRestoreFile also divides the byte
        /// rate by it to size each page of blocks when throttling.
        /// </summary>
        const int chunkSize = 7000;

        /// <summary>
        /// Provides a method that stores a stream to a IDbClient instance's database.
        /// </summary>
        /// <param name="fileId">The id of the file.</param>
        /// <param name="source">The stream.</param>        
        /// <returns>Result</returns>
        public static Result TryStoreFile(IDbClient dbClient, Guid fileId, Stream source, bool resetStreamPosition = true)
        {
            Result result = null;

            try
            {
                // Without the reset, only the bytes from the current position onward are stored,
                // since the byte count below is Length minus Position.
                if (resetStreamPosition) source.Position = 0;

                // Starts at -1 because it is incremented before each insert, so the first block
                // gets BlockID 0.
                int numberOfBlocks = -1;
                int blockSize = chunkSize;
                // An empty stream, or one already at its end, skips the loop and returns this OK
                // result with no rows written.
                result = Result.OKResult;
                long bytesToStore = source.Length - source.Position;
                long bytesStored = 0;
                while (bytesStored < bytesToStore)
                {
                    numberOfBlocks++;
                    // Only the final chunk is shortened: for a 15000-byte stream the rows are
                    // BlockID 0 and 1 with 7000 bytes each and BlockID 2 with the remaining 1000.
                    blockSize = (int)Math.Min(blockSize, bytesToStore - bytesStored);

                    byte[] buffer = new byte[blockSize];
                    int readAmount = source.Read(buffer, 0, buffer.Length);
                    if (readAmount <= 0) continue;
                    bytesStored += readAmount;

                    using (IDbCommand dbCommand = dbClient.GetCommand())
                    {
                        dbCommand.CommandType = CommandType.Text;
                        dbCommand.CommandText = "INSERT INTO FileBlock (UniqueID, BlockID, BlockData, LastBlock, RowIncluded) VALUES (@UniqueID, @BlockID, @BlockData, @LastBlock, @RowIncluded)";

                        dbCommand.AddParameterWithValue("@UniqueID", fileId);
                        dbCommand.AddParameterWithValue("@BlockID", numberOfBlocks);
                        dbCommand.AddParameterWithValue("@RowIncluded", false);
                        // LastBlock receives a newly generated Guid for every row, the first and
                        // the final one alike.
                        dbCommand.AddParameterWithValue("@LastBlock", Guid.NewGuid());
                        dbCommand.AddParameterWithValue("@BlockData", buffer.ToArray());

                        // The last insert's result becomes the method's result.
                        result = dbClient.TryExecute(dbCommand, true);
                    }

                    // Stops at the first insert that affects no rows, leaving the blocks already
                    // inserted in place and returning that result.
                    if (!result.HasRecordsAffected) break;
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }


            // stream should be closed by caller
            return result;
        }

        /// <summary>
        /// Writes the file's blocks to target in BlockID order, starting at the target's current
        /// position. progressCallback may be null; returning false from it stops the restore early,
        /// which still yields an OK result but DataOKResult(0) instead of DataOKResult(1).
        /// </summary>
        public static Result TryRestoreFile(IDbClient dbClient, Stream target, Guid fileId, FileProgressCallback progressCallback, int byteRate)
        {
            Result result;
            // Fed with every chunk so the checksum of the restored data is known at the end
            // without rereading the target.
            var crc32 = new CRC32();
            IDataReader reader = null;
            bool keepGoing = true;
            try
            {
                var progress = new FileProgress
                {
                    FileID = fileId,
                    SpeedBps = 0,
                    CRC32 = 0
                };
                // maxBlocks is MAX(BlockID)+1, used both as the loop bound and as the denominator
                // for progress percentages.
                result = TryGetMaxBlocks(dbClient, fileId, out double maxBlocks);

                if (result)
                {
                    // Read from the LocalMachine registry with 100 as the fallback argument, and
                    // passed on to the SpeedLimiter.
                    var configuredParallelism = RegistryOperations.GetDWord(RegistryHive.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Session Manager\Memory Management", RegAgentConstants.FILE_RESTORE_MAX_PARALLELISM, 100);
                    SpeedLimiter speedLimiter = new SpeedLimiter(byteRate, chunkSize, configuredParallelism);
                    // Blocks fetched per query: with throttling, byteRate divided by the chunk
                    // size, e.g. byteRate 70000 gives 10 blocks per page and 3000 rounds to 0 and
                    // is raised to 1; without throttling, the whole file comes in one query.
                    var maxBlocks_ = speedLimiter.Enabled ? (int)Math.Max(1, Math.Round((decimal)byteRate / chunkSize)) : (int)maxBlocks;
                    var sw = new Stopwatch();

                    int startBlock = 0;
                    double blockNum = 0;
                    // Reported speed until the first one-second sample replaces it.
                    double speedAverage = byteRate;
                    double lastAverage = 0;
                    sw.Start();
                    long lastElapsed = sw.ElapsedMilliseconds;
                    long dbBytes = 0;
                    // blockNum counts rows actually read, so the loop ends once as many rows as
                    // maxBlocks have arrived, or when the callback or a failed query clears
                    // keepGoing.
                    while (keepGoing && blockNum < maxBlocks)
                    {
                        using (IDbCommand dbCommand = dbClient.GetCommand())
                        {
                            // A new command per page keeps the range parameters added by
                            // TryGetReader from piling up on one command.
                            result = TryGetReader(dbClient, dbCommand, fileId, startBlock, maxBlocks_, out reader);
                            if (result)
                            {
                                // Advanced before reading so the next page starts right after this
                                // page's BlockID range.
                                startBlock += maxBlocks_;

                                while (keepGoing && reader.Read())
                                {
                                    blockNum++;
                                    var readLength = 0;
                                    var chunk = reader[ELROVAN.AgentCoreLib.Cloud.Constants.FILE_BLOCK_DATA];
                                    // A row with NULL BlockData still counts as a block but writes
                                    // nothing and adds 0 to the throttle.
                                    if (chunk != DBNull.Value)
                                    {
                                        var bytes = (byte[])chunk;
                                        readLength = bytes.Length;
                                        dbBytes += readLength;
                                        target.Write(bytes, 0, bytes.Length);
                                        // The output buffer is null, so this only feeds the
                                        // checksum.
                                        crc32.TransformBlock(bytes, 0, bytes.Length, null, 0);
                                    }
                                    var milliseconds = sw.ElapsedMilliseconds;
                                    // Speed is resampled at most about once per second: e.g.
                                    // 140000 bytes read over 1.4 seconds since the last sample
                                    // gives 100000 bytes per second.
                                    if (milliseconds - lastElapsed > 1000)
                                    {
                                        var elapsedSeconds = (milliseconds - lastElapsed) / 1000.0;
                                        if (elapsedSeconds > 0)
                                        {
                                            speedAverage = (dbBytes - lastAverage) / elapsedSeconds;
                                        }
                                        lastElapsed = milliseconds;
                                        // Holds the byte total at this sample so the next sample
                                        // measures only the bytes read since.
                                        lastAverage = dbBytes;
                                    }
                                    if (progressCallback != null)
                                    {
                                        try
                                        {
                                            // Rounded percentage of blocks read, e.g. 3 of 8
                                            // blocks gives 37.5, rounded to 38.
                                            progress.Progress = (int)Math.Round(100.0 * ((double)blockNum / maxBlocks), 0);
                                            progress.Size = target.Length;
                                            progress.SpeedBps = speedAverage;
                                            // A false return stops both reading loops; an
                                            // exception from the callback is swallowed and
                                            // keepGoing keeps its value.
                                            keepGoing = progressCallback(null, progress);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    if (speedLimiter.Enabled && keepGoing)
                                    {
                                        // Passes the bytes just written so the limiter can pace to
                                        // byteRate; skipped once a stop has been requested.
                                        speedLimiter.Throttle(readLength);
                                    }
                                }

                                // Cancelling before Close lets the reader close without reading
                                // through rows left unread when the callback stopped the page
                                // early.
                                dbCommand.Cancel();
                                try
                                {
                                    reader.Close();
                                }
                                catch (Exception e)
                                {
                                    //ignore
                                }

                                // Flushed after each page so the target holds every block written
                                // so far.
                                target.Flush();
                            }
                            else
                            {
                                // A failed page query ends the restore, and result keeps that
                                // failure.
                                keepGoing = false;
                            }
                        }
                    }

                    if (result)
                    {
                        if (keepGoing)
                        {
                            // 1 marks a restore that ran to the end, 0 one stopped by the
                            // callback.
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }
                    }
                }

                // Runs whether or not all blocks were read, so the final callback reports 100
                // percent with the checksum of whatever was written.
                crc32.TransformFinalBlock(new byte[0], 0, 0);
                progress.CRC32 = crc32.CRCValue;
                progress.Size = target.Length;
                progress.Progress = 100;
                // Unlike the per-block calls, an exception here is not swallowed and turns the
                // result into a FailedResult.
                if (progressCallback != null) progressCallback(null, progress);
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // Only the last page's reader is still referenced here; CloseReader gets it on
                // both the success and the exception paths.
                dbClient.CloseReader(ref reader);
            }

            // stream should be closed by caller
            return result;
        }

        /// <summary>
        /// Builds the SELECT for one page of a file's blocks and opens a reader on it; the caller
        /// owns the command and must close the reader.
        /// </summary>
        static Result TryGetReader(IDbClient dbClient, IDbCommand cmd, Guid fileId, int startBlock, int numberOfBlocks, out IDataReader dataReader)
        {
            dataReader = null;
            Result result;

            try
            {
                // A negative count selects every block of the file, in BlockID order.
                if (numberOfBlocks < 0)
                {
                    cmd.CommandText = "SELECT BlockData FROM FileBlock WHERE UniqueId = @UniqueId ORDER BY BlockID";
                }
                else
                {
                    // The range is half-open: startBlock 10 with 10 blocks selects BlockID 10
                    // through 19.
                    cmd.CommandText = "SELECT BlockData FROM FileBlock WHERE UniqueId = @UniqueId AND BlockID >= @MinBlockID AND BlockID < @MaxBlockID ORDER BY BlockID";
                    cmd.AddParameterWithValue("@MinBlockID", startBlock);
                    cmd.AddParameterWithValue("@MaxBlockID", startBlock + numberOfBlocks);
                }
                cmd.AddParameterWithValue("@UniqueId", fileId);
                result = dbClient.TryExecuteReader(cmd, out dataReader, true);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns MAX(BlockID)+1, which equals the block count when IDs run from 0 without gaps as
        /// TryStoreFile writes them, e.g. 3 for blocks 0, 1 and 2.
        /// </summary>
        static Result TryGetMaxBlocks(IDbClient dbClient, Guid fileId, out double maxBlocks)
        {
            Result result = null;
            maxBlocks = 0;
            IDataReader reader = null;
            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = "SELECT MAX(BlockID) + 1 MaxBlocks FROM FileBlock WHERE UniqueId = @UniqueId";
                    dbCommand.AddParameterWithValue("@UniqueId", fileId);
                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            maxBlocks = reader.GetInt("MaxBlocks");
                            // DataOKResult(1) when a row was read; otherwise DataOKResult(0) with
                            // maxBlocks left at 0.
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        /// <summary>
        /// Deletes every block stored under fileId.
        /// </summary>
        public static Result TryDeleteFile(IDbClient dbClient, Guid fileId)
        {
            Result result = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = @"DELETE FROM FileBlock WHERE UniqueId = @UniqueId";
                    dbCommand.AddParameterWithValue("@UniqueId", fileId);

                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// Deletes all FileBlock rows whose AgentId matches agentId, across every file.
        /// </summary>
        public static Result TryDeleteForAgent(IDbClient dbClient, Guid agentId)
        {
            Result result = null;
            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = @"DELETE FROM FileBlock WHERE AgentId = @AgentId";
                    dbCommand.AddParameterWithValue("@AgentId", agentId);

                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// Keeps only files referenced by a job whose summary row has Closed = 0; blocks of files
        /// with no job at all, or with only closed jobs, are deleted.
        /// </summary>
        public static Result TryCleanup(IDbClient dbClient)
        {
            Result result = null;

            try
            {
                using (var dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    dbCommand.CommandText = "DELETE FROM FileBlock WHERE UniqueId NOT IN ( SELECT f.UniqueID FROM FileBlock f INNER JOIN Jobs j on f.UniqueID = j.FileUniqueId INNER JOIN JobSummaryTable jst on j.JobID = jst.JobId WHERE jst.Closed = 0)";
                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

    }
}
