/*
 * Builds an update package as a zip archive. It copies component files and the selected tasklet
 * files into a temporary working folder, classifies each copied file by its folder or name, and
 * writes an XML manifest with each file's version, CRC-32, size, timestamps, component type and
 * install destination. The private Create runs the whole flow, and the two public entry points
 * only choose whether component files are copied and whether an EULA is mandatory. Progress goes
 * to an optional BackgroundWorker on a 0–100 scale, and the working folder is deleted in a finally
 * block on success or failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using nsoftware.IPWorksZip;
using GalvoMex;
using GalvoMex.Security;
using PackageManager;

namespace ELROVAN.AutomationManager.Updater.Shared
{
    public class PackageCreator
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; ReportProgress then does nothing.
        /// </summary>
        private BackgroundWorker Worker { get; set; }

        public PackageCreator() {}

        public PackageCreator(BackgroundWorker backgroundWorker)
        {
            Worker = backgroundWorker;
        }

        /// <summary>
        /// Full package: copies the component folder as well as the tasklets, and fails if no
        /// existing EULA file is given.
        /// </summary>
        public void Create(PackageCreationSettings settings)
        {
            Create(settings, true, true);

        }

        /// <summary>
        /// Tasklet-only package: the component folder is not copied and the EULA is optional.
        /// </summary>
        public void CreateTaskletUpdatePackage(PackageCreationSettings settings)
        {
            Create(settings, false, false);
        }

        private void Create(PackageCreationSettings settings, bool hasContentFiles, bool requireEULA)
        {
            XmlDocument document = XmlOperations.CreateDocument("<manifest/>");
            // Starts empty so the finally block skips deletion when folder creation fails, because
            // Directory.Exists returns false for an empty path.
            string sourceContentDir = string.Empty;
            try
            {
                ReportProgress(1, new LogEntry("Working folder created successfully."));

                // A fresh GUID-named folder under the temp path serves as the package content
                // root, so copies never collide with earlier runs.
                string workingFolder = WorkingFolderManager.CreateFolder(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToELROVANString()));
                sourceContentDir = workingFolder;

                ReportProgress(1, new LogEntry("Loading completed successfully.", true));

                if (hasContentFiles)
                {
                    ReportProgress(2, new LogEntry("Copying component files..."));
                    // Recursive copy of the whole component tree into the content root.
                    CopyFolder(settings.ComponentFolder.FullName, sourceContentDir);
                }

                // GetFileTypes later marks a file as a tasklet purely because its parent folder
                // has this name, so this folder and that check must stay in step.
                string taskletDir = Path.Combine(sourceContentDir, Folders.TASKLETS);
                WorkingFolderManager.CreateFolder(taskletDir);
                CopyFiles(settings.TaskletFolder.FullName, taskletDir, settings.TaskletFileNames);

                ReportProgress(2, new LogEntry("Copying files completed successfully.", true));

                ReportProgress(3, new LogEntry("Creating Zip file..."));

                // Listed before the manifest is saved into the same folder, so the manifest never
                // appears among the payload files.
                List<string> contents = ReadContents(sourceContentDir);

                ReportProgress(3, new LogEntry("Loading completed successfully.", true));

                // The file-version form is the version with its dots removed, e.g. "2.3.1" becomes
                // "231".
                XmlOperations.CreateNode(document.DocumentElement, Package.INFO_NODE_FILEVERSION, settings.Version.Replace(".", string.Empty));
                XmlOperations.CreateNode(document.DocumentElement, Package.INFO_NODE_VERSION, settings.Version);

                Zip zip = new Zip();
                zip.RuntimeLicense = Package.RUNTIME_LICENSE;

                string targetPath = string.Empty;
                if (settings.TargetFile == null)
                    throw new ApplicationException(string.Format("The folder '{0}' could not be found or created.", targetPath));

                targetPath = settings.TargetFile.DirectoryName;
                // DirectoryName can be null or empty, e.g. for a root path, so the folder is only
                // created when there is one.
                if (!string.IsNullOrEmpty(targetPath))
                {
                    if (!Directory.Exists(targetPath))
                    {
                        Directory.CreateDirectory(targetPath);
                    }
                }

                zip.ArchiveFile = settings.TargetFile.FullName;

                List<string> filenames = new List<string>();

                // The package element is always written, even when it stays empty because there is
                // no EULA.
                XmlNode packageNode = XmlOperations.CreateNode(document.DocumentElement, Package.INFO_NODE_PACKAGE);
                if (settings.EulaFile != null && settings.EulaFile.Exists)
                {
                    ReportProgress(4, new LogEntry("Loading EULA file..."));
                    ReportProgress(4, new LogEntry("Loading completed successfully.", true));

                    XmlOperations.CreateNode(packageNode, Package.INFO_NODE_FILENAME, settings.EulaFile.Name);
                    FileVersionInfo eula = FileVersionInfo.GetVersionInfo(settings.EulaFile.FullName);
                    XmlOperations.CreateNode(packageNode, Package.INFO_NODE_FILEVERSION, eula.FileVersion);
                    uint crc = CalculateCRC(settings.EulaFile);
                    // X8 gives eight upper-case hex digits with zero padding, e.g. 0x1A2B is
                    // written as "00001A2B".
                    XmlOperations.CreateNode(packageNode, Package.INFO_NODE_CRC32, crc.ToString("X8"));
                    XmlOperations.CreateLongNode(packageNode, Package.INFO_NODE_FILESIZE, settings.EulaFile.Length);
                    XmlOperations.CreateNode(packageNode, Package.INFO_NODE_FILETIMESTAMP, FileTimeHelper.GetFileTimes(settings.EulaFile.FullName));

                    ReportProgress(4, new LogEntry("Loading completed successfully.", true));
                }
                else
                {
                    // Only the public Create overload passes true here, so the missing EULA is
                    // fatal for full packages only.
                    if (requireEULA)
                    {
                        throw new ApplicationException("The package is missing an EULA file.");
                    }
                }

                // Like the package element, the readme element is always present and only filled
                // when the release notes file exists.
                XmlNode readmeNode = XmlOperations.CreateNode(document.DocumentElement, "readme");
                if (settings.ReleaseNotes != null)
                {
                    if (settings.ReleaseNotes.Exists)
                    {
                        ReportProgress(5, new LogEntry("Loading release notes."));
                        ReportProgress(5, new LogEntry("Loading completed successfully.", true));

                        XmlOperations.CreateNode(readmeNode, Package.INFO_NODE_FILENAME, settings.ReleaseNotes.Name);
                        FileVersionInfo releaseNotes = FileVersionInfo.GetVersionInfo(settings.ReleaseNotes.FullName);
                        XmlOperations.CreateNode(readmeNode, Package.INFO_NODE_FILEVERSION, releaseNotes.FileVersion);
                        uint crc = CalculateCRC(settings.ReleaseNotes);
                        XmlOperations.CreateNode(readmeNode, Package.INFO_NODE_CRC32, crc.ToString("X8"));
                        XmlOperations.CreateLongNode(readmeNode, Package.INFO_NODE_FILESIZE, settings.ReleaseNotes.Length);
                        XmlOperations.CreateNode(readmeNode, Package.INFO_NODE_FILETIMESTAMP, FileTimeHelper.GetFileTimes(settings.ReleaseNotes.FullName));

                        ReportProgress(5, new LogEntry("Loading completed successfully.", true));
                    }
                }

                // Tasklets are listed under the payload element and every other file type under
                // the files element.
                XmlNode payloadNode = XmlOperations.CreateNode(document.DocumentElement, Package.INFO_NODE_PAYLOAD);
                XmlNode filesNode = XmlOperations.CreateNode(document.DocumentElement, Package.INFO_NODE_FILES);
                int fileCount = contents.Count;
                int noFiles = 0;

                foreach (string filePath in contents)
                {
                    noFiles++;
                    // Maps the file loop onto 6–50. With 10 files, the 5th gives 6 + round(22) =
                    // 28 and the 10th gives 50. The counter rises before the duplicate and
                    // unknown-type checks, so skipped files still advance progress. With no files
                    // the loop never runs, so there is no division by zero.
                    int percent = 6 + (int)Math.Round(44d * noFiles / fileCount);
                    FileInfo file = new FileInfo(filePath);
                    XmlNode childNode;
                    string fileVersion;
                    string filetimes;

                    // Duplicates are matched by lower-cased bare name across all subfolders. The
                    // first file in enumeration order wins, and later ones are neither listed nor
                    // zipped.
                    if (filenames.Contains(file.Name.ToLowerInvariant()))
                    {
                        continue;
                    }

                    ReportProgress(percent, new LogEntry(string.Format("Adding file '{0}' to Zip file.", file.Name)));
                    ReportProgress(percent, new LogEntry("File added successfully.", true));

                    // Computed once per file and reused for every type entry the file produces.
                    uint crc = CalculateCRC(file);
                    filetimes = FileTimeHelper.GetFileTimes(file.FullName);

                    List<ComponentFileType> componentFileTypes = GetFileTypes(file);
                    // A file with no recognised type gets no manifest entry and no zip entry.
                    // Because its name is never added to filenames, a later file with the same
                    // name is still examined.
                    if (componentFileTypes.Count <= 0)
                    {
                        ReportProgress(percent, new LogEntry(string.Format("Skipped file '{0}' because the file is unknown to the update manager.", file.Name), true));
                        continue;
                    }

                    // A few names map to two types, so one physical file can yield two file
                    // elements while being zipped only once.
                    foreach (ComponentFileType fileType in componentFileTypes)
                    {
                        fileVersion = string.Empty;
                        if (fileType == ComponentFileType.Tasklet)
                        {
                            childNode = XmlOperations.CreateNode(payloadNode, Package.INFO_NODE_FILE);
                        }
                        else
                        {
                            childNode = XmlOperations.CreateNode(filesNode, Package.INFO_NODE_FILE);
                        }
                        XmlOperations.CreateNode(childNode, Package.INFO_NODE_FILENAME, file.Name);

                        // Tasklet entries carry no version and no destination path.
                        if (fileType != ComponentFileType.Tasklet)
                        {
                            try
                            {
                                // GetAssemblyName throws for files that are not managed
                                // assemblies. Those fall back to the Win32 file version resource,
                                // and a file with neither keeps an empty version.
                                fileVersion = AssemblyName.GetAssemblyName(file.FullName).Version.ToString();
                            }
                            catch
                            {
                                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(file.FullName);
                                if (fileVersionInfo != null)
                                {
                                    if (fileVersionInfo.FileVersion != null)
                                    {
                                        fileVersion = fileVersionInfo.FileVersion;
                                    }
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(fileVersion))
                            {
                                XmlOperations.CreateNode(childNode, Package.INFO_NODE_FILEVERSION, fileVersion.Replace(", ", ".").Replace(".", ""));
                            }

                            // The result may be an empty string for names with no mapped
                            // destination, and the element is still written.
                            string destinationPath = GetDestinationPath(fileType, file.Name);
                            XmlOperations.CreateNode(childNode, Package.INFO_NODE_DESTINATIONPATH, destinationPath);
                        }

                        XmlOperations.CreateNode(childNode, Package.INFO_NODE_CRC32, crc.ToString("X8"));
                        XmlOperations.CreateLongNode(childNode, Package.INFO_NODE_FILESIZE, file.Length);
                        XmlOperations.CreateNode(childNode, Package.INFO_NODE_FILETIMESTAMP, filetimes);
                        XmlOperations.CreateEnumNode(childNode, Package.INFO_NODE_COMPONENT, fileType);
                    }

                    ReportProgress(percent, new LogEntry("Loading completed successfully.", true));

                    // The archive entry is named by the bare file name, which is why duplicates
                    // are detected by name above.
                    ZIPFile zipfile = new ZIPFile(file.Name, file.FullName);
                    zip.Files.Add(zipfile);

                    filenames.Add(file.Name.ToLowerInvariant());
                    ReportProgress(percent, new LogEntry("Loading completed successfully.", true));
                }

                // The manifest is saved only after all entries are built and is added to the
                // archive after every payload file.
                string packageXmlFilePath = Path.Combine(workingFolder, Package.INFO_FILENAME);
                document.Save(packageXmlFilePath);

                FileInfo packageXmlFile = new FileInfo(packageXmlFilePath);

                if (packageXmlFile.Exists)
                {
                    ReportProgress(55, new LogEntry(string.Format("Adding file '{0}' to Zip file.", packageXmlFile.Name)));
                    ReportProgress(55, new LogEntry("Loading completed successfully.", true));
                    ZIPFile zipfile = new ZIPFile(packageXmlFile.Name, packageXmlFile.FullName);

                    zip.Files.Add(zipfile);
                    ReportProgress(55, new LogEntry("Loading completed successfully.", true));
                }
                else
                {
                    // Aborts if saving did not leave a manifest file behind, since a package
                    // without one is not produced.
                    throw new ApplicationException(string.Format("The file '{0}' is missing.", packageXmlFile.FullName));
                }

                ReportProgress(60, new LogEntry(string.Format("Zipping file '{0}'.", zip.ArchiveFile)));

                // The password and encryption choice are applied only when the settings ask for
                // protection.
                if (settings.PasswordProtected)
                {
                    zip.EncryptionAlgorithm = default(ZipEncryptionAlgorithms);
                    zip.Password = PackageCreationSettings.PASSWORD;
                }

                // From here on, progress comes from the compression itself and is mapped to 60–100
                // by zip_OnProgress.
                zip.OnProgress += new Zip.OnProgressHandler(zip_OnProgress);

                ReportProgress(100, new LogEntry("Loading completed successfully.", true));

                // Compress writes the archive to ArchiveFile, and Reset then clears the
                // component's state.
                zip.Compress();
                zip.Reset();
            }
            catch (IPWorksZipException ex)
            {
                throw new ApplicationException("There was an error creating the package. Error " + ex.Code + ": " + ex.Message + ".");
            }
            catch(Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
            finally
            {
                // Runs on success and failure alike and removes the entire working folder,
                // including the saved manifest.
                ReportProgress(100, new LogEntry("Cleaning up..."));
                if (Directory.Exists(sourceContentDir))
                {
                    Directory.Delete(sourceContentDir, true);
                }
                ReportProgress(100, new LogEntry("Loading completed successfully.", true));
            }
        }

        private void zip_OnProgress(object sender, ZipProgressEventArgs e)
        {
            // Maps compression progress onto 60–100, e.g. 50 percent processed gives 60 + 20 = 80,
            // and 100 gives 100.
            int percent = 60 + (int)Math.Round(0.4 * e.PercentProcessed);
            ReportProgress(percent, null);
        }


        private void ReportProgress(int percent, LogEntry info)
        {
            // BackgroundWorker.ReportProgress throws InvalidOperationException when
            // WorkerReportsProgress is false, so that case is skipped as well as a missing worker.
            if (Worker != null && Worker.WorkerReportsProgress)
            {
                Worker.ReportProgress(percent, info);
            }
        }

        /// <summary>
        /// Opens the file read-only, feeds the whole stream to the CRC32 hasher and returns its
        /// value.
        /// </summary>
        private static uint CalculateCRC(FileInfo file)
        {
            uint crcvalue = 0;
            using (FileStream fileStream = File.Open(file.FullName, FileMode.Open, FileAccess.Read))
            {
                var crc = new CRC32();
                crc.ComputeHash(fileStream);
                crcvalue = crc.CRCValue;
                fileStream.Close();
            }
            return (crcvalue);
        }

        /// <summary>
        /// Maps a component type and file name to an install folder, with an empty string meaning
        /// no explicit destination. Names not listed under their type also get an empty string. The
        /// Tasklet type reaches the default branch and throws, but Create never calls this for
        /// tasklets.
        /// </summary>
        private static string GetDestinationPath(ComponentFileType fileType, string file)
        {
            string destinationPath = string.Empty;

            switch (fileType)
            {
                case ComponentFileType.AgentFile:
                    if (file.ToLower() == "automationmanager.shell.exe")
                    {
                        destinationPath = Folders.SYSTEM;
                    }
                    break;
                case ComponentFileType.ConsoleFile:
                    switch (file.ToLower())
                    {
                        case "applicationlogger.dll":
                        case "aes.dll":
                            destinationPath = Folders.SYSTEM;
                            break;
                        case "module.xml":
                            destinationPath = Folders.CONSOLE;
                            break;
                        case "reshooksagent64.dll":
                        case "elrovan.automationmanager.console.service.setup.msi":
                        case "automationmanager.msi":
                            destinationPath = Folders.INSTALLATION;
                            break;
                    }
                    break;
                case ComponentFileType.SharedSystemFile:
                    switch (file.ToLower())
                    {
                        case "aae2.dll":
                        case "aae2reshelper.dll":
                        case "aes256.dll":
                        case "automationmanager.exe":
                        case "mcs710rn06.msi":
                        case "consolelite.dll":
                        case "elrovan.am.sru.exe.config":
                            destinationPath = Folders.SYSTEM;
                            break;
                    }
                    break;
                case ComponentFileType.DispatcherFile:
                case ComponentFileType.InstallationFile:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("fileType");
            }

            return destinationPath;
        }

        /// <summary>
        /// Classification order matters. A file in a folder with the tasklet folder name is a
        /// tasklet regardless of its own name. Otherwise the lower-cased file name is matched
        /// exactly against the table, then the .pkg rule is tried. An empty list means the file is
        /// unknown.
        /// </summary>
        private static List<ComponentFileType> GetFileTypes(FileInfo fileInfo)
        {
            List<ComponentFileType> componentFileTypeList = new List<ComponentFileType>();

            // Only the directory name is lower-cased here, so the match works only while
            // Folders.TASKLETS is itself lower case.
            if (fileInfo.Directory != null && fileInfo.Directory.Name.ToLower().Equals(Folders.TASKLETS))
            {
                componentFileTypeList.Add(ComponentFileType.Tasklet);
                return componentFileTypeList;
            }

            string fileName = fileInfo.Name;

            switch (fileName.ToLower())
            {
                case "aae2dispatcher.dll":
                case "reshooksagent64.dll":
                case "mac.exe":
                case "mac32.exe":
                case "aae2reshelpernap.dll":
                case "aae2reshelpernap.exe":
                case "aes.dll":
                case "elrovan.am.dps.tools.applications.console.exe":
                case "module.xml":
                case "xchange.dll":
                case "elrovan.security.cryptproviderlib.dll":
                case "reslicensing.dll":
                case "elrovan.automationmanager.console.service.exe":
                case "elrovan.automationmanager.console.service.setup.msi":
                case "automationmanager.msi":
                case "applicationlogger.dll":
                    componentFileTypeList.Add(ComponentFileType.ConsoleFile);
                    break;
                case "resission.dll":
                    componentFileTypeList.Add(ComponentFileType.DispatcherFile);
                    break;
                case "elrovan.am.sru.exe":
                case "chatwindow.dll":
                case "bomgar-scc-{e0408d54-cfb5-4c1d-8d1a-9c2ea895f47f}.exe":
                case "resecurity.dll":
                case "elrovan.automationmanager.console.exe":
                case "objectdialogs.dll":
                case "package.xml":
                case "automationmanager.shell.signalprocessor.exe":
                case "automationmanager.shell.exe":
                case "elrovan.am.ipc.configuration.types.dll":
                case "elrovan.am.ipc.commands.dll":
                case "elrovan.am.ipc.commands.types.dll":
                case "elrovan.am.ipc.configuration.dll":
                case "elrovan.am.ipc.abstract.dll":
                    componentFileTypeList.Add(ComponentFileType.AgentFile);
                    break;
                case "bomgar-scc.msi":
                    componentFileTypeList.Add(ComponentFileType.InstallationFile);
                    break;
                case "aes256.dll":
                case "automationmanager.exe":
                case "elrovan.am.sru.exe.config":
                case "consolelite.dll":
                case "aae2.dll":
                case "aae2reshelper.dll":
                case "mcs710rn06.msi":
                case "ipworkszip21.dll":
                    componentFileTypeList.Add(ComponentFileType.SharedSystemFile);
                    break;
                // These names count as both console and agent files, so Create writes two manifest
                // entries for each of them.
                case "elrovan.am.sru.dll":
                case "elrovan.am.ipc.dll":
                case "automationmanager.dispatcher.exe":
                    componentFileTypeList.Add(ComponentFileType.ConsoleFile);
                    componentFileTypeList.Add(ComponentFileType.AgentFile);
                    break;
                default:
                    // Fallback for packages not named above, e.g. "module_a.pkg" becomes a
                    // dispatcher file and "setup.pkg" an installation file. The name "module.xml"
                    // was already matched as a console file and never reaches here.
                    if (fileName.ToLower().EndsWith(".pkg"))
                    {
                        if (fileName.ToLower().StartsWith("module"))
                        {
                            componentFileTypeList.Add(ComponentFileType.DispatcherFile);
                        }
                        else
                        {
                            componentFileTypeList.Add(ComponentFileType.InstallationFile);
                        }
                    }
                    break;
            }

            return componentFileTypeList;
        }

        /// <summary>
        /// Lists every file in all subfolders. A missing folder gives an empty list instead of an
        /// exception.
        /// </summary>
        private static List<string> ReadContents(string dir)
        {
            List<string> list = new List<string>();
            if (Directory.Exists(dir))
            {
                list.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            }

            return list;
        }

        /// <summary>
        /// Recursive copy in which subfolders are handled before the files of each level. File.Copy
        /// is called without overwrite, so an existing target file makes it throw. A missing source
        /// leaves just the created target folder.
        /// </summary>
        private static void CopyFolder(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(targetDir))
            {
                DirectoryInfo directoryInfo = Directory.CreateDirectory(targetDir);
            }

            if (Directory.Exists(sourceDir))
            {
                string[] strArray = Directory.GetDirectories(sourceDir);
                for (int index = 0; index < strArray.Length; ++index)
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(strArray[index]);

                    CopyFolder(directoryInfo.FullName, Path.Combine(targetDir, directoryInfo.Name));
                }
                strArray = Directory.GetFiles(sourceDir);
                for (int index = 0; index < strArray.Length; ++index)
                {
                    FileInfo file = new FileInfo(strArray[index]);
                    File.Copy(file.FullName, Path.Combine(targetDir, file.Name));
                }
            }
        }

        /// <summary>
        /// Copies only the named files, each resolved relative to the source folder. When the
        /// source folder does not exist, nothing is copied and no error is raised.
        /// </summary>
        private static void CopyFiles(string sourceDir, string targetDir, List<string> fileNamesToCopy)
        {
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }


            if (Directory.Exists(sourceDir))
            {
                foreach (string fileName in fileNamesToCopy)
                {
                    string sourcePath = Path.Combine(sourceDir, fileName);
                    string targetPath = Path.Combine(targetDir, fileName);

                    // The third argument is passed as true for every file.
                    FileOperations.CopyFile(sourcePath, targetPath, true);
                }
            }
        }
    }
}
