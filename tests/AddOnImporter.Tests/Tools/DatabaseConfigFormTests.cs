/*
 * Fills the console's database configuration form with the connection of a fresh test database,
 * checks that Test reports an error for a wrong password and success for the right one, and saves
 * with OK. It then points Datastore at an unreachable server and calls the program's private
 * InitializeDataStore by reflection, which must load the saved settings and connect. The registry
 * key the form wrote is deleted at the end.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ELROVAN.AutomationManager.DataAccess.UI;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Updater.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.UI;
using Microsoft.Win32;
using Xunit;
using ComboBoxItem = ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<ELROVAN.DataAccess.DbType>;

namespace AddOnImporter.Tests.Tools
{
    public class DatabaseConfigFormTests
    {
        [Fact]
        public void SettingsAreTestedSavedAndReadByTheInstallersStart()
        {
            // The try is the body of the using, so its finally runs before the database is
            // dropped.
            using (var db = new TestDatabase(initializeDatastore: false))
            try
            {
                using (var form = new DatabaseConfigForm(ComponentType.Console, Config.ConsoleRegistryKey, null, DataAccessHelper.ConsoleEncryptionKeyProvider))
                {
                    form.Show();
                    var config = (DatabaseConfig)form.Controls.Find("databaseConfig1", true).Single();
                    config.cbDBType.SelectedItem = config.cbDBType.Items.Cast<ComboBoxItem>().Single(i => i.Value == DbType.MYSQL);
                    config.cbDBServer.Text = TestDatabase.Server;
                    config.cbDBName.Text = db.Name;
                    config.txtDBUser.Text = db.UserName;
                    config.txtDBPassword.Text = "wrong";

                    // With the wrong password exactly one message box is expected, as
                    // Assert.Single below checks.
                    var shown = MessageBoxes.CloseWhile(((Button)form.Controls.Find("btnTest", true).Single()).PerformClick);

                    // Only the resource text before its first '{' is compared, since the rest of
                    // the message varies with the error.
                    Assert.StartsWith(ELROVAN.AutomationManager.DataAccess.Properties.Resources.DatabaseConnectError.Split('{')[0], Assert.Single(shown));
                    Assert.Contains("Access denied", shown[0]);

                    config.txtDBPassword.Text = db.Password;
                    Assert.Equal(new[] { ELROVAN.AutomationManager.DataAccess.Properties.Resources.ConnectionTestSucceeded }, MessageBoxes.CloseWhile(((Button)form.Controls.Find("btnTest", true).Single()).PerformClick));
                    // OK with working settings must close the form without any message box.
                    Assert.Empty(MessageBoxes.CloseWhile(((Button)form.Controls.Find("btnOK", true).Single()).PerformClick));
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }

                // These settings point nowhere, so the asserts below pass only if
                // InitializeDataStore replaces them with the saved ones.
                Datastore.Initialize(new ELROVAN.AutomationManager.DataAccess.ConnectionSettings("nowhere", "none", "nobody", null, DbType.MYSQL, false), null);
                // The method is private and static: it is found with the NonPublic and Static
                // flags and invoked with no target and no arguments.
                typeof(Program).GetMethod("InitializeDataStore", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                Assert.Equal(new[] { TestDatabase.Server, db.Name, db.UserName },
                    new[] { Datastore.ConnectionSettings.Server, Datastore.ConnectionSettings.DatabaseName, Datastore.ConnectionSettings.UserName });
                Assert.True(Datastore.IsConnected);
            }
            finally
            {
                // false keeps the delete from throwing when the key was never written.
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).DeleteSubKeyTree(Config.ConsoleRegistryKey.Key, false);
            }
        }
    }
}
