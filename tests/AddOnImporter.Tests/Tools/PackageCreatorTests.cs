/*
 * Tests package creation end to end. Packages are built into a per-test temp folder and then
 * opened through the installer's readers, `PackageResource` and `PackageManager.Package`. The
 * tests check package type, version, listed files and their CRCs. `PackageResource.Package` and
 * `PackageManager.Package.IsConnector` are static, so one test's package and connector flag would
 * leak into the next unless `Dispose` resets them. xUnit builds a new instance for every test,
 * which gives each test its own `_folder`.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ELROVAN.AutomationManager.Tasklets;
using ELROVAN.AutomationManager.Updater.Shared;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace AddOnImporter.Tests.Tools
{
    public class PackageCreatorTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance gets a fresh,
        /// unique folder under the temp path.
        /// </summary>
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "am-pkg-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            // The null-conditional call covers tests that never opened a package through
            // `PackageResource`.
            PackageResource.Package?.CleanUp();
            // The flag is static, so a connector package opened in one test would otherwise still
            // be reported as a connector in the next.
            PackageManager.Package.IsConnector = false;
            // The recursive delete removes the built packages together with their source files.
            _folder.Delete(true);
        }

        [Fact]
        public void UpdatePackageOfTaskletFilesIsOpenedByTheInstallerAsConnector()
        {
            DirectoryInfo tasklets = _folder.CreateSubdirectory("tasklets");
            // The signing certificate is disposed, and so removed from the store, before the
            // package is built; the tasklet import near the end of the test runs without it.
            using (var signing = new TestCertificate("Tasklet signing test"))
            {
                var signer = TestTasklets.Signer(signing);
                // The .tsk file holds a single exported tasklet named Restart, signed with the
                // test certificate.
                TestTasklets.WriteTskFile(Path.Combine(tasklets.FullName, "Restart.tsk"), signer, TestTasklets.New("Restart", signer).Export(signer));
            }
            // `TaskletFileNames` uses a collection initializer, so "Restart.tsk" is added to the
            // collection the settings object already holds. The "out" folder of `TargetFile` is
            // not created by the test.
            var settings = new PackageCreationSettings
            {
                TaskletFolder = tasklets,
                TaskletFileNames = { "Restart.tsk" },
                Version = "1.2.0.3",
                TargetFile = new FileInfo(Path.Combine(_folder.FullName, "out", "Connector.nupkg")),
                PasswordProtected = true
            };

            new PackageCreator().CreateTaskletUpdatePackage(settings);
            // Only after the NuGet metadata is added does the installer see the package type; the
            // "registry_based_connector" type plus its marker file make it a connector.
            AddNuGetMetadata(settings.TargetFile.FullName, "registry_based_connector", "console_login.xcp");

            Assert.True(PackageResource.InitializeFromLocation(settings.TargetFile.FullName));
            Assert.True(PackageManager.Package.IsConnector);
            Assert.Equal("1203", PackageResource.Package.GetVersion());
            PackageFileInfo file = Assert.Single(PackageResource.Package.GetTaskletFiles());
            Assert.Equal("Restart.tsk", file.Info.Name);
            Assert.Equal(ComponentFileType.Tasklet, file.Type);
            // The stored CRC is the 8-digit uppercase hex form of `CalculateCRC` over the
            // extracted file.
            Assert.Equal(PackageFileInfo.CalculateCRC(file.Info).ToString("X8"), file.CRC);
            // The extracted file must still import as a tasklet, which shows it was packed
            // unchanged.
            Assert.True(TaskletImporter.ImportELROVANTasklets(file.Info.FullName, out var imported, out _));
            Assert.Equal("Restart", Assert.Single(imported).Entity.Name);
        }

        [Fact]
        public void SolutionPackageNeedsEulaAndListsComponentFilesWithTheirDestination()
        {
            DirectoryInfo components = _folder.CreateSubdirectory("components");
            File.WriteAllText(Path.Combine(components.FullName, "module.xml"), "<module/>");
            // Two files are written to the component folder, but only module.xml is expected to be
            // listed as package content; readme.txt is left out.
            File.WriteAllText(Path.Combine(components.FullName, "readme.txt"), "not an update file");
            var settings = new PackageCreationSettings
            {
                ComponentFolder = components,
                TaskletFolder = _folder.CreateSubdirectory("tasklets"),
                Version = "2.0",
                TargetFile = new FileInfo(Path.Combine(_folder.FullName, "Solution.nupkg"))
            };

            // Without `EulaFile`, `Create` throws before writing the package.
            var error = Assert.Throws<ApplicationException>(() => new PackageCreator().Create(settings));
            Assert.Equal("The package is missing an EULA file.", error.Message);

            settings.EulaFile = new FileInfo(Path.Combine(_folder.FullName, "eula.rtf"));
            File.WriteAllText(settings.EulaFile.FullName, "{\\rtf1 EULA}");
            new PackageCreator().Create(settings);

            using (var package = File.OpenRead(settings.TargetFile.FullName))
            {
                // This time the package is opened directly from a file stream rather than through
                // `PackageResource`.
                PackageFileInfo file = Assert.Single(new PackageManager.Package(package).GetContentFiles());
                // module.xml is typed `ConsoleFile` and destined for `Folders.CONSOLE`.
                Assert.Equal(new object[] { "module.xml", ComponentFileType.ConsoleFile, Folders.CONSOLE }, new object[] { file.Info.Name, file.Type, file.DestinationPath });
                Assert.Equal(PackageFileInfo.CalculateCRC(file.Info).ToString("X8"), file.CRC);
            }
        }

        /// <summary>The NuGet packing of a solution: the .nuspec naming the package type, and the type's marker file.</summary>
        private static void AddNuGetMetadata(string package, string packageType, string markerFile)
        {
            // The version inside the .nuspec matches the one the package was built with.
            string nuspec = "<?xml version=\"1.0\"?><package><metadata><id>Test.Connector</id><version>1.2.0.3</version>" +
                            "<packageTypes><packageType name=\"" + packageType + "\" /></packageTypes></metadata></package>";
            using (var zip = new ZipFile(package))
            {
                // SharpZipLib's `BeginUpdate`/`CommitUpdate` rewrite the existing archive in
                // place, adding the .nuspec and the marker file beside the entries
                // `PackageCreator` wrote.
                zip.BeginUpdate();
                zip.Add(new StaticDataSource(nuspec), "Test.Connector.nuspec");
                zip.Add(new StaticDataSource("<login/>"), markerFile);
                zip.CommitUpdate();
            }
        }

        /// <summary>
        /// SharpZipLib asks the data source for its stream when it writes the entry; each
        /// `GetSource` call returns a new stream over the text as UTF-8.
        /// </summary>
        private sealed class StaticDataSource : IStaticDataSource
        {
            private readonly string _text;
            public StaticDataSource(string text) { _text = text; }
            public Stream GetSource() => new MemoryStream(Encoding.UTF8.GetBytes(_text));
        }
    }
}
