/*
 * Drives the installer wizard through WizardDriver, using packages from SolutionPackages and a
 * MySQL test database. The tests cover package classification, refusal of invalid files, database
 * page checks, the contents and compare lists, and a full import followed by a second import run
 * directly on the import manager. Most tests start from AtDatabasePage, which writes a db level,
 * builds the connector, browses to it and fills the database page. Each Next call then moves one
 * page forward. Database state is read back through Scalar, which joins the first column of each
 * row with commas.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ELROVAN.AutomationManager.DataAccess.Tasklets;
using ELROVAN.AutomationManager.Entities.Tasklets;
using ELROVAN.AutomationManager.Updater.Uploader;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.UI.Wizard;
using GalvoMex;
using Xunit;

namespace AddOnImporter.Tests.Installer
{
    /// <summary>The installer's pages, from opening a package to the finished import into MariaDB.</summary>
    public class WizardPageTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance holds the packages and the help file they embed.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            // Cleans up the package the wizard loaded before the folder is deleted.
            PackageResource.Package?.CleanUp();
            Directory.Delete(_folder, true);
        }

        [Theory]
        [InlineData("connector", "SelectorConnector")]
        [InlineData("building block", "SelectorBuildingblock")]
        [InlineData("samples", "SelectorSamples")]
        public void OpeningASolutionPackageClassifiesIt(string kind, string selector)
        {
            // Connectors are not extracted, so only the other two kinds are checked for an
            // extraction path below.
            string package = kind == "connector" ? SolutionPackages.Connector(_folder, out _) : SolutionPackages.Extractable(_folder, kind == "samples");
            using (var wizard = new WizardDriver())
            {
                wizard.Browse(package);
                // A valid package raises no message box and enables only Next.
                Assert.Empty(wizard.Messages);
                Assert.Equal(WizardButtons.Next, wizard.Form.Buttons);

                wizard.Next();
                Assert.Equal("PackageSelectPage", wizard.Page.Name);
                // Exactly one radio button is checked, and its name tells which kind the wizard
                // chose.
                Assert.Equal(selector, wizard.Find<RadioButton>(r => r.Checked).Name);
                Assert.Equal(kind == "connector", PackageManager.Package.IsConnector);
                // The default path is the documents folder, then the marketplace folder, then
                // id_version, for example Tests.samples_1.0.0.
                if (kind != "connector")
                    Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Quamenia Marketplace", (kind == "samples" ? "Tests.samples" : "Tests.content") + "_1.0.0"),
                        wizard.Find<TextBox>(t => t.Name == "txtExtractionPath").Text);
            }
        }

        [Theory]
        [InlineData("a text file")]
        [InlineData("a NuGet package of another type")]
        public void AFileThatIsNoSolutionPackageIsRefusedWithItsMessage(string file)
        {
            string path = Path.Combine(_folder, "notes.nupkg");
            if (file == "a text file")
                File.WriteAllText(path, "no package");
            else
                path = SolutionPackages.Extractable(_folder, false, "Dependency");
            using (var wizard = new WizardDriver())
            {
                wizard.Browse(path);
                Assert.Equal(new[] { "Solution package is invalid." }, wizard.Messages);
                // After the refusal only Back is enabled, so the user cannot go on with that file.
                Assert.Equal(WizardButtons.Back, wizard.Form.Buttons);
            }
        }

        [Theory]
        [InlineData("valid", 64, null)]
        [InlineData("wrong password", 64, "DbConfig_ErrorConnect")]
        [InlineData("below the add-on level", 61, "DBConfig_DBLevelNoAddOns")]
        public void TheDatabasePageAcceptsAValidDatabaseAndRefusesOthersWithTheirMessage(string database, int dbLevel, string message)
        {
            using (var db = new TestDatabase(initializeDatastore: false))
            using (var wizard = AtDatabasePage(db, dbLevel, database == "wrong password" ? "wrong" : db.Password))
            {
                // Next validates the page. On refusal the wizard stays on DbConfigPage with the
                // resource text as its message.
                wizard.Next();
                if (message == null)
                {
                    Assert.Empty(wizard.Messages);
                    Assert.Equal("DisplayContentsPage", wizard.Page.Name);
                }
                else
                {
                    // The message is a resource key, looked up so the expected text matches the
                    // resource the wizard shows.
                    Assert.Equal(new[] { Properties.Resources.ResourceManager.GetString(message) }, wizard.Messages);
                    Assert.Equal("DbConfigPage", wizard.Page.Name);
                }
            }
        }

        [Fact]
        public void TheContentsPageListsTheAddOnTaskletsWithTheirIcons()
        {
            using (var db = new TestDatabase(initializeDatastore: false))
            using (var wizard = AtDatabasePage(db, 64, db.Password, out TaskletEntity[] tasklets))
            {
                wizard.Next();
                Assert.Equal("DisplayContentsPage", wizard.Page.Name);
                ListView list = wizard.Find<ListView>(l => true);
                // Only the add-on's three tasklets are listed, not Delta from the plain tasklet
                // file. Sorting keeps the check independent of list order.
                Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));
                foreach (ListViewItem item in list.Items)
                {
                    // The image key is the tasklet identifier in the project's string form, and
                    // the 16-pixel image list holds an image under that key.
                    Assert.Equal(((ELROVAN.AutomationManager.Tasklets.Tasklet)item.Tag).Entity.Identifier.ToELROVANString(), item.ImageKey);
                    Assert.True(wizard.Form.imgList16.Images.ContainsKey(item.ImageKey));
                }
            }
        }

        [Fact]
        public void TheContentsPageListsThePlainTaskletsOfAConnectorWithoutAddOns()
        {
            using (var db = new TestDatabase(initializeDatastore: false))
            using (var wizard = new WizardDriver())
            {
                // This test builds its own connector with one plain tasklet, so it navigates on
                // its own instead of using AtDatabasePage.
                db.RunScript("INSERT INTO dbinfo (dblevel) VALUES (64)");
                wizard.Browse(SolutionPackages.Connector(_folder, "Tests.Tasklets", "1.0.0", new Dictionary<string, byte[]>
                {
                    { "plain.tsk", SolutionPackages.TaskletFile(SolutionPackages.Tasklet(Guid.NewGuid(), 1, "Plain", Guid.Empty, Guid.Empty)) }
                }));
                // Two Next calls go from the package page to the database page, as AtDatabasePage
                // does.
                wizard.Next();
                wizard.Next();
                wizard.EnterDatabase(TestDatabase.Server, db.Name, db.UserName, db.Password);
                wizard.Next();

                Assert.Equal("DisplayContentsPage", wizard.Page.Name);
                // With no add-on file in the package, the plain tasklet is listed, and both Back
                // and Next are enabled.
                Assert.Equal("Plain", Assert.Single(wizard.Find<ListView>(l => true).Items.Cast<ListViewItem>()).Text);
                Assert.Equal(WizardButtons.Back | WizardButtons.Next, wizard.Form.Buttons);
            }
        }

        [Fact]
        public void TheComparePageShowsEachTaskletAsUpgradeDowngradeOrOverwrite()
        {
            using (var db = new TestDatabase(initializeDatastore: false))
            using (var wizard = AtDatabasePage(db, 64, db.Password, out TaskletEntity[] tasklets))
            {
                // This moves to the contents page first. The versions below are saved afterwards,
                // before the compare page is built.
                wizard.Next();
                // the datastore holds Alpha 2 (package: 3), Beta 5 (package: 2) and Gamma 1 (package: 1)
                Save(tasklets[0], 2);
                Save(tasklets[1], 5);
                Save(tasklets[2], 1);
                // Example: Alpha goes from 2 to 3 (upgrade), Beta from 5 to 2 (downgrade), and
                // Gamma stays at 1 (overwrite).
                wizard.Next();

                Assert.Equal("BeforeUpdatePage", wizard.Page.Name);
                Assert.Equal(WizardButtons.Back | WizardButtons.Upgrade, wizard.Form.Buttons);
                // Rows are keyed by the name column (sub-item 1). The value joins the version
                // column (sub-item 3) and the image key, which is the identifier, "_" and the
                // action's text.
                var shown = wizard.Find<ListView>(l => true).Items.Cast<ListViewItem>().ToDictionary(i => i.SubItems[1].Text, i => i.SubItems[3].Text + " " + i.ImageKey);
                Assert.Equal(string.Format(TranslatedText.IncreasedVersionFormatString, 2, 3) + " " + tasklets[0].Identifier.ToELROVANString() + "_" + TranslatedText.Upgrade, shown["Alpha"]);
                Assert.Equal(string.Format(TranslatedText.IncreasedVersionFormatString, 5, 2) + " " + tasklets[1].Identifier.ToELROVANString() + "_" + TranslatedText.Downgrade, shown["Beta"]);
                // With equal versions the column shows a single number instead of the from/to
                // format.
                Assert.Equal("1 " + tasklets[2].Identifier.ToELROVANString() + "_" + TranslatedText.Overwrite, shown["Gamma"]);
            }
        }

        [Fact]
        public void TheImportPageImportsThePackageAndASecondImportOverwrites()
        {
            using (var db = new TestDatabase(initializeDatastore: false))
            using (var wizard = AtDatabasePage(db, 64, db.Password, out TaskletEntity[] tasklets))
            {
                // a module whose task uses Alpha 1: the import upgrades it to Alpha 3
                Guid module = Guid.NewGuid();
                // The module's task list is UTF-16LE XML that names Alpha at version 1.
                // ModuleTasksModule links the module to Alpha's identifier, and the check on
                // imgTasks below reads the list back the same way.
                db.RunScript(string.Format("INSERT INTO tblModules (GUID, strName, imgTasks) VALUES ('{0}', 'Module', CONVERT('<tasks><task Identifier=\"{1}\" Version=\"1\" MinimumAutoUpgradableVersion=\"0\" /></tasks>' USING utf16le));\n" +
                    "INSERT INTO ModuleTasksModule (ModuleGuid, TaskTypeId) VALUES ('{0}', '{1}')", module, tasklets[0].Identifier));
                // Three Next calls go through the contents and compare pages to the import page,
                // where the import starts.
                wizard.Next();
                wizard.Next();
                wizard.Next();
                Assert.Equal("ImportPage", wizard.Page.Name);
                // The import runs in the background. WaitFor pumps messages until only Next is
                // enabled and records any message box, so an empty Messages list means no errors
                // were shown.
                wizard.WaitFor(() => wizard.Form.Buttons == WizardButtons.Next);
                Assert.Empty(wizard.Messages);
                Assert.Equal(100, wizard.Find<ProgressBar>(p => p.Name == "pbOverall").Value);

                // All four tasklets are stored at the package's versions, joined by Scalar in name
                // order.
                Assert.Equal("Alpha 3,Beta 2,Delta 1,Gamma 1", db.Scalar("SELECT CONCAT(name, ' ', version) FROM customActionTasklets ORDER BY name"));
                Assert.StartsWith("TestPack ", db.Scalar("SELECT PackName FROM Addons"));
                // help.chm holds "help text", so its file block is 9 bytes long.
                Assert.Equal("help.chm 9", db.Scalar("SELECT CONCAT(h.FileName, ' ', LENGTH(b.BlockData)) FROM HelpFiles h JOIN FileBlock b ON b.UniqueID = h.FileID"));
                // The module's reference to Alpha now names version 3.
                Assert.Contains("Version=\"3\"", db.Scalar("SELECT CONVERT(imgTasks USING utf16le) FROM tblModules"));
                // Exactly one audit log row for the add-on pack has an UPDATE entry.
                Assert.Equal("1", db.Scalar("SELECT COUNT(*) FROM Audit_Log WHERE ObjectDescription = (SELECT PackName FROM Addons) AND Id IN (SELECT AuditId FROM Audit_Entry WHERE ActionText = 'UPDATE')"));

                wizard.Next();
                Assert.Equal("Complete", wizard.Page.Name);
                Assert.Equal(WizardButtons.Finish, wizard.Form.Buttons);

                // Setting every row to version 9 and name "changed" means only an import that
                // overwrites can restore the expected list.
                db.RunScript("UPDATE customActionTasklets SET version = 9, name = 'changed'");
                var progress = new List<string>();
                // The singleton the wizard used is called directly, without the UI.
                TaskletImportManager manager = Singleton<TaskletImportManager>.Instance;
                // Each report is recorded as percentage, a space, then text. For example, "100 "
                // plus the importing text for testpack.tsk.
                manager.ReportProgress = (percentage, text) => progress.Add(percentage + " " + text);
                Result again = manager.Import();
                Assert.True(again, again.Error);
                Assert.Equal("Alpha 3,Beta 2,Delta 1,Gamma 1", db.Scalar("SELECT CONCAT(name, ' ', version) FROM customActionTasklets ORDER BY name"));
                Assert.Contains("100 " + string.Format(Properties.Resources.Update_Importing, "testpack.tsk"), progress);
                // A report of 100 with empty text is also expected.
                Assert.Contains("100 ", progress);
            }
        }

        /// <summary>Opens the connector and goes to the database page, which is filled with the test database's settings.</summary>
        private WizardDriver AtDatabasePage(TestDatabase db, int dbLevel, string password) => AtDatabasePage(db, dbLevel, password, out _);

        /// <summary>
        /// The level is written first because the database page checks it. The page is filled but
        /// Next is not pressed, so each test decides when validation runs.
        /// </summary>
        private WizardDriver AtDatabasePage(TestDatabase db, int dbLevel, string password, out TaskletEntity[] tasklets)
        {
            db.RunScript("INSERT INTO dbinfo (dblevel) VALUES (" + dbLevel + ")");
            string package = SolutionPackages.Connector(_folder, out tasklets);
            var wizard = new WizardDriver();
            wizard.Browse(package);
            wizard.Next();
            wizard.Next();
            wizard.EnterDatabase(TestDatabase.Server, db.Name, db.UserName, password);
            return wizard;
        }

        /// <summary>
        /// Stores a copy of a package tasklet at another version directly in the datastore, as if
        /// an older or newer one were already installed.
        /// </summary>
        private static void Save(TaskletEntity tasklet, int version)
        {
            IDbClient client = null;
            // Borrows a client from the datastore's pool. The finally returns it even when the
            // save assertion throws.
            Assert.True(ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out client));
            try
            {
                // The fresh entity keeps the identifier, name, add-on and help file, so only the
                // version differs from the package's tasklet.
                Result saved = TaskletsDataAccess.TrySaveTasklet(client, SolutionPackages.Tasklet(tasklet.Identifier, version, tasklet.Name, tasklet.AddOnGUID, tasklet.HelpFileGUID));
                Assert.True(saved, saved.Error);
            }
            finally
            {
                ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref client);
            }
        }
    }

    /// <summary>
    /// Reads test database values as strings, which keeps assertions to plain string comparisons.
    /// </summary>
    internal static class TestDatabaseQueries
    {
        /// <summary>The first column of the rows <paramref name="sql"/> reads, joined by commas.</summary>
        public static string Scalar(this TestDatabase db, string sql)
        {
            // Each query opens its own client from the test database's settings, and the client is
            // disposed after reading.
            using (var client = new MySqlClient(db.Settings))
            {
                IDbCommand command = client.GetCommand();
                command.CommandText = sql;
                Result result = client.TryExecuteReader(command, out IDataReader reader);
                Assert.True(result, result.Error);
                var values = new List<string>();
                while (reader.Read())
                    values.Add(Convert.ToString(reader.GetValue(0)));
                reader.Close();
                // No rows give an empty string. Several rows give comma-joined values, which the
                // name-ordered tasklet check relies on.
                return string.Join(",", values);
            }
        }
    }
}
