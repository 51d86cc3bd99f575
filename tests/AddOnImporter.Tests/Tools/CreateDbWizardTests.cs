/*
 * Drives the database creation wizard page by page against the test server, as a user would, with
 * a schema creator that makes a single table. It checks the summary, the progress list and bar,
 * that the SchemaCreated event sees the table, and that the new login can connect to the new
 * database; the database and login are dropped whether or not the test passed. Next advances one
 * page and fails if any message box appears or another page comes up, and Find picks a control by
 * name from the page shown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ELROVAN;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.DbSchema;
using ELROVAN.DataAccess.UI;
using ELROVAN.DataAccess.UI.SetupWizard;
using GalvoMex;
using Xunit;
using ComboBoxItem = ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<ELROVAN.DataAccess.DbType>;

namespace AddOnImporter.Tests.Tools
{
    public class CreateDbWizardTests
    {
        /// <summary>The calling program's part: its wizard hands in the collected data and its schema.</summary>
        private sealed class Wizard : CreateDbWizard
        {
            /// <summary>
            /// The test supplies what a calling program would: fresh collected data, the schema
            /// creator and a help reference.
            /// </summary>
            public Wizard(IDbSchemaCreator schema) : base(new CreateDbWizardCollectedData(), schema, "help.chm::/createdb.htm") { }
        }

        /// <summary>
        /// Both TryCheck overloads do the same as TryCreate, so a check creates the table too.
        /// Progress is reported at 90 and at 100 with the same step object, its Result set in
        /// between.
        /// </summary>
        private sealed class OneTableSchema : IDbSchemaCreator
        {
            /// <summary>
            /// Without a callback, progress goes to a lambda that ignores it.
            /// </summary>
            public Result TryCreate(IDbClient dbClient) => TryCreate(dbClient, (p, i) => { });
            public Result TryCheck(IDbClient dbClient) => TryCreate(dbClient);
            public Result TryCheck(IDbClient dbClient, ReportProgress progress) => TryCreate(dbClient, progress);

            public Result TryCreate(IDbClient dbClient, ReportProgress progress)
            {
                var step = new DbProgessInfo("Create table Example");
                progress(90, step);
                var command = dbClient.GetCommand();
                command.CommandText = "CREATE TABLE Example (Id INT NOT NULL)";
                step.Result = dbClient.TryExecute(command);
                progress(100, step);
                return step.Result;
            }
        }

        [Fact]
        public void WizardCreatesDatabaseLoginAndSchemaOnMariaDb()
        {
            // The same name serves as database name and login name; the password is "Pw-" plus the
            // name.
            string name = "amwiz_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            bool tableCreated = false;
            try
            {
                using (var wizard = new Wizard(new OneTableSchema()))
                {
                    // The handler checks for the table through the client the event carries and
                    // stores the answer in tableCreated, which is asserted after the run.
                    wizard.SchemaCreated += (s, e) => e.DbClient.TryTableExists("Example", out tableCreated);
                    // Show rather than ShowDialog, so the test keeps running and drives the pages
                    // itself.
                    wizard.Show();
                    Assert.Equal(CreateDbPages.CreateDbWelcomeWizardPageName, wizard.CurrentPage.Name);
                    Next(wizard, CreateDbPages.CreateDbConnectionPageName);

                    var dba = Find<DatabaseConfig>(wizard, "databaseConfig1");
                    // The database type is chosen by the DbType value of the combo box items, not
                    // by their text.
                    dba.cbDBType.SelectedItem = dba.cbDBType.Items.Cast<ComboBoxItem>().Single(i => i.Value == DbType.MYSQL);
                    dba.cbDBServer.Text = TestDatabase.Server;
                    dba.txtDBUser.Text = TestDatabase.AdminUser;
                    dba.txtDBPassword.Text = TestDatabase.AdminPassword;
                    Next(wizard, CreateDbPages.CreateDbChooseDbNameWizardPageName);

                    Find<TextBox>(wizard, "txtDatabaseName").Text = name;
                    Next(wizard, CreateDbPages.CreateDbAuthenticationClassicWizardPageName);

                    Find<TextBox>(wizard, "txtNewLogin").Text = name;
                    // The chained assignment puts the same password into both boxes, so the
                    // confirmation matches.
                    Find<TextBox>(wizard, "txtNewPassword").Text = Find<TextBox>(wizard, "txtNewPasswordConfirm").Text = "Pw-" + name;
                    Next(wizard, CreateDbPages.CreateDbSummaryPageName);

                    string summary = Find<RichTextBox>(wizard, "rtfSummary").Text;
                    Assert.Contains(name, summary);
                    Assert.Contains(TestDatabase.Server, summary);
                    Next(wizard, CreateDbPages.CreateDbExecutionProgressWizardPageName);

                    var next = wizard.Controls.Find("nextButton", true).OfType<Button>().Single();
                    var clock = Stopwatch.StartNew();
                    // Waits for the wizard to enable its Next button, pumping the message loop so
                    // the page can process and update; after a minute the loop gives up and the
                    // asserts below report what is shown.
                    while (!next.Enabled && clock.Elapsed < TimeSpan.FromMinutes(1))
                        Application.DoEvents();

                    var steps = Find<ListView>(wizard, "lvProgress").Items.Cast<ListViewItem>().ToList();
                    // Distinct must leave exactly one key, "tick", so every progress line shows
                    // the same state.
                    Assert.Equal(new[] { "tick" }, steps.Select(i => i.ImageKey).Distinct());
                    Assert.Contains(steps, i => i.Text == "Create table Example");
                    // 100 is the last value OneTableSchema reports.
                    Assert.Equal(100, Find<ProgressBar>(wizard, "progressBar1").Value);
                    Assert.True(tableCreated);

                    wizard.Next();
                    Assert.Equal(DialogResult.OK, wizard.DialogResult);
                }

                // Connecting as the new login to the new database checks the login and the table
                // outside the wizard.
                using (var client = new MySqlClient(new DbConnectionSettings(TestDatabase.Server, name, name, ("Pw-" + name).ToSecureString(), DbType.MYSQL, false)))
                {
                    Assert.True(client.TryConnect());
                    Assert.True(client.TryTableExists("Example", out bool exists) && exists);
                }
            }
            finally
            {
                // Runs even when an assert fails, so no database or login from a failed run
                // remains on the server.
                using (var dba = TestDatabase.AdminClient())
                    foreach (var sql in new[] { "DROP DATABASE IF EXISTS `" + name + "`", "DROP USER IF EXISTS '" + name + "'@'%'" })
                    {
                        var command = dba.GetCommand();
                        command.CommandText = sql;
                        dba.TryExecute(command);
                    }
            }
        }

        private static void Next(CreateDbWizard wizard, string expectedPage)
        {
            // wizard.Next runs inside CloseWhile; any message box it raises is closed, and its
            // text makes Assert.Empty fail.
            Assert.Empty(MessageBoxes.CloseWhile(wizard.Next));
            Assert.Equal(expectedPage, wizard.CurrentPage.Name);
        }

        /// <summary>A control of the page shown (or of the wizard itself).</summary>
        private static T Find<T>(CreateDbWizard wizard, string name) where T : Control
        {
            // Searches the current page's controls at any depth plus the wizard's own direct
            // controls; Single fails when the name matches no control of type T or more than one.
            return wizard.CurrentPage.PageControl.Controls.Find(name, true).Concat(wizard.Controls.Find(name, false)).OfType<T>().Single();
        }
    }
}
