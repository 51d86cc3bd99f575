using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ELROVAN.AutomationManager.Updater.Uploader;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.UI;
using ComboBoxItem = ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<ELROVAN.DataAccess.DbType>;
using ELROVAN.UI.Wizard;
using Xunit;

namespace AddOnImporter.Tests.Installer
{
    /// <summary>
    /// Takes the installer's wizard through its pages as a user does: buttons are pressed, the file dialog is
    /// answered with a path and each message box is read and closed (so no test waits for a click).
    /// </summary>
    internal sealed class WizardDriver : IDisposable
    {
        public UploaderForm Form { get; } = new UploaderForm();
        public List<string> Messages { get; } = new List<string>();

        /// <summary>Opens the wizard and goes past the Start and EULA pages to the package page.</summary>
        public WizardDriver()
        {
            Form.Show();
            Next();
            Find<RadioButton>(r => r.Text == Properties.Resources.Eula_OptionAccept).Checked = true;
            Next();
            Assert.Equal("ChangeFolder", Form.ActivePage.Name);
        }

        public InternalWizardPage Page => Form.ActivePage;

        public void Next() => Answer(Form.Next);

        /// <summary>Presses the package page's browse button and picks <paramref name="path"/> in the file dialog.</summary>
        public void Browse(string path) => Answer(() => Find<Button>(b => b.Name == "btnNuPkgFile").PerformClick(), path);

        /// <summary>Fills the database page as a user does: MySQL, server, database, user, password.</summary>
        public void EnterDatabase(string server, string database, string user, string password)
        {
            Assert.Equal("DbConfigPage", Page.Name);
            DatabaseConfig config = Find<DatabaseConfig>(c => true);
            config.cbDBType.SelectedItem = config.cbDBType.Items.Cast<ComboBoxItem>().Single(i => i.Value == DbType.MYSQL);
            config.cbDBServer.Text = server;
            config.cbDBName.Text = database;
            config.txtDBUser.Text = user;
            config.txtDBPassword.Text = password;
        }

        public T Find<T>(Func<T, bool> match) where T : Control => All(Page).OfType<T>().Single(match);

        /// <summary>Lets the form handle its messages until <paramref name="done"/> (background work reports back through them).</summary>
        public void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Answer(() =>
            {
                while (!done() && watch.Elapsed < TimeSpan.FromSeconds(60))
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
            });
            Assert.True(done(), "the wizard did not get there in time");
        }

        private void Answer(Action action, string fileName = null)
        {
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (dialog.GetType().Name == "MessageBoxForm")
                        {
                            Messages.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog));
                            dialog.Close();
                        }
                        else if (dialog.GetType().Name == "DialogForm" && fileName != null)
                        {
                            dialog.Controls.OfType<ComboBox>().Last(c => c.GetType() == typeof(ComboBox)).Text = fileName;
                            dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                        }
                    }
                };
                timer.Start();
                action();
            }
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        public void Dispose() => Form.Dispose();
    }
}
