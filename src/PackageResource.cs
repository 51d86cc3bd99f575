/*
 * Loads a package file into a shared static Package and classifies it as a connector, building
 * block or tasklet samples. InitializeFromLocation replaces any previously opened stream and
 * resets the TaskletImportManager singleton, so the next import reads this package. ExtractContent
 * then extracts everything to the package's extraction path and needs a prior successful load.
 */
using System;
using System.IO;
using System.Linq;
using PackageManager;

namespace AddOnImporter
{
    internal static class PackageResource
    {
        public static Package Package { get; private set; }

        /// <summary>
        /// Held so it can be disposed when a new package replaces it or when scanning fails.
        /// </summary>
        private static Stream packageStream;

        internal static bool InitializeFromLocation(string packagePath)
        {
            if (packagePath == null) throw new ArgumentNullException("packagePath");

            // The file is opened before the old stream is disposed, so a missing or unreadable
            // file throws and leaves the previous stream in place.
            var stream = File.OpenRead(packagePath);
            if (packageStream != null) packageStream.Dispose();
            packageStream = stream;
            Package = new Package(stream, "PACKAGE_KEY_PLACEHOLDER");
            GalvoMex.Singleton<TaskletImportManager>.Reset(); // the contents listed are those of this package

            // If scanning throws the zip exception, the file is not an archive; the stream is
            // released and the method returns false.
            try { Package.Archive.Scan(); } catch (nsoftware.IPWorksZip.IPWorksZipException) { packageStream.Dispose(); packageStream = null; return false; } // not an archive: no package

            // The checks run in the order connector, building block, tasklet samples, and the
            // first whose marker file and package type both match wins. Types compare
            // case-insensitively through ToLower, so "Tasklets" matches "tasklets".
            if (Package.ContainsFile("console_login.xcp"))
            {
                var xcp = Package.ExtractResource("console_login.xcp");
                if (Package.GetPackageType().Any(pt => pt.ToLower() == "registry_based_connector"))
                {
                    Package.IsConnector = true;
                    Package.ReadContents();
                    return true;
                }
            }

            if (Package.ContainsFile("bb_manifest.xml") && Package.GetPackageType().Any(pt => pt.ToLower() == "building_block"))
            {
                Package.IsBuildingBlock = true;
                Package.GetExtractionFolder();
                return true;
            }

            if (Package.ContainsFile("taskletconfig.xml") && Package.GetPackageType().Any(pt => pt.ToLower() == "tasklets"))
            {
                Package.IsSamples = true;
                Package.GetExtractionFolder();
                return true;
            }
            // When no marker and type match, the method returns false, and bgWorker_DoWork treats
            // the package as invalid.
            return false;
        }

        /// <summary>
        /// Package must already have been set by InitializeFromLocation.
        /// </summary>
        public static bool ExtractContent(out string outputMessage)
        {
            return Package.ExtractAll(Package.PackageExtractionPath, out outputMessage);
        }
    }
}
