/*
 * Builds real solution packages on disk from the project's own encoders and packer. Tasklet
 * creates entities. AddOnFile and TaskletFile serialize them, and Encode signs the result with a
 * test certificate that is created on first use and then kept. Connector writes those files as a
 * payload and lets PackageCreator make a password-protected update zip. It then unpacks that zip,
 * adds a login file and repacks everything with a .nuspec through NuGet. Extractable builds
 * building-block or samples packages through the same NuGet step. All files go under the folder
 * the caller passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Tasklets;
using ELROVAN.AutomationManager.Tasklets;
using ELROVAN.AutomationManager.Updater.Shared;
using ELROVAN.ZLib;
using GalvoMex;
using GalvoMex.ExtensionMethods;
using nsoftware.IPWorksZip;
using Xunit;

namespace AddOnImporter.Tests.Installer
{
    /// <summary>
    /// Solution packages made with the project's own code: tasklets and add-on files encoded by TaskletEncoder
    /// (signed, as the decoder requires), the connector's payload and manifest by PackageCreator, and the NuGet
    /// parts (.nuspec, console_login.xcp, content/ or samples/) zipped with the project's Zip.
    /// </summary>
    internal static class SolutionPackages
    {
        /// <summary>
        /// Set on the first read of Certificate and reused by every later encode, so all packages
        /// of a run share one signer.
        /// </summary>
        private static X509Certificate2 _certificate;

        /// <summary>A throw-away signing certificate, in the test run's own certificate store.</summary>
        public static X509Certificate2 Certificate =>
            _certificate ?? (_certificate = Tools.TestTasklets.Signer(new Tools.TestCertificate("Installer Tests")));

        /// <summary>
        /// The XML is signed as ASCII bytes. The assertion fails the test at once if encoding
        /// fails, so a caller never gets back empty content.
        /// </summary>
        public static byte[] Encode(string xml)
        {
            Assert.True(TaskletEncoder.EncodeContent(Encoding.ASCII.GetBytes(xml), Certificate, out byte[] content));
            return content;
        }

        /// <summary>
        /// The subject is used as name, description and action subject. A non-empty help file GUID
        /// gives context id 7; Guid.Empty gives 0.
        /// </summary>
        public static TaskletEntity Tasklet(Guid id, int version, string subject, Guid addOn, Guid helpFile)
        {
            var entity = new TaskletEntity { Identifier = id, Name = subject, AddOnGUID = addOn, HelpFileGUID = helpFile, HelpFileContextId = helpFile == Guid.Empty ? 0 : 7, Enabled = true, Description = subject };
            // The compare page test relies on these numbers. For example, Alpha is version 3 here
            // and 2 in the datastore, so it is shown as an upgrade.
            entity.Version.Version = version;
            entity.ActionInfo.Subject = subject;
            entity.ActionInfo.Verb = "Run";
            entity.ActionInfo.Category = "Tests";
            using (var icon = new MemoryStream())
            {
                // A real system icon gives the wizard's list views an image to show. Its bytes are
                // stored compressed.
                SystemIcons.Information.Save(icon);
                entity.Icon16.IconData = icon.ToArray().Compress();
            }
            entity.Settings = XmlOperations.CreateDocument("<TaskletContent />");
            // The task details are layered in this order: UTF-16 bytes, compression, AES
            // encryption, then the signature.
            Assert.True(TaskletEncoder.EncodeContent(Encoding.Unicode.GetBytes("<TaskDetails />").Compress().EncryptAes(), Certificate, out byte[] content));
            entity.EncodedContent = content;
            return entity;
        }

        /// <summary>An add-on file: the add-on, its tasklets and the help file they share.</summary>
        public static byte[] AddOnFile(Guid addOn, string packName, Guid helpFile, string helpFilePath, params TaskletEntity[] tasklets)
        {
            // Skeleton with the add-on file's three sections. The add-on node, each tasklet and
            // the help file are filled in below.
            var doc = XmlOperations.CreateDocument("<addonpackage><addons /><tasklets /><helpfiles /></addonpackage>");
            XmlNode addon = doc.DocumentElement["addons"].CreateNode("addon");
            addon.CreateGuidNode("guid", addOn);
            addon.CreateNode("name", packName + " add-on");
            addon.CreateNode("packname", packName);
            addon.CreateNode("buildversion", "1.0.0");
            // The help file GUID is stored under taskletsguid, which ties the add-on to the help
            // file its tasklets share.
            addon.CreateGuidNode("taskletsguid", helpFile);
            // Each tasklet is added as Base64 of its UTF-16 XML, inside a CDATA section.
            foreach (TaskletEntity tasklet in tasklets)
                doc.DocumentElement["tasklets"].CreateNode("tasklet").AppendChild(doc.CreateCDataSection(Convert.ToBase64String(Encoding.Unicode.GetBytes(tasklet.ToXmlDocument().OuterXml))));

            // The config names the help file by its bare file name. Its directory is passed to
            // FromEntity separately.
            var config = XmlOperations.CreateDocument(string.Format("<helpfiles><helpfile guid=\"{0}\">{1}</helpfile></helpfiles>", helpFile.ToELROVANString(), Path.GetFileName(helpFilePath)));
            XmlDocument export = HelpFile.FromEntity(HelpFileEntity.FromConfigXml(config.DocumentElement, helpFile), Path.GetDirectoryName(helpFilePath)).ToExportXML(string.Empty);
            XmlElement embedded = (XmlElement)doc.DocumentElement["helpfiles"].CreateNode("helpfile");
            embedded.SetAttribute("guid", helpFile.ToELROVANString());
            // Unlike the tasklets, the help export is compressed and AES-encrypted before Base64.
            // The import test later finds help.chm stored with its 9 bytes of "help text".
            embedded.AppendChild(doc.CreateCDataSection(Convert.ToBase64String(Encoding.Unicode.GetBytes(export.OuterXml).Compress().EncryptAes())));
            // Signing comes last, so the signature covers all three sections.
            return Encode(doc.OuterXml);
        }

        /// <summary>A tasklet file: tasklets without an add-on.</summary>
        public static byte[] TaskletFile(params TaskletEntity[] tasklets)
        {
            // Plain tasklet files use a different layout, Task elements under tasklets/Tasks, with
            // the same Base64 CDATA per tasklet.
            var doc = XmlOperations.CreateDocument("<tasklets><Tasks /></tasklets>");
            foreach (TaskletEntity tasklet in tasklets)
                doc.DocumentElement["Tasks"].CreateNode("Task").AppendChild(doc.CreateCDataSection(Convert.ToBase64String(Encoding.Unicode.GetBytes(tasklet.ToXmlDocument().OuterXml))));
            return Encode(doc.OuterXml);
        }

        /// <summary>
        /// A connector: PackageCreator makes the payload (tasklet files) and its manifest package.xml; the NuGet
        /// pack adds the .nuspec (packageType registry_based_connector) and console_login.xcp.
        /// </summary>
        public static string Connector(string folder, string id, string version, IDictionary<string, byte[]> payload)
        {
            // Each payload key is a file name inside the payload folder. The same keys form the
            // list PackageCreator packs, so only these files go in.
            string tasklets = Directory.CreateDirectory(Path.Combine(folder, "payload")).FullName;
            foreach (var file in payload)
                File.WriteAllBytes(Path.Combine(tasklets, file.Key), file.Value);
            string created = Path.Combine(folder, "created.zip");
            new PackageCreator().CreateTaskletUpdatePackage(new PackageCreationSettings
            {
                TaskletFolder = new DirectoryInfo(tasklets),
                TaskletFileNames = new List<string>(payload.Keys),
                Version = version,
                TargetFile = new FileInfo(created),
                PasswordProtected = true
            });

            string packed = Directory.CreateDirectory(Path.Combine(folder, "packed")).FullName;
            // The update zip is unpacked with the same password, so its tasklet files and
            // package.xml can be repacked next to the NuGet parts.
            using (var zip = new Zip { ArchiveFile = created, Password = PackageCreationSettings.PASSWORD, ExtractToPath = packed })
                zip.Extract("*");
            File.WriteAllText(Path.Combine(packed, "console_login.xcp"), "<login />");
            // The package type registry_based_connector is what the wizard classifies as a
            // connector.
            return NuGet(folder, id, version, "registry_based_connector", packed);
        }

        /// <summary>
        /// The connector of these tests: an add-on file (pack "TestPack ..." : Alpha 3, Beta 2 and Gamma 1, sharing help.chm)
        /// and a tasklet file (Delta 1, no add-on). Returns the add-on's tasklets, then Delta.
        /// </summary>
        public static string Connector(string folder, out TaskletEntity[] tasklets)
        {
            string help = Path.Combine(folder, "help.chm");
            File.WriteAllText(help, "help text");
            // Alpha, Beta and Gamma share one add-on GUID and one help file GUID. Delta gets empty
            // GUIDs and so belongs to no add-on.
            Guid addOn = Guid.NewGuid(), helpFile = Guid.NewGuid();
            tasklets = new[]
            {
                Tasklet(Guid.NewGuid(), 3, "Alpha", addOn, helpFile), Tasklet(Guid.NewGuid(), 2, "Beta", addOn, helpFile),
                Tasklet(Guid.NewGuid(), 1, "Gamma", addOn, helpFile), Tasklet(Guid.NewGuid(), 1, "Delta", Guid.Empty, Guid.Empty)
            };
            // The pack name adds the first 8 hex digits of the add-on GUID, as in "TestPack
            // 1a2b3c4d", so it differs from run to run. Tests check only the "TestPack " prefix.
            return Connector(folder, "Tests.Connector", "1.2.0", new Dictionary<string, byte[]>
            {
                { "testpack.tsk", AddOnFile(addOn, "TestPack " + addOn.ToString("N").Substring(0, 8), helpFile, help, tasklets[0], tasklets[1], tasklets[2]) },
                { "delta.tsk", TaskletFile(tasklets[3]) }
            });
        }

        /// <summary>
        /// A building block (content/bb_manifest.xml) or samples (samples/taskletconfig.xml) package with readme.txt
        /// and docs/guide%20notes.txt (NuGet's escaped name of "guide notes.txt"); <paramref name="packageType"/>
        /// overrides the type the .nuspec names.
        /// </summary>
        public static string Extractable(string folder, bool samples, string packageType = null)
        {
            string root = samples ? "samples" : "content";
            // Creating root/docs and going up two parents returns the packed folder with both
            // levels already in place.
            string packed = Directory.CreateDirectory(Path.Combine(folder, "packed", root, "docs")).Parent.Parent.FullName;
            File.WriteAllText(Path.Combine(packed, root, samples ? "taskletconfig.xml" : "bb_manifest.xml"), "<manifest />");
            File.WriteAllText(Path.Combine(packed, root, "readme.txt"), "readme");
            File.WriteAllText(Path.Combine(packed, root, "docs", "guide%20notes.txt"), "guide");
            // The id is Tests.content or Tests.samples at version 1.0.0, which the wizard turns
            // into a default folder such as Tests.content_1.0.0. A given type such as Dependency
            // produces a package the wizard refuses.
            return NuGet(folder, "Tests." + root, "1.0.0", packageType ?? (samples ? "tasklets" : "building_block"), packed);
        }

        private static string NuGet(string folder, string id, string version, string packageType, string packed)
        {
            // The .nuspec is named after the id and sits at the zip root. The id also serves as
            // the description.
            File.WriteAllText(Path.Combine(packed, id + ".nuspec"), string.Format(
                "<?xml version=\"1.0\"?><package xmlns=\"http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd\"><metadata><id>{0}</id><version>{1}</version><authors>Tests</authors><description>{0}</description><packageTypes><packageType name=\"{2}\" /></packageTypes></metadata></package>",
                id, version, packageType));
            // The name follows the id.version.nupkg form, for example Tests.Connector.1.2.0.nupkg.
            string target = Path.Combine(folder, id + "." + version + ".nupkg");
            using (var zip = new Zip { ArchiveFile = target, Password = PackageCreationSettings.PASSWORD })
            {
                // Entry names are paths relative to packed, with forward slashes; the +1 drops the
                // separator. For example, packed\content\docs\guide%20notes.txt becomes
                // content/docs/guide%20notes.txt.
                foreach (string file in Directory.GetFiles(packed, "*", SearchOption.AllDirectories))
                    zip.Files.Add(new ZIPFile(file.Substring(packed.Length + 1).Replace(Path.DirectorySeparatorChar, '/'), file));
                zip.Compress();
            }
            return target;
        }
    }
}
