using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Tasklets;
using ELROVAN.AutomationManager.Entities.Tasklets;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.AmDataAccess
{
    /// <summary>The data access the installer itself runs: tasklet catalogue, help files, add-ons, module tasks, audit.</summary>
    public class InstallerDataAccessTests
    {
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
                TaskletEntity copy = NewTasklet("Copy file"), other = NewTasklet("Other", TaskFlags.Tasklet);
                AmDb.Ok(TaskletsDataAccess.TrySaveTasklets(db.Client, new[] { copy, other }));
                copy.Version.Version = 4;
                AmDb.Ok(TaskletsDataAccess.TrySaveTasklet(db.Client, copy));   // exists: updated

                AmDb.Ok(TaskletsDataAccess.TryGetELROVANTaskletExtracts(db.Client, true, out List<TaskletExtract> extracts));
                TaskletExtract extract = Assert.Single(extracts);
                Assert.Equal(new object[] { copy.Identifier, "Copy file", "Copy", 4, copy.AddOnGUID, copy.HelpFileGUID, 42L, true },
                    new object[] { extract.Identifier, extract.Name, extract.ActionInfo.Verb, extract.Version.Version, extract.AddOnGUID, extract.HelpFileGUID, extract.HelpFileContextId, extract.Icon32.HasIconData });

                AmDb.Ok(TaskletsDataAccess.TryGetTaskletEntities(db.Client, true, out List<TaskletEntity> entities));
                TaskletEntity entity = entities.Single(t => t.Identifier == copy.Identifier);
                Assert.Equal("30", entity.Settings.SelectSingleNode("Settings/Timeout").InnerText);
                Assert.Equal(new byte[] { 1, 2, 3 }, entity.EncodedContent);
                Assert.Equal(new byte[] { 9, 8, 7 }, entity.Icon32.IconData);
                Assert.Equal(copy.AddOnGUID, entity.AddOnGUID);

                AmDb.Ok(TaskletsDataAccess.TryDeleteTasklet(db.Client, copy.Identifier));
                AmDb.Ok(TaskletsDataAccess.TryTaskletExists(db.Client, copy.Identifier, out bool exists));
                Assert.False(exists);
                AmDb.Ok(TaskletsDataAccess.TryGetTaskletExtract(db.Client, other.Identifier, out TaskletExtract left));
                Assert.Equal("Other", left.Name);
            }
        }
    }
}
