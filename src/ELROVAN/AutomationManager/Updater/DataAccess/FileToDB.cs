/*
 * Moves update component files between disk and the database: it lists stored files, deletes one,
 * and inserts a new one. An insert first streams the file's bytes into the database in numbered
 * blocks through a stored procedure, under a freshly generated guid. Only if that succeeds does it
 * write the metadata row keyed by the same guid. Each public method returns a Result, turning any
 * exception into a FailedResult after passing it to the shared exception handler. Progress goes
 * through the file's ProgressCallback, and during a block upload its boolean return lets the
 * caller cancel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess;
using ELROVAN.AutomationManager.Updater.Shared;
using ELROVAN.AutomationManager.Common;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Updater.DataAccess
{
    /// <summary>
    /// This class provides operations with files in database
    /// </summary>
    public static class FileToDB
    {
        /// <summary>
        /// Get files from database.
        /// </summary>
        /// <param name="dbClient">Database client</param>
        /// <param name="componentFiles">List of files</param>
        public static Result TryGetComponentFiles(IDbClient dbClient, out List<UpdateFileInfo> componentFiles)
        {
            Result result = null;

            // The list stays null unless the query succeeds, so callers must check the returned
            // result before using it.
            componentFiles = null;

            // Declared outside the try so the finally block can still close the reader when
            // reading throws.
            IDataReader reader = null;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = "SELECT [Name], [Guid], [CRC], [Type] FROM [FILESQLTEXT]";

                    result = dbClient.TryExecuteReader(command, out reader, true);

                    if (result)
                    {
                        componentFiles = new List<UpdateFileInfo>();

                        while (reader.Read())
                        {
                            UpdateFileInfo fileInfo = new UpdateFileInfo()
                            {
                                Name = reader.GetString("Name"),
                                Guid = reader.GetGuid("Guid"),
                                CRC = reader.GetString("CRC"),
                                Type = reader.GetIntAsEnum("Type", ComponentFileType.Unknown)
                            };

                            componentFiles.Add(fileInfo);
                        }

                        reader.Close();

                        // On success the result carries the number of rows read; for example,
                        // three rows give DataOKResult(3).
                        result = new DataOKResult(componentFiles.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs on the success, failure and exception paths alike.
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Remove file from database
        /// </summary>
        /// <param name="dbClient">Database client</param>
        /// <param name="updateFile">File to remove</param>
        public static Result TryRemoveComponentFile(IDbClient dbClient, UpdateFileInfo updateFile)
        {
            Result result = null;

            try
            {
                // Progress is reported at 10 before the text row is deleted, 90 between the two
                // deletes, and 100 after the image rows are deleted.
                FileProgress progress = new FileProgress()
                {
                    FileID = updateFile.Guid,
                    FileName = updateFile.Name,
                    Progress = 10
                };

                updateFile.ProgressCallback.Invoke(null, progress);

                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = "DELETE FROM [FILESQLTEXT] WHERE [Guid] = @Guid";

                    command.AddParameterWithValue("@Guid", updateFile.Guid);

                    result = dbClient.TryExecute(command, true);
                }

                // Image rows are deleted only after the text row delete succeeds; if this second
                // delete fails, the text row is already gone and the returned result carries the
                // failure.
                if (result)
                {
                    progress.Progress = 90;

                    updateFile.ProgressCallback.Invoke(null, progress);

                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;

                        command.CommandText = "DELETE FROM [FILESQLIMAGE] WHERE [Guid] = @Guid";

                        command.AddParameterWithValue("@Guid", updateFile.Guid);

                        result = dbClient.TryExecute(command, true);

                        if (result)
                        {
                            progress.Progress = 100;

                            updateFile.ProgressCallback.Invoke(null, progress);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Add component file
        /// </summary>
        /// <param name="dbClient">Database client</param>
        /// <param name="fileInfo">Component file info</param>
        public static Result TryInsertComponentFile(IDbClient dbClient, PackageFileInfo fileInfo)
        {
            Result result;

            try
            {
                // The same guid is passed to TryStoreFile, where it tags every stored block as
                // @PackageGuid, and it becomes the metadata row's [Guid], which ties the blocks to
                // the row.
                Guid fileGuid = Guid.NewGuid();

                result = TryStoreFile(dbClient, fileGuid, fileInfo);

                // The metadata row is written only after every block was stored. A failed or
                // cancelled upload leaves no FILESQLTEXT row, and nothing here removes the blocks
                // already sent.
                if (result)
                {
                    string name, version;

                    // string.Equals is ordinal and case-sensitive, so "setup.MSI" takes the else
                    // branch and its name is read from the version resource rather than the MSI
                    // properties.
                    if (fileInfo.Info.Extension.Equals(".msi"))
                    {
                        name = MsiHelper.GetMsiProperty(fileInfo.Info.FullName, "ProductName");

                        version = MsiHelper.GetMsiProperty(fileInfo.Info.FullName, "ProductVersion");
                    }
                    else
                    {
                        // An executable with no product name in its version resource gets an empty
                        // name; the version comes from the package info, not from the file itself.
                        name = FileVersionInfo.GetVersionInfo(fileInfo.Info.FullName).ProductName ?? string.Empty;

                        version = fileInfo.Version;
                    }

                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;

                        command.CommandText = "INSERT INTO [FILESQLTEXT] ([Guid], [PackageGuid], [Name], [FileName], [Size], [CRC], [TimeStamp], [WUpdate], [DestinationPath], [Version], [Type], [CreationTime], [LastReleasedVersion]) VALUES (@Guid, @PackageGuid, @Name, @FileName, @Size, @CRC, @TimeStamp, @WUpdate, @DestinationPath, @Version, @Type, getdate(), @LastReleasedVersion)";

                        // Known installer names map to fixed package guids, and any other name
                        // gets a random one.
                        command.AddParameterWithValue("@PackageGuid", GetGuid(fileInfo.Info.Name));

                        // Each string value passes through PrepareSQL with a length limit of its
                        // own for that column.
                        command.AddParameterWithValue("@FileName", dbClient.PrepareSQL(fileInfo.Info.Name, 255));

                        command.AddParameterWithValue("@DestinationPath", dbClient.PrepareSQL(fileInfo.DestinationPath, 255));

                        command.AddParameterWithValue("@CRC", dbClient.PrepareSQL(fileInfo.CRC, 80));

                        command.AddParameterWithValue("@TimeStamp", dbClient.PrepareSQL(fileInfo.TimeStamp, 48));

                        command.AddParameterWithValue("@Version", dbClient.PrepareSQL(version, 80));

                        command.AddParameterWithValue("@Name", dbClient.PrepareSQL(name, 255));

                        // The size is stored as invariant-culture text, so a 1048576-byte file
                        // becomes "1048576" with no group separators.
                        command.AddParameterWithValue("@Size", dbClient.PrepareSQL(fileInfo.Info.Length.ToString(CultureInfo.InvariantCulture), 80));

						command.AddParameterWithValue("@LastReleasedVersion", 32);

                        command.AddParameterWithValue("@Type", (int)fileInfo.Type);

                        command.AddParameterWithValue("@WUpdate", true);

                        command.AddParameterWithValue("@Guid", fileGuid);

						result = dbClient.TryExecute(command, true);
                    }

                    GC.Collect(); // Release memory
                    GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Get package guid by file name
        /// </summary>
        /// <param name="name">File name</param>
        private static Guid GetGuid(string name)
        {
            if (StringLike.Like(name.ToUpper(), "DispatcherSetupX86*.msi")) return Constants.DISPATCHER_X86_MSI_GUID;

            if (StringLike.Like(name.ToUpper(), "DispatcherSetupX64*.msi")) return Constants.DISPATCHER_X64_MSI_GUID;

            // Exact names are compared after uppercasing, so "DispatcherUpdate.exe" matches
            // "DISPATCHERUPDATE.EXE".
            if (name.ToUpper().Equals("DISPATCHERUPDATE.EXE")) return Constants.DISPATCHER_UPDATER_GUID;

            if (name.ToUpper().Equals("CSHARPAGENTUPDATE.EXE")) return Constants.AGENT_CSHARP_UPDATER_GUID;

            if (StringLike.Like(name.ToUpper(), "CSharpAgentSetupX86*.msi")) return Constants.AGENT_CSHARP_X86_MSI_GUID;

            if (StringLike.Like(name.ToUpper(), "CSharpAgentSetupX64*.msi")) return Constants.AGENT_CSHARP_X64_MSI_GUID;

            if (StringLike.Like(name.ToUpper(), "AgentSetupX86*.msi")) return Constants.AGENT_X86_MSI_GUID;

            if (StringLike.Like(name.ToUpper(), "ConsoleSetupX86*.msi")) return Constants.CONSOLE_X86_MSI_GUID;

            if (name.ToUpper().Equals("DEPLOY_TOOL.EXE")) return Constants.DEPLOYER_GUID;

            // An unmatched name gets a new random guid, so each insert of such a file gets a
            // different package guid.
            return Guid.NewGuid();
        }

        /// <summary>
        /// Store file to database
        /// </summary>
        /// <param name="dbClient">Database client</param>
        /// <param name="fileGuid">File guid</param>
        /// <param name="fileInfo">File</param>
        private static Result TryStoreFile(IDbClient dbClient, Guid fileGuid, PackageFileInfo fileInfo)
        {
            Result result;

            try
            {
                // A 15000-byte file is sent as parts 0, 1 and 2 of 7000, 7000 and 1000 bytes,
                // because the last block is shrunk to what remains.
                int blockSize = 7000; // 7 KB in the block

                // Incremented before each insert, so the first block is stored as part number 0.
                int part = -1;

                FileProgress progress = new FileProgress()
                {
                    FileID = fileGuid,
                    FileName = fileInfo.Info.Name,
                    SpeedBps = 0,
                    CRC32 = 0
                };

                using (FileStream fs = new FileStream(fileInfo.Info.FullName, FileMode.Open, FileAccess.Read))
                {
                    long length = fs.Length;

                    long remaining = length;

                    long pos = 0;

                    bool ok = true;

                    Stopwatch stopwatch = new Stopwatch();

                    stopwatch.Start();

                    long lastPos = 0;

                    // st2 holds the time of the last speed sample, and st1 is set to the current
                    // time after each block.
                    long st1, st2 = stopwatch.ElapsedMilliseconds;

                    double speedBps = 0;

                    // Starts as OK, so an empty file skips the loop and returns success without
                    // writing any block.
                    result = Result.OKResult;

                    while (remaining > 0 && ok)
                    {
                        if (remaining < blockSize)
                        {
                            blockSize = (int)remaining;
                        }

                        byte[] block = new byte[blockSize];

                        int bytes = fs.Read(block, 0, blockSize);

                        if (bytes > 0)
                        {
                            pos += bytes;

                            remaining -= bytes;

                            part++;

                            using (IDbCommand command = dbClient.GetCommand())
                            {
                                command.CommandType = CommandType.StoredProcedure;

                                command.CommandText = "spRDXUpdateFILE";

                                command.AddParameterWithValue("@PackageGuid", fileGuid);

                                command.AddParameterWithValue("@PartNumber", part);

                                command.AddParameterWithValue("@WUpdate", false);

                                // Every block gets its own random image guid while sharing the
                                // file guid.
                                command.AddParameterWithValue("@ImageGuid", Guid.NewGuid());

                                command.AddParameterWithValue("@Block", block.ToArray());

                                result = dbClient.TryExecute(command, true);
                            }
                        }

                        if (result)
                        {
                            st1 = stopwatch.ElapsedMilliseconds;

                            // Speed is recomputed only after more than a second has passed,
                            // averaged over that window; 21000 bytes over 1.5 s gives 14000 B/s.
                            // Reports in between repeat the last value.
                            if ((st1 - st2) > 1000) // Calculate speed every second
                            {
                                double seconds = (st1 - st2) / 1000.0;

                                if (seconds > 0)
                                {
                                    speedBps = (pos - lastPos) / seconds;
                                }

                                st2 = st1;

                                lastPos = pos;
                            }

                            if (fileInfo.ProgressCallback != null)
                            {
                                // An exception thrown while reporting is swallowed and leaves ok
                                // and result unchanged, so the upload goes on.
                                try
                                {
                                    // Percent of bytes sent, rounded: 7000 of 15000 gives 46.67,
                                    // which rounds to 47.
                                    progress.Progress = (int)Math.Round(100 * ((double)pos / (double)length), 0);

                                    progress.Size = pos;

                                    progress.SpeedBps = speedBps;

                                    // A false return ends the loop after this block and turns the
                                    // result into a cancellation failure.
                                    ok = fileInfo.ProgressCallback(null, progress);

                                    if (!ok)
                                    {
                                        result = new FailedResult(new OperationCanceledException());
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            // A failed block insert ends the loop and that failure is returned;
                            // blocks stored earlier stay in the database.
                            ok = false;
                        }
                    }

                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
    }
}
