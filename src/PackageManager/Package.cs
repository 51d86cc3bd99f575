/*
 * Wraps one package archive held in a stream: each instance opens the zip, gives it a fresh
 * working folder under the temp path, and reads a manifest from it on demand. Either ReadContents
 * (package.xml) or GetPackageType (the first .nuspec entry) loads the manifest into Contents.
 * GetVersion, GetTaskletFiles and GetContentFiles then read from that document, and
 * GetExtractionFolder needs the name and version that GetPackageType stores. ExtractAll writes the
 * content or samples entries into a destination folder, backing up and restoring an existing
 * folder around the swap. CleanUp afterwards deletes only the working folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using ELROVAN.AutomationManager.Updater.Shared;
using GalvoMex;
using ELROVAN.ITSM.AMU.Shared;
using nsoftware.IPWorksZip;

namespace PackageManager
{
    public partial class Package
    {
        public static readonly string RUNTIME_LICENSE = "";
        /// <summary>
        /// These flags are static, so every new Package resets IsConnector, IsSamples and
        /// IsBuildingBlock for all instances; a caller must set IsSamples after construction and
        /// before ExtractAll.
        /// </summary>
        public static bool IsConnector { get; set; }
        public static bool IsSamples { get; set; }
        public static bool IsBuildingBlock { get; set; }
        private Stream _resourceStream;
        private string PackageName { get; set; }
        private string PackageVersion { get; set; }
        /// <summary>
        /// Static and set only by GetExtractionFolder, so it holds the path computed for the most
        /// recently asked package.
        /// </summary>
        public static string PackageExtractionPath { get; set; }
        /// <summary>
        /// Follows Archive.ExtractToPath, so it changes while ExtractAll is running and is put back
        /// in its finally block.
        /// </summary>
        private string WorkingFolder => Archive.ExtractToPath;
        /// <summary>
        /// Holds whichever manifest was loaded last: package.xml from ReadContents, or the .nuspec
        /// from GetPackageType, which replaces it.
        /// </summary>
        private XmlDocument Contents { get; set; }
        public Zip Archive { get; private set; }

        public Package(Stream resourceStream, string contentLocation)
        {
            IsConnector = false;
            Archive     = new Zip
                          {
                              Password = PackageCreationSettings.PASSWORD
                          };

            Archive.RuntimeLicense = RUNTIME_LICENSE;
            Archive.SetArchiveInputStream(resourceStream);
            // Each instance extracts into its own new folder under the temp path, named from a new
            // GUID, so two packages never share extracted files.
            Archive.ExtractToPath  = WorkingFolderManager.CreateFolder(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToELROVANString()));
            _resourceStream = resourceStream;

            IsSamples = false;
            IsBuildingBlock = false;
        }

        /// <summary>
        /// The chained constructor runs first, so Archive and _resourceStream are set before the
        /// manifest is read; a null stream leaves Contents null.
        /// </summary>
        public Package(Stream resourceStream) : this(resourceStream, "")
        {
            if (this._resourceStream != null)
            {
                this.ReadContents();
            }
        }

        /// <summary>
        /// Entry names are read lazily: Scan runs only while the file list is still empty.
        /// </summary>
        public bool ContainsFile(string name)
        {
            if (this.Archive.Files.Count == 0)
            {
                this.Archive.Scan();
            }

            ZIPFile zipFile;
            // "*" asks whether any entry with a non-empty name exists at all.
            if (name == "*")
            {
                zipFile = this.Archive.Files.FirstOrDefault((i) => !string.IsNullOrEmpty(i.CompressedName));
            }
            else if ((new Regex(@"\.xml$")).IsMatch(name) && name != "[Content_Types].xml")
            {
                zipFile = this.Archive.Files.FirstOrDefault((i) => i.CompressedName.Contains(name));
            }
            else
            {
                zipFile = this.Archive.Files.FirstOrDefault((i) => i.CompressedName == name);
            }

            return zipFile != null;
        }

        /// <summary>
        /// Finds the first entry whose name contains ".nuspec" and returns null if there is none.
        /// Otherwise it extracts that entry to the working folder, loads it into Contents and
        /// stores the first id and version elements as PackageName and PackageVersion. It returns
        /// the name attribute of each packageType element in document order, so a manifest with two
        /// packageType elements yields a two-item array.
        /// </summary>
        public string[] GetPackageType()
        {
            if (this.Archive.Files.Count == 0)
            {
                this.Archive.Scan();
            }

            string name = this.Archive.Files.Where(i => i.CompressedName.Contains(".nuspec")).FirstOrDefault()?.CompressedName;
            if (name == null)
            {
                return null;
            }

            this.Archive.Extract(name);
            string path = Path.Combine(this.WorkingFolder, name);
            this.Contents = new XmlDocument();
            this.Contents.Load(path);
            this.PackageName = this.Contents.GetElementsByTagName("id")[0].InnerText;
            this.PackageVersion = this.Contents.GetElementsByTagName("version")[0].InnerText;
            XmlNodeList contents = this.Contents.GetElementsByTagName("packageType");
            string[] strArray = new string[contents.Count];
            for (int index2 = 0; index2 < contents.Count; ++index2)
            {
                XmlAttributeCollection attributes = contents[index2].Attributes;
                // An element without attributes leaves null in its slot of the array.
                if (attributes != null)
                {
                    XmlAttribute xmlAttribute = attributes["name"];
                    strArray[index2] = xmlAttribute.Value;
                }
            }
            return strArray;
        }
        /// <summary>
        /// Reads the "version" node first, then passes that value along when reading "fileversion".
        /// Any exception, including one caused by a null Contents, goes to ExceptionHandler, and
        /// the method returns an empty string.
        /// </summary>
        public string GetVersion()
        {
            string version = string.Empty;
            try
            {
                string versionNode = XmlOperations.GetNodeValue(Contents.DocumentElement, "version");
                version = XmlOperations.GetNodeValue(Contents.DocumentElement, "fileversion", versionNode);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return version;
        }

        /// <summary>
        /// Returns the path where the entry should now be under the working folder, or null if
        /// Extract threw.
        /// </summary>
        public string ExtractResource(string name)
        {
            string path = null;
            try
            {
                Archive.Extract(name);
                path = Path.Combine(WorkingFolder, name);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return path;
        }

        /// <summary>
        /// Failures, such as an archive without package.xml, go to ExceptionHandler and are not
        /// thrown, so Contents may stay null or be an empty document.
        /// </summary>
        public void ReadContents()
        {
            try
            {
                Archive.Extract("package.xml");
                string path = Path.Combine(WorkingFolder, "package.xml");
                Contents = new XmlDocument();
                Contents.Load(path);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// An existing destination is filled from a temporary folder; a missing one is created and
        /// extracted into directly. Entries under samples/ or content/ are extracted, with
        /// manifest, relationship and nuspec entries excluded. Returns false with the exception
        /// message on failure.
        /// </summary>
        public bool ExtractAll(string extractionFolder, out string outputMessage)
        {
            bool result;
            string tempFolder = null;
            string backupTempFolder = null;
            outputMessage = null;
            bool isNewExtractionFolder = false;
            // Saved so the finally block can point the archive back at the package's working
            // folder.
            string workingFolder = WorkingFolder;
            try
            {
                if (Directory.Exists(extractionFolder))
                {
                    tempFolder = WorkingFolderManager.CreateFolder(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToELROVANString()));
                }
                else
                {
                    Directory.CreateDirectory(extractionFolder);
                    tempFolder = extractionFolder;
                    isNewExtractionFolder = true;
                }
                Archive.ExtractToPath = tempFolder;
                Archive.ExcludedFiles = "[Content_Types].xml|_rels/*|package/*|*.nuspec";
                Archive.RecurseSubdirectories = true;
                Archive.OverwriteFiles = true;
                Archive.Extract(IsSamples ? "samples/*" : "content/*");

                // Runs on the temporary folder before its contents reach the destination.
                this.FixNugetNames(tempFolder);

                if (!isNewExtractionFolder)
                {
                    backupTempFolder = WorkingFolderManager.CreateFolder(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToELROVANString()));
                    Directory.CreateDirectory(backupTempFolder);

                    // The old contents are backed up before the destination is emptied, so the
                    // catch block can copy them back if a later step fails.
                    DirectoryCopy(extractionFolder, backupTempFolder, true);
                    // DirectoryEmpty removes subdirectories only; files directly in the
                    // destination stay and are overwritten by the copy that follows.
                    DirectoryEmpty(extractionFolder);
                    DirectoryCopy(tempFolder, extractionFolder, true);
                    WorkingFolderManager.CleanUpFolder(tempFolder);
                    WorkingFolderManager.CleanUpFolder(backupTempFolder);
                }
                // The archive is disposed on both success and failure, so this instance cannot
                // extract again after ExtractAll.
                Archive.Dispose();
                result = true;
            }
            catch (Exception ex)
            {
                // A folder that ExtractAll created itself is left as it is on failure and is not
                // rolled back.
                if (!isNewExtractionFolder)
                {
                    if (backupTempFolder != null)
                    {
                        // The backup is copied back only if it holds at least one subdirectory,
                        // because DirectoryNotEmpty counts folders, not files.
                        if (DirectoryNotEmpty(backupTempFolder))
                        {
                            DirectoryCopy(backupTempFolder, extractionFolder, true);
                        }
                        if (Directory.Exists(backupTempFolder))
                        {
                            WorkingFolderManager.CleanUpFolder(backupTempFolder);
                        }
                    }
                    if (tempFolder != null && Directory.Exists(tempFolder))
                    {
                        WorkingFolderManager.CleanUpFolder(tempFolder);
                    }
                }
                Archive.Dispose();
                outputMessage = ex.Message;
                result = false;
            }
            finally
            {
                Archive.ExtractToPath = workingFolder; // CleanUp removes the package's working folder, not the extracted one
            }
            return result;
        }
        /// <summary>
        /// Throws DirectoryNotFoundException if the source is missing. Copied files overwrite files
        /// of the same name, and files that exist only in the destination are kept.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }
            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        /// <summary>
        /// Deletes every subdirectory below the folder and keeps the folder itself and its
        /// top-level files; throws if the folder is missing.
        /// </summary>
        private static void DirectoryEmpty(string sourceDirName)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }
            DirectoryInfo[] dirs = dir.GetDirectories("*", SearchOption.AllDirectories);
            // Deletion is recursive, so a parent removed first would make the later Delete of its
            // child throw; reversing the list handles entries listed after their parents first.
            Array.Reverse(dirs);
            foreach (DirectoryInfo subdir in dirs)
            {
                System.Diagnostics.Process[] instances = System.Diagnostics.Process.GetProcessesByName("explorer");
                for (int iter = 0; iter < instances.Length; iter++)
                {
                    System.Diagnostics.Process instance = instances[iter];
                    if (instance.MainWindowTitle.ToLower().Contains(subdir.FullName))
                    {
                        instance.Kill();
                    }
                }
                //shutdown all processes using subdirectory and kill the process

                Directory.Delete(subdir.FullName, true);
            }
        }
        /// <summary>
        /// True when at least one subdirectory exists at any depth; a folder holding only files
        /// counts as empty.
        /// </summary>
        private static bool DirectoryNotEmpty(string sourceDirName)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }
            return dir.GetDirectories("*", SearchOption.AllDirectories).Any();
        }

        /// <summary>
        /// Uses the "payload" element of the loaded manifest; a null Contents or a missing element
        /// gives an empty list.
        /// </summary>
        public List<PackageFileInfo> GetTaskletFiles()
        {
            XmlNode node = null;
            if (Contents != null)
            {
                if (Contents.DocumentElement != null)
                {
                    node = Contents.DocumentElement.SelectSingleNode("payload");
                }
            }

            return GetFiles(node);
        }

        /// <summary>
        /// Builds "&lt;PackageName&gt;_&lt;PackageVersion&gt;" under a fixed subfolder of the
        /// user's Personal folder, so GetPackageType must run first or both parts are null. It
        /// turns forward slashes into the platform separator and also stores the result in
        /// PackageExtractionPath.
        /// </summary>
        public string GetExtractionFolder()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string path    = PackageName + "_" + PackageVersion;
            string path1   = Path.Combine(desktop, "Quamenia Marketplace", path);
            PackageExtractionPath = path1.Replace("/", Path.DirectorySeparatorChar.ToString()); 

            return path1.Replace("/", Path.DirectorySeparatorChar.ToString());
        }

        /// <summary>
        /// Same as GetTaskletFiles, but for the "files" element.
        /// </summary>
        public List<PackageFileInfo> GetContentFiles()
        {
            XmlNode node = null;
            if (Contents != null)
            {
                if (Contents.DocumentElement != null)
                {
                    node = Contents.DocumentElement.SelectSingleNode("files");
                }
            }

            return GetFiles(node);
        }

        /// <summary>
        /// Each "file" child with a non-empty name becomes a PackageFileInfo whose Info points into
        /// the working folder, with the other fields read from sibling nodes. A missing "component"
        /// value falls back to Unknown.
        /// </summary>
        private List<PackageFileInfo> GetFiles(XmlNode filesNode)
        {
            List<PackageFileInfo> files = new List<PackageFileInfo>();
            if (filesNode != null)
            {
                try
                {

                    XmlNodeList fileNodes = filesNode.SelectNodes("file");
                    if (fileNodes != null)
                    {
                        foreach (XmlNode fileNode in fileNodes)
                        {
                            string sourcePath = XmlOperations.GetNodeValue(fileNode, "name");
                            if (!string.IsNullOrEmpty(sourcePath))
                            {
                                PackageFileInfo pf = new PackageFileInfo
                                                     {
                                                         Info            = new FileInfo(Path.Combine(WorkingFolder, sourcePath)),
                                                         DestinationPath = XmlOperations.GetNodeValue(fileNode, "destinationpath"),
                                                         CRC             = XmlOperations.GetNodeValue(fileNode, "crc32"),
                                                         Version         = XmlOperations.GetNodeValue(fileNode, "version"),
                                                         Length          = XmlOperations.GetLongNodeValue(fileNode, "size"),
                                                         Type            = XmlOperations.GetEnumNodeValue(fileNode, "component", ComponentFileType.Unknown),
                                                         TimeStamp       = XmlOperations.GetNodeValue(fileNode, "timestamp")
                                                     };
                                // Every named entry is extracted, including those of type Other
                                // that are then left out of the list, so Info refers to a file
                                // that exists on disk.
                                Archive.Extract(sourcePath);
                                if (pf.Type != ComponentFileType.Other)
                                {
                                    files.Add(pf);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    // Unlike the other readers, this one rethrows after logging, so a failed
                    // extraction reaches the caller.
                    throw;
                }
            }

            return files;
        }

        public void CleanUp()
        {
            CleanUp(WorkingFolder);
        }

        /// <summary>
        /// Deletes the folder recursively if it exists; errors, such as a file that is still open,
        /// are passed to ExceptionHandler and not thrown.
        /// </summary>
        private static void CleanUp(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
