/*
 * Part of the database settings control. It checks the entered settings, selects combo box entries
 * by their typed value, fills the encryption choices and lists database servers in the background.
 * Changing the database type marks the server and name lists for refresh. PopulateDbServerNames
 * then runs the server lookup on a task and adds the results on the UI scheduler. A newer lookup
 * cancels the previous one through the shared cancellation token source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ELROVAN.UI.SetCommands;
using GalvoMex;

namespace ELROVAN.DataAccess.UI
{
    public partial class DatabaseConfig
    {
        /// <summary>
        /// Checks that a server, a database name (where one is used) and a login (unless Windows authentication) are given;
        /// tells the user what is missing.
        /// </summary>
        public bool ValidateSettings()
        {
            string message = null;
            // The checks run in order and only the first missing item is reported; with both
            // server and login empty, only the server message appears.
            if (GetControlText(cbDBServer).Length == 0)
                message = Properties.Resources.NoDatabaseServerSpecified;
            else if (EnableDatabaseName && GetControlText(cbDBName).Length == 0)
                message = Properties.Resources.NoDatabaseNameSpecified;
            else if (!(chkWindowsAuthentication.Checked && EnableAuthentication()) && GetControlText(txtDBUser).Length == 0)
                message = Properties.Resources.NoLoginAccountSpecified;

            if (message == null)
                return true;

            // The warning is modal; false is returned after the user closes it.
            MessageBox.Show(this, message, Properties.Resources.DatabaseConfiguration, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        private void SetDatabaseType(DbType dbType)
        {
            // A linear search by value. If no item matches, the current selection stays, and every
            // item is expected to be a ComboBoxItem<DbType>.
            for (int i = 0; i < cbDBType.Items.Count; i++)
            {
                if (((ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DbType>)cbDBType.Items[i]).Value == dbType)
                {
                    cbDBType.SelectedIndex = i;
                    break;
                }
            }
        }

        private void SetDatabaseProtocolEncryption(bool protocolEncryption)
        {
            for (int i = 0; i < cbDBProtocolEncryption.Items.Count; i++)
            {
                if (((ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<bool>)cbDBProtocolEncryption.Items[i]).Value == protocolEncryption)
                {
                    cbDBProtocolEncryption.SelectedIndex = i;
                    break;
                }
            }
        }

        private void FillDatabaseProtocolEncryption()
        {
            cbDBProtocolEncryption.Items.Clear();
            cbDBProtocolEncryption.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<bool>(Properties.Resources.Disabled, false));
            cbDBProtocolEncryption.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<bool>(Properties.Resources.Enabled, true));
            // Starts on the first entry, which is the disabled (false) choice.
            cbDBProtocolEncryption.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists the servers of the chosen database type in the background (SQL Server only).
        /// </summary>
        private void PopulateDbServerNames()
        {
            // Runs only after the flag has been set, for example by a type change. The flag is
            // cleared at once, so repeated calls do not restart the lookup.
            if (!RefreshServerNames)
                return;
            RefreshServerNames = false;

            // Cancelling the old token also cancels its continuation, so names from a stale lookup
            // are not added.
            if (_populateDbServerNamesCancellationTokenSource != null)
                _populateDbServerNamesCancellationTokenSource.Cancel();
            _populateDbServerNamesCancellationTokenSource = new CancellationTokenSource();

            DbType dbType = GetDatabaseType();
            // Captured by both lambdas: the task writes it, and the continuation reads it after
            // the task ends.
            List<string> serverNames = null;
            cbDBServer.Cursor = Cursors.AppStarting;

            Task task = new Task(() => PopulateDbServerNamesThreaded(dbType, out serverNames), _populateDbServerNamesCancellationTokenSource.Token);
            // Runs on _uiScheduler, so the combo box is changed on the UI thread, and it is
            // skipped once the control is being disposed.
            task.ContinueWith(i =>
            {
                if (!i.IsCanceled && !cbDBServer.Disposing && !cbDBServer.IsDisposed)
                {
                    if (serverNames != null)
                    {
                        foreach (string serverName in serverNames)
                            cbDBServer.Items.Add(serverName);
                    }
                    cbDBServer.Cursor = Cursors.Default;
                }
            }, _populateDbServerNamesCancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, _uiScheduler);
            // Started only after the continuation is attached.
            task.Start();
        }

        /// <summary>
        /// Marks both lists for reload under the new type, updates the commands and raises the
        /// change event.
        /// </summary>
        private void cbDBType_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshServerNames = true;
            RefreshDatabaseNames = true;
            SetCommands(SetCommandsActions.Update);
            RaiseChangedEvent(e);
        }
    }
}
