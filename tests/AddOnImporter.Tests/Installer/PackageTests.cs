/*
 * Checks the installer's package handling against real files and a test database. Building-block
 * and samples packages made by SolutionPackages are extracted into a temporary folder. An existing
 * extraction folder is kept when extraction fails and replaced when it succeeds. The headless
 * import that a host starts through AlternativeEntryPoint is polled until it leaves the running
 * status. Each test gets its own GUID-named folder, which Dispose deletes after cleaning up any
 * loaded package.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ELROVAN.AutomationManager.DataAccess.Tasklets;
using ELROVAN.AutomationManager.Tasklets;
using Xunit;

namespace AddOnImporter.Tests.Installer
{
    /// <summary>Extraction of building blocks and samples, and the headless import a host process starts.</summary>
    public class PackageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test writes its packages, targets and
        /// scratch files into a folder of its own.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            // The null-conditional covers tests that loaded no package. Cleanup runs before the
            // folder is deleted recursively.
            PackageResource.Package?.CleanUp();
            Directory.Delete(_folder, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ABuildingBlockOrSamplesAreExtractedToTheirFolder(bool samples)
        {
            // With samples true the package has a samples/ root and type tasklets; otherwise it
            // has a content/ root and type building_block.
            Assert.True(PackageResource.InitializeFromLocation(SolutionPackages.Extractable(_folder, samples)));
            // The chained assignment sets the manager's extraction path and keeps the same path
            // for the checks below.
            string target = PackageManager.Package.PackageExtractionPath = Path.Combine(_folder, "extracted");

            // The message is passed as the assertion text, so a failed extraction shows its
            // reason.
            Assert.True(PackageResource.ExtractContent(out string message), message);
            // Files are read only after cleanup, so the test also checks that extracted files
            // outlive the package's cleanup.
            PackageResource.Package.CleanUp(); // as the program does when it closes

            string root = Path.Combine(target, samples ? "samples" : "content");
            Assert.Equal("readme", File.ReadAllText(Path.Combine(root, "readme.txt")));
            // The package stores docs/guide%20notes.txt. Reading "guide notes.txt" confirms the
            // escaped name is undone on extraction.
            Assert.Equal("guide", File.ReadAllText(Path.Combine(root, "docs", "guide notes.txt")));
            // The package root holds a .nuspec, but none may appear anywhere under the target.
            Assert.Empty(Directory.GetFiles(target, "*.nuspec", SearchOption.AllDirectories));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnExistingFolderIsBackedUpAndRestoredWhenTheExtractionFails(bool fails)
        {
            Assert.True(PackageResource.InitializeFromLocation(SolutionPackages.Extractable(_folder, false)));
            // Creating extracted/old and taking its parent makes the target a folder that already
            // has content before extraction starts.
            string target = PackageManager.Package.PackageExtractionPath = Directory.CreateDirectory(Path.Combine(_folder, "extracted", "old")).Parent.FullName;
            File.WriteAllText(Path.Combine(target, "old", "kept.txt"), "kept");
            // A plain file named content takes the place of the package's content folder, so
            // extraction fails.
            if (fails)
                File.WriteAllText(Path.Combine(target, "content"), "a file where the package has its content folder");

            Assert.Equal(!fails, PackageResource.ExtractContent(out string message));

            // Example with fails=true: ExtractContent returns false, old/kept.txt is still there,
            // content/readme.txt is absent and the message is not empty. With fails=false it is
            // the other way round.
            Assert.Equal(fails, File.Exists(Path.Combine(target, "old", "kept.txt")));
            Assert.Equal(!fails, File.Exists(Path.Combine(target, "content", "readme.txt")));
            Assert.Equal(fails, !string.IsNullOrEmpty(message));
        }

        [Theory]
        [InlineData("right", 2, "2 tasklets successfully imported!")]
        [InlineData("wrong", 3, "Access denied for user")]
        [InlineData("not protected", 3, "Password is invalid.")]
        public void AHostImportsThePackageThroughTheAlternativeEntryPoint(string password, int status, string message)
        {
            using (var db = new TestDatabase(initializeDatastore: false))
            {
                db.RunScript("INSERT INTO dbinfo (dblevel) VALUES (64)");
                AddOnHelper.SetCurrentDBLevel(0); // a host process starts without a level read

                // The right and wrong passwords are protected as a host hands them over. "not
                // protected" is the right password as plain Base64 of its UTF-16 bytes, and it
                // ends as "Password is invalid." rather than as a login attempt.
                var entryPoint = new AlternativeEntryPoint
                {
                    PackagePath = SolutionPackages.Connector(_folder, out _),
                    DbServer = TestDatabase.Server,
                    DbName = db.Name,
                    DbUsername = db.UserName,
                    DbPassword = password == "not protected" ? Convert.ToBase64String(Encoding.Unicode.GetBytes(db.Password)) : Protect(password == "right" ? db.Password : "wrong"),
                    DbType = (int)ELROVAN.DataAccess.DbType.MYSQL
                };
                // This only starts the import. Its outcome arrives later through ProgressStatus
                // and ProgressMessage.
                Assert.True(entryPoint.StartImportTasklets());
                Stopwatch watch = Stopwatch.StartNew();
                // While the status is 1 the import is still running. Polling every 50 ms with a
                // 60-second limit makes a hung import fail the asserts instead of blocking the
                // run.
                while (entryPoint.ProgressStatus == 1 && watch.Elapsed < TimeSpan.FromSeconds(60))
                    Thread.Sleep(50);

                // Only the start of the message is fixed; any text after it may vary.
                Assert.StartsWith(message, entryPoint.ProgressMessage);
                // Status 2 ends the successful import, and status 3 ends both failing cases.
                Assert.Equal(status, entryPoint.ProgressStatus);
                // A successful import writes the connector's four tasklets: Alpha, Beta and Gamma
                // from the add-on file, plus Delta. A failed import writes none.
                Assert.Equal(password == "right" ? "4" : "0", db.Scalar("SELECT COUNT(*) FROM customActionTasklets"));
            }
        }

        [Fact]
        public void AFileThatIsNoPackageEndsTheHeadlessImportFailedAndWritesNothing()
        {
            using (var db = new TestDatabase(initializeDatastore: false))
            {
                db.RunScript("INSERT INTO dbinfo (dblevel) VALUES (64)");
                AddOnHelper.SetCurrentDBLevel(0);
                // Only the extension looks like a package; the content is plain text.
                string path = Path.Combine(_folder, "x.nupkg");
                File.WriteAllText(path, "not a package");

                var entryPoint = new AlternativeEntryPoint { PackagePath = path, DbServer = TestDatabase.Server, DbName = db.Name, DbUsername = db.UserName, DbPassword = Protect(db.Password), DbType = (int)ELROVAN.DataAccess.DbType.MYSQL };
                // Starting still returns true, and the invalid file shows up only in the progress
                // values.
                Assert.True(entryPoint.StartImportTasklets());
                Stopwatch watch = Stopwatch.StartNew();
                while (entryPoint.ProgressStatus == 1 && watch.Elapsed < TimeSpan.FromSeconds(60))
                    Thread.Sleep(50);

                Assert.Equal(3, entryPoint.ProgressStatus);
                Assert.Equal("Solution package is invalid.", entryPoint.ProgressMessage); // as the package page shows it
                // An empty Audit_Log shows that the failed run recorded nothing.
                Assert.Equal("0", db.Scalar("SELECT COUNT(*) FROM Audit_Log"));
            }
        }

        [Fact]
        public void OnlySignedTaskletContentIsRead()
        {
            // Empty add-on and help file GUIDs make this a plain tasklet with help context id 0.
            var tasklet = SolutionPackages.Tasklet(Guid.NewGuid(), 1, "Signed", Guid.Empty, Guid.Empty);
            byte[] signed = SolutionPackages.TaskletFile(tasklet);
            // Decoding gives back the XML, which is then re-encoded without a certificate.
            Assert.True(TaskletDecoder.DecodeContent(signed, out byte[] xml));
            Assert.True(TaskletEncoder.EncodeContent(xml, out byte[] unsigned));

            Assert.True(TaskletImporter.ImportELROVANTasklets(signed, out _, out _));
            // Both inputs hold the same XML, so the signature alone decides whether the importer
            // accepts the content.
            Assert.False(TaskletImporter.ImportELROVANTasklets(unsigned, out _, out _));
        }

        /// <summary>The password as a host hands it over: DPAPI (current user), entropy the reversed SHA-256 of the salt.</summary>
        private static string Protect(string password)
        {
            // The entropy is the SHA-256 hash of the salt's ASCII bytes with the byte order
            // reversed. DPAPI unprotects only with identical entropy, so the reading side has to
            // derive it the same way.
            byte[] entropy = new SHA256CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes("PASSWORD_SALT_PLACEHOLDER"));
            Array.Reverse(entropy);
            // CurrentUser scope ties the ciphertext to the account running the tests. The UTF-16
            // bytes of the password are protected and handed over as Base64.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(password), entropy, DataProtectionScope.CurrentUser));
        }
    }
}
