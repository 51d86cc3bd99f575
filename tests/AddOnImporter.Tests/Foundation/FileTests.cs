/*
 * Checks the file and folder helpers against a temporary tree built in the constructor and removed
 * in Dispose. xUnit creates a new instance for each test, so every test starts with the same two
 * files. The long-path helpers are driven through two 120-character folder names. The ordinary
 * helpers return Result values whose failures carry an error text instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Foundation
{
    public class FileTests : IDisposable
    {
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "am-foundation-" + Guid.NewGuid().ToString("N"));

        public FileTests()
        {
            Directory.CreateDirectory(Path.Combine(_Root, "src", "sub"));
            File.WriteAllText(Path.Combine(_Root, "src", "a.txt"), "alpha");
            File.WriteAllBytes(Path.Combine(_Root, "src", "sub", "b.txt"), Encoding.Unicode.GetBytes("beta")); // ReadFile reads UTF-16
        }

        public void Dispose() { if (Directory.Exists(_Root)) Directory.Delete(_Root, true); }

        [Fact]
        public void LongPathOperationsCopyReadAndDeleteATree()
        {
            var src = Path.Combine(_Root, "src");
            // Two 120-character segments push the destination path past 240 characters.
            var dest = Path.Combine(_Root, "long", new string('d', 120), new string('e', 120));
            var copied = new List<string>();

            // The callback gets one entry per copied file, so the file at the top and the one in
            // the subfolder give a count of 2.
            Assert.True(LongFolderOperations.CopyFolder(src, dest, null, copied.Add));
            Assert.Equal(2, copied.Count);
            Assert.Equal("beta", LongFileOperations.ReadFile(Path.Combine(dest, "sub", "b.txt")));
            Assert.True(LongFileOperations.CopyFile(Path.Combine(dest, "a.txt"), Path.Combine(dest, "c.txt")));
            // FileLength counts bytes: "alpha" written by WriteAllText as UTF-8 is 5 bytes.
            Assert.Equal(5, LongFileOperations.FileLength(Path.Combine(dest, "c.txt")));
            Assert.True(LongFolderOperations.MoveFolder(dest, dest + "2"));
            Assert.True(LongFolderOperations.DeleteFolder(dest + "2"));
            Assert.False(LongFolderOperations.FolderExists(dest + "2"));
            // A missing source gives false, not an exception.
            Assert.False(LongFolderOperations.CopyFolder(Path.Combine(_Root, "missing"), dest));
        }

        [Fact]
        public void FileAndFolderOperationsReportFailuresAsResults()
        {
            var src = Path.Combine(_Root, "src");
            var dest = Path.Combine(_Root, "copy");

            Assert.True(FolderOperations.CopyFolder(src, dest));
            Assert.True(FileOperations.FileExists(Path.Combine(dest, "sub", "b.txt")));
            Assert.True(FileOperations.TryGetFileInfo(Path.Combine(dest, "a.txt"), out FileInfo info) && info.Length == 5);
            Assert.True(FileOperations.CopyFile(Path.Combine(dest, "a.txt"), Path.Combine(dest, "z.txt")));
            // With overwriteDestination false, an existing target counts as a failure, not a
            // silent skip.
            Assert.False(FileOperations.CopyFile(Path.Combine(dest, "a.txt"), Path.Combine(dest, "z.txt"), overwriteDestination: false));
            Assert.False(FileOperations.CopyFile(Path.Combine(dest, "none.txt"), Path.Combine(dest, "y.txt")));
            Assert.True(FolderOperations.DeleteFolder(dest));
            Assert.False(Directory.Exists(dest));

            // Result converts to bool for the assertion and carries an error text that names the
            // missing path.
            Result missing = FolderOperations.CopyFolder(Path.Combine(_Root, "missing"), dest, null, null);
            Assert.False(missing);
            Assert.Contains("missing", missing.Error);
            Assert.Equal("a_b", FileOperations.ReplaceInvalidFileNameChars("a/b", "_"));
        }

        [Fact]
        public void CopyingAFolderFailsWhenASubfolderCannotBeCopied()
        {
            var src = Path.Combine(_Root, "src");
            var dest = Path.Combine(_Root, "copy");
            Directory.CreateDirectory(dest);
            // A file named sub sits where the subfolder must be created, so both helpers must
            // report the whole copy as failed.
            File.WriteAllText(Path.Combine(dest, "sub"), "a file where the subfolder goes");

            Assert.False(FolderOperations.CopyFolder(src, dest));
            Assert.False(LongFolderOperations.CopyFolder(src, dest));
        }
    }
}
