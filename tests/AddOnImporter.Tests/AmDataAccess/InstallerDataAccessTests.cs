/*
 * Checks the data access the add-on installer uses, each test on its own AmDb database. The
 * tasklet catalogue is saved, updated, read back as extracts and as full entities, and deleted.
 * Help files are compressed into package XML, stored in file blocks and restored. Add-on rows are
 * saved, updated and deleted, the add-on gate is compared with the database level, module task XML
 * is read and rewritten, and audit entries are written and joined back. NewTasklet and NewHelpFile
 * build entities the way a package would describe them, and Restore reads a stored file back into
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Files;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Auditing;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.Entities.Repository;
using ELROVAN.AutomationManager.Updater.TaskletUploader;
using ELROVAN.ZLib;
using ELROVAN.AutomationManager.DataAccess.Tasklets;
using ELROVAN.AutomationManager.Entities.Tasklets;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.AmDataAccess
{
    /// <summary>The data access the installer itself runs: tasklet catalogue, help files, add-ons, module tasks, audit.</summary>
    public class InstallerDataAccessTests
    {
        /// <summary>
        /// Fills every field the catalogue stores with a distinct value, so the tests can check
        /// that each column survives a save and a read; the flags can be narrowed by the caller.
        /// </summary>
        internal static TaskletEntity NewTasklet(string name, TaskFlags flags = TaskFlags.Tasklet | TaskFlags.ELROVANTasklet)
        {
            var tasklet = new TaskletEntity
            {
                Identifier = Guid.NewGuid(), Name = name, Description = name + " does it", Enabled = true, Flags = flags,
                AddOnGUID = Guid.NewGuid(), HelpFileGUID = Guid.NewGuid(), HelpFileContextId = 42,
                EncodedContent = new byte[] { 1, 2, 3 }, Settings = XmlOperations.CreateDocument("<Settings><Timeout>30</Timeout></Settings>"),
            };
            tasklet.ActionInfo.Verb = "Copy";
            tasklet.ActionInfo.Subject = "File";
            tasklet.ActionInfo.Category = "Files";
            tasklet.Version.Version = 3;
            tasklet.Version.MinimumAutoUpgradableVersion = 2;
            tasklet.Version.LastModifiedOn = new DateTime(2024, 5, 6, 7, 8, 9);
            tasklet.Icon32.Key = "copy32";
            tasklet.Icon32.IconData = new byte[] { 9, 8, 7 };
            return tasklet;
        }

        [Fact]
        public void TaskletCatalogueSavesReadsAndDeletes()
        {
            using (var db = new AmDb())
            {
                // copy keeps the default flags and other gets only TaskFlags.Tasklet, so the
                // extract listing below returns copy alone.
                TaskletEntity copy = NewTasklet("Copy file"), other = NewTasklet("Other", TaskFlags.Tasklet);
                AmDb.Ok(TaskletsDataAccess.TrySaveTasklets(db.Client, new[] { copy, other }));
                // Raising the version from 3 to 4 before the second save lets the reads below show
                // that the update was written.
                copy.Version.Version = 4;
                AmDb.Ok(TaskletsDataAccess.TrySaveTasklet(db.Client, copy));   // exists: updated

                // Only copy comes back as an extract, since other lacks the extra flag; the
                // context id 42 is read back as a long.
                AmDb.Ok(TaskletsDataAccess.TryGetELROVANTaskletExtracts(db.Client, true, out List<TaskletExtract> extracts));
                TaskletExtract extract = Assert.Single(extracts);
                Assert.Equal(new object[] { copy.Identifier, "Copy file", "Copy", 4, copy.AddOnGUID, copy.HelpFileGUID, 42L, true },
                    new object[] { extract.Identifier, extract.Name, extract.ActionInfo.Verb, extract.Version.Version, extract.AddOnGUID, extract.HelpFileGUID, extract.HelpFileContextId, extract.Icon32.HasIconData });

                // The full entities carry the settings XML, the encoded content and the icon
                // bytes, each compared below with what was saved.
                AmDb.Ok(TaskletsDataAccess.TryGetTaskletEntities(db.Client, true, out List<TaskletEntity> entities));
                TaskletEntity entity = entities.Single(t => t.Identifier == copy.Identifier);
                Assert.Equal("30", entity.Settings.SelectSingleNode("Settings/Timeout").InnerText);
                Assert.Equal(new byte[] { 1, 2, 3 }, entity.EncodedContent);
                Assert.Equal(new byte[] { 9, 8, 7 }, entity.Icon32.IconData);
                Assert.Equal(copy.AddOnGUID, entity.AddOnGUID);

                // After copy is deleted, other can still be read, so the delete removes only the
                // row with the given identifier.
                AmDb.Ok(TaskletsDataAccess.TryDeleteTasklet(db.Client, copy.Identifier));
                AmDb.Ok(TaskletsDataAccess.TryTaskletExists(db.Client, copy.Identifier, out bool exists));
                Assert.False(exists);
                AmDb.Ok(TaskletsDataAccess.TryGetTaskletExtract(db.Client, other.Identifier, out TaskletExtract left));
                Assert.Equal("Other", left.Name);
            }
        }

        /// <summary>
        /// Compresses the bytes with the Compress extension, base64-encodes them into a CDATA data
        /// element, and writes the original length and the CRC as eight hex digits beside them;
        /// FromEmbeddedPackageXml then parses that element. The CRC is written as given, not
        /// computed from the bytes.
        /// </summary>
        internal static HelpFileEntity NewHelpFile(Guid id, byte[] bytes, uint crc)
        {
            XmlDocument doc = XmlOperations.CreateDocument(string.Format(
                "<helpfile><guid>{0}</guid><filename>copy.chm</filename><filesize>{1}</filesize><CRC32>{2:X8}</CRC32><data><![CDATA[{3}]]></data></helpfile>",
                id, bytes.Length, crc, Convert.ToBase64String(bytes.Compress())));
            return HelpFileEntity.FromEmbeddedPackageXml(doc.DocumentElement);
        }

        /// <summary>
        /// TryRestoreFile writes into the caller's stream; its contents are copied out as an array
        /// before the stream is disposed.
        /// </summary>
        private static byte[] Restore(AmDb db, Guid fileId)
        {
            using (var target = new MemoryStream())
            {
                AmDb.Ok(FilesDataAccess.TryRestoreFile(db.Client, target, fileId, null, 0));
                return target.ToArray();
            }
        }

        [Fact]
        public void HelpFilesAreStoredInFileBlocksAndReadBack()
        {
            using (var db = new AmDb())
            {
                Guid id = Guid.NewGuid();
                // 16000 bytes of a repeating pattern, which the block count below expects to be
                // split into three file blocks.
                byte[] bytes = Enumerable.Range(0, 16000).Select(i => (byte)(i * 7)).ToArray();
                AmDb.Ok(HelpDataAccess.TrySaveHelpFile(db.Client, NewHelpFile(id, bytes, 0xA1B2C3D4), out bool tooLow));
                Assert.False(tooLow);

                AmDb.Ok(HelpDataAccess.TryGetData(db.Client, id, out HelpFileEntity stored));
                // The stored entity reports the file name, the CRC and the uncompressed size from
                // the package XML, the size as a long.
                Assert.Equal(new object[] { "copy.chm", 0xA1B2C3D4, 16000L }, new object[] { stored.FileInfo.FileName, stored.FileInfo.CRC32, stored.FileInfo.FileSize });
                // Blocks are keyed by the stored file's own FileID, not by the help file id.
                Assert.Equal(3L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM FileBlock WHERE UniqueID = '" + stored.FileInfo.FileID + "'")));
                Assert.Equal(bytes, Restore(db, stored.FileInfo.FileID));

                // a new version (other CRC) replaces the blocks of the same file id
                AmDb.Ok(HelpDataAccess.TrySaveHelpFile(db.Client, NewHelpFile(id, new byte[] { 5, 6 }, 0x0BADF00D), out tooLow));
                AmDb.Ok(HelpDataAccess.TryGetFileId(db.Client, id, out Guid fileId));
                Assert.Equal(stored.FileInfo.FileID, fileId);
                Assert.Equal(new byte[] { 5, 6 }, Restore(db, fileId));

                AmDb.Ok(HelpDataAccess.TryDeleteHelpFile(db.Client, id));
                // The CRC and file id outputs are discarded; only the existence flag matters here.
                AmDb.Ok(HelpDataAccess.TryHelpFileExists(db.Client, id, out bool exists, out uint _, out Guid _));
                Assert.False(exists);
            }
        }

        [Fact]
        public void AddOnRowsAreSavedAndDeleted()
        {
            using (var db = new AmDb())
            {
                Guid id = Guid.NewGuid(), help = Guid.NewGuid();
                // The add-on is parsed from package XML; the taskletsguid element ends up in the
                // HelpFileGUID column, as the row check below shows.
                AddOnEntity addon = AddOnEntity.FromEmbeddedPackageXml(XmlOperations.CreateDocument(string.Format(
                    "<addon><guid>{0}</guid><name>Files</name><packname>Core</packname><corepack>true</corepack><buildversion>1.2</buildversion>" +
                    "<taskletsguid>{1}</taskletsguid><tasklets><tasklet>copy.tsk</tasklet></tasklets></addon>", id, help)).DocumentElement);
                // YearWeek is derived from LastModifiedOn; for the value set here the test expects
                // 202402, the year followed by a two-digit week.
                addon.LastModifiedOn = new DateTime(2024, 1, 10);
                AmDb.Ok(AddOnsDataAccess.TrySaveAddOns(db.Client, new[] { addon }));
                // The changed build version must be the one in the single row read below, proving
                // the second save updated rather than inserted.
                addon.BuildVersion = "1.3";
                AmDb.Ok(AddOnsDataAccess.TrySaveAddOn(db.Client, addon));   // exists: updated

                object[] row = Assert.Single(db.Rows("SELECT Name, BuildVersion, YearWeek, HelpFileGUID, PackName, IsCorePackMember, AddOn, Size FROM Addons"));
                // The provider returns the boolean column as sbyte and the GUID column as Guid, so
                // the first six values are converted to bool and string before the comparison.
                Assert.Equal(new object[] { "Files", "1.3", 202402, help.ToString(), "Core", true }, row.Take(6).Select(v => v is sbyte b ? (object)(b != 0) : v is Guid g ? g.ToString() : v));
                Assert.Contains("copy.tsk", (string)row[6]);
                // Size is expected to be twice the length of the stored AddOn text, which is its
                // byte count in UTF-16.
                Assert.Equal(((string)row[6]).Length * 2, Convert.ToInt32(row[7]));

                AmDb.Ok(AddOnsDataAccess.TryDeleteAddOn(db.Client, id));
                AmDb.Ok(AddOnsDataAccess.TryAddOnExists(db.Client, id, out bool exists));
                Assert.False(exists);
            }
        }

        [Fact]
        public void AnUpdatedAddOnStoresItsNewCorePackMembership()
        {
            using (var db = new AmDb())
            {
                Guid id = Guid.NewGuid();
                AddOnEntity addon = AddOnEntity.FromEmbeddedPackageXml(XmlOperations.CreateDocument(string.Format(
                    "<addon><guid>{0}</guid><name>Files</name><packname>Core</packname><corepack>true</corepack><buildversion>1.2</buildversion>" +
                    "<taskletsguid>{1}</taskletsguid><tasklets><tasklet>copy.tsk</tasklet></tasklets></addon>", id, Guid.NewGuid())).DocumentElement);
                AmDb.Ok(AddOnsDataAccess.TrySaveAddOn(db.Client, addon));
                // Only IsCorePackMember changes between the two saves, so the value read below
                // shows that the update writes this column too.
                addon.IsCorePackMember = false;
                AmDb.Ok(AddOnsDataAccess.TrySaveAddOn(db.Client, addon));   // exists: updated

                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT IsCorePackMember FROM Addons")));
            }
        }

        /// <summary>
        /// Each case gives a database level and the expected gates. In these cases add-ons open
        /// from 62, add-on help from 63 and the core pack at 64. Level 0 also makes
        /// CheckCurrentDBLevel report that no level was retrieved.
        /// </summary>
        [Theory]
        [InlineData(0, false, false, false)]
        [InlineData(61, false, false, false)]
        [InlineData(62, true, false, false)]
        [InlineData(63, true, true, false)]
        [InlineData(64, true, true, true)]
        public void AddOnGateFollowsTheDatabaseLevel(int dbLevel, bool addOns, bool help, bool corePack)
        {
            using (var db = new AmDb(dbLevel))
            {
                // The AddOnHelper flags checked next are expected to match the level that AmDb
                // wrote to dbinfo.
                Assert.Equal(addOns, new TaskletUpdaterHelper().IsDBLevelOKForAddOns(db.Client));
                Assert.Equal(new[] { addOns, help, corePack }, new[] { AddOnHelper.DBSupportsAddOns, AddOnHelper.DBSupportsAddOnHelp, AddOnHelper.DBSupportsCorePack });
                Assert.Equal(addOns, (bool)AddOnHelper.CheckCurrentDBLevel(out bool retrieved));
                // Only the level-0 case reports that no level was retrieved.
                Assert.Equal(dbLevel != 0, retrieved);
            }
        }

        [Fact]
        public void ModuleTasksOfATaskTypeAreReadAndTheirXmlUpdated()
        {
            using (var db = new AmDb())
            {
                Guid taskType = Guid.NewGuid(), module = Guid.NewGuid(), other = Guid.NewGuid(), folder = Guid.NewGuid();
                // The module's task XML is stored as a UTF-16 binary literal, the form AmDb.Utf16
                // builds.
                string tasks = AmDb.Utf16("<tasks><task type=\"" + taskType + "\" version=\"1\"/></tasks>");
                db.Execute($"INSERT INTO tblModules (GUID, strName, strDescription, ysnEnabled, imgTasks, FolderGUID) VALUES ('{module}', 'Deploy', 'd', 1, {tasks}, '{folder}'), ('{other}', 'Other', '', 1, NULL, NULL)");
                // Each module is linked to a different task type, so the lookup by taskType must
                // return only module.
                db.Execute($"INSERT INTO ModuleTasksModule (ModuleGuid, TaskTypeId) VALUES ('{module}', '{taskType}'), ('{other}', '{Guid.NewGuid()}')");

                AmDb.Ok(ModuleTasksDataAccess.TryGetModulesForTaskType(db.Client, taskType, out IEnumerable<ModuleTasksModuleEntity> modules));
                Assert.Equal(module, Assert.Single(modules).ModuleGuid);

                AmDb.Ok(ModuleDataAccess.TryGetData(db.Client, module, out ModuleData data));
                Assert.Equal(new object[] { "Deploy", folder, "1" }, new object[] { data.Name, data.FolderGuid, data.Tasks.SelectSingleNode("tasks/task/@version").Value });
                ((XmlElement)data.Tasks.SelectSingleNode("tasks/task")).SetAttribute("version", "2");
                AmDb.Ok(ModuleDataAccess.TryUpdateData(db.Client, data));

                AmDb.Ok(ModuleDataAccess.TryGetData(db.Client, module, out ModuleData updated));
                Assert.Equal("2", updated.Tasks.SelectSingleNode("tasks/task/@version").Value);
                AmDb.Ok(ModuleDataAccess.TryGetFolderId(db.Client, module, out Guid folderId));
                Assert.Equal(folder, folderId);
            }
        }

        /// <remarks>[Audit].[Log] and [Audit].[Entry] are the tables Audit_Log and Audit_Entry on MySQL (MySqlClient's MapCommandText).</remarks>
        [Fact]
        public void AuditEntriesAreWritten()
        {
            using (var db = new AmDb())
            {
                // WisdomLogin is static and set before auditing; the log row below carries it as
                // the login.
                AuditsDataAccess.WisdomLogin = "installer";
                AmDb.Ok(Auditor.TryAudit(db.Client, AuditClass.AddOns, "ImportELROVANAddOns", "Core", AuditAction.Update, "imported", string.Empty));
                // The second entry uses a Guid.Empty object id and action Other, and is found
                // below by its upper-cased action text.
                AmDb.Ok(Auditor.TryAudit(db.Client, AuditClass.Component, Guid.Empty, "pc1", AuditAction.Other, "other", "x"));

                object[] row = Assert.Single(db.Rows("SELECT l.ObjectId, l.ObjectDescription, l.WisdomLogin, l.ComputerName, e.ObjectTypeId, e.ActionTypeId, e.ActionText, e.ActionDescription " +
                    "FROM Audit_Log l JOIN Audit_Entry e ON e.AuditId = l.Id WHERE e.ActionTypeId = 'Update'"));
                // The action is stored twice, as the enum name Update in ActionTypeId and
                // upper-cased in ActionText; the computer name is the local machine's.
                Assert.Equal(new object[] { "ImportELROVANAddOns", "Core", "installer", Environment.MachineName, (int)AuditClass.AddOns, "Update", "UPDATE", "imported" }, row);
                // A Guid object id is stored as the string form produced by the test's Guid
                // extension.
                Assert.Equal(Guid.Empty.ToELROVANString(), db.Scalar("SELECT l.ObjectId FROM Audit_Log l JOIN Audit_Entry e ON e.AuditId = l.Id WHERE e.ActionText = 'OTHER'"));
            }
        }
    }
}
