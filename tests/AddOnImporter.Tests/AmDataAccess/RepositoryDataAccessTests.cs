/*
 * Fills one AmDb test database with folders, a project, a runbook, a resource with its file row
 * and a temporary project's modules using raw SQL, then checks that each repository data-access
 * class reads them back into entities. Columns holding XML are written through AmDb.Utf16 and come
 * back as XML documents. The last part creates the module rows for a master job and then deletes
 * them, so the table ends empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.Repository;
using ELROVAN.AutomationManager.Entities.Resources;
using ELROVAN.AutomationManager.Enums;
using Xunit;

namespace AddOnImporter.Tests.AmDataAccess
{
    public class RepositoryDataAccessTests
    {
        [Fact]
        public void FoldersProjectsRunbooksResourcesAndProjectModulesAreRead()
        {
            using (var db = new AmDb())
            {
                Guid root = Guid.NewGuid(), sub = Guid.NewGuid(), project = Guid.NewGuid(), runbook = Guid.NewGuid(), resource = Guid.NewGuid(), file = Guid.NewGuid();
                // There are two type-3 folders, the sub folder under the root, and one type-1
                // folder with no parent. The Projects lookup below returns only the first two,
                // sorted by name rather than in insert order.
                db.Execute($"INSERT INTO Folder VALUES ('{root}', 3, 'b projects', NULL), ('{sub}', 3, 'A sub', '{root}'), ('{Guid.NewGuid()}', 1, 'modules', NULL)");
                db.Execute($"INSERT INTO tblProjects VALUES ('{project}', 'Deploy', 'all', 1, {AmDb.Utf16("<properties><p>1</p></properties>")}, '{sub}')");
                db.Execute($"INSERT INTO tblRunBooks VALUES ('{runbook}', 'Nightly', 'n', 0, {AmDb.Utf16("<runbook/>")}, '{root}')");
                // The doubled braces in the interpolated string write the MSI code as {MSI}, and
                // the INFO path text is the UNC-style path expected back below.
                db.Execute($"INSERT INTO RESOURCES (ID, VENDOR, PRODUCTNAME, MSIPRODUCTCODE, COMMENT, FOLDERID, RESOURCETYPE, ENABLED, VERSION, INFO, FILEID) VALUES " +
                           $"('{resource}', 'Vendor', 'Tool', '{{MSI}}', 'c', '{root}', 1, 1, '2.0', {AmDb.Utf16("<info><path>\\\\srv\\tool</path><parsefilecontent>true</parsefilecontent></info>")}, '{file}')");
                // The file row keeps its timestamp as 14 digits of text and its CRC32 as hex text;
                // the resource read below turns them into a DateTime and an unsigned number, and
                // the size into a long.
                db.Execute($"INSERT INTO FILES VALUES ('{file}', 'tool.msi', '20240506070809', 1234, '00C0FFEE', 32)");

                AmDb.Ok(FoldersDataAccess.TryGetData(db.Client, FolderType.Projects, out List<FolderEntity> folders));
                Assert.Equal(new[] { "A sub", "b projects" }, folders.Select(f => f.Name));
                AmDb.Ok(FoldersDataAccess.TryGetParentFolderId(db.Client, sub, out Guid parent));
                Assert.Equal(root, parent);

                AmDb.Ok(ProjectDataAccess.TryGetData(db.Client, project, out ProjectData projectData));
                // Enabled is stored as 1 and read as true, while the runbook's 0 below reads as
                // false.
                Assert.Equal(new object[] { "Deploy", true, sub, "1" }, new object[] { projectData.Name, projectData.Enabled, projectData.FolderGuid, projectData.Properties.SelectSingleNode("properties/p").InnerText });
                AmDb.Ok(ProjectDataAccess.TryGetMetaDataList(db.Client, out List<ProjectMetaData> projects));
                Assert.Equal(project, Assert.Single(projects).Guid);

                AmDb.Ok(RunbookDataAccess.TryGetDataList(db.Client, out List<RunbookData> runbooks));
                Assert.Equal(new object[] { "Nightly", false, "runbook" }, new object[] { runbooks[0].Name, runbooks[0].Enabled, runbooks[0].Properties.DocumentElement.Name });
                AmDb.Ok(RunbookDataAccess.TryGetFolderId(db.Client, runbook, out Guid runbookFolder));
                Assert.Equal(root, runbookFolder);

                AmDb.Ok(ResourceDataAccess.TryGetData(db.Client, resource, out ResourceFileEntity resourceFile));
                Assert.Equal(new object[] { "Vendor", "tool.msi", 0x00C0FFEEu, new DateTime(2024, 5, 6, 7, 8, 9), 1234L, @"\\srv\tool", true },
                    new object[] { resourceFile.Vendor, resourceFile.FileInfo.FileName, resourceFile.FileInfo.CRC32, resourceFile.FileInfo.DateTime, resourceFile.FileInfo.FileSize, resourceFile.TypeInfo.Path, resourceFile.TypeInfo.ParseFileContent });
                AmDb.Ok(ResourceDataAccess.TryGetFileId(db.Client, resource, out Guid fileId));
                Assert.Equal(file, fileId);

                Guid masterJob = Guid.NewGuid(), first = Guid.NewGuid(), second = Guid.NewGuid();
                // Module order comes from the array position, counting from 1: first gets 1 and
                // second gets 2.
                AmDb.Ok(ProjectModulesDataAccess.TryCreateTemporaryProject(db.Client, masterJob, new[] { first, second }));
                AmDb.Ok(ProjectModulesDataAccess.TryGetProjectModulesData(db.Client, masterJob, out IEnumerable<ProjectModuleEntity> modules));
                Assert.Equal(new[] { (first, 1), (second, 2) }, modules.OrderBy(m => m.Order).Select(m => (m.ModuleGuid, m.Order)));
                AmDb.Ok(ProjectModulesDataAccess.TryDeleteTemporaryProject(db.Client, masterJob));
                // Deleting the temporary project leaves no PROJECT_MODULES rows, since only this
                // master job had any.
                Assert.Equal(0L, Convert.ToInt64(db.Scalar("SELECT COUNT(*) FROM PROJECT_MODULES")));
            }
        }
    }
}
