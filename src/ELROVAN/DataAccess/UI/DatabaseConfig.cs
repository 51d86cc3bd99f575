/*
 * Provides a Windows Forms control for editing a database connection: database type, server,
 * Windows or login authentication, credentials, database name and protocol encryption. The
 * ConnectionSettings getter builds a settings object from the controls, and the setter loads one
 * into them and starts refreshing the server and database lists. After most changes
 * SetCommandsInternal enables, disables, shows or hides controls to match the selected database
 * type. Database names are fetched on a background task and added to the combo box on the UI
 * thread. Edits to the server, credentials or authentication mark that list stale, and the fetch
 * runs again when the user leaves a field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GalvoMex;
using ELROVAN.Serialization;
using ELROVAN.UI;
using ELROVAN.UI.SetCommands;

namespace ELROVAN.DataAccess.UI
{
    public partial class DatabaseConfig : SetCommandsUserControl
    {
        /// <summary>
        /// Captured in the constructor from the UI thread's synchronization context, so
        /// continuations of background fetches update the combo boxes on the UI thread.
        /// </summary>
        private readonly TaskScheduler _uiScheduler;
        private bool _showDatabaseName = true;
        /// <summary>
        /// Dirty flags: true means the matching list may be stale and should be fetched again on
        /// the next populate attempt.
        /// </summary>
        private bool _refreshServerNames = true;
        private bool _refreshDatabaseNames = true;
        /// <summary>
        /// False while the password box holds only placeholder spaces and the real password is the
        /// SecureString kept in txtDBPassword.Tag. True once the user has typed, so the typed text
        /// is used instead.
        /// </summary>
        private bool _passwordChanged;
        /// <summary>
        /// These two flags record whether the text box has already had its select-all for the
        /// current focus, so later clicks place the caret normally. Leave resets them.
        /// </summary>
        private bool _txtDbUserAlreadyFocused;
        private bool _txtDbPasswordAlreadyFocused;
        /// <summary>
        /// Each population run gets a new source, and the previous run's source is cancelled so a
        /// late result from an older fetch is not added.
        /// </summary>
        private CancellationTokenSource _populateDbServerNamesCancellationTokenSource;
        private CancellationTokenSource _populateDbNamesCancellationTokenSource;

        private System.ComponentModel.IContainer components;
        internal GroupBox GroupBox1;
        internal ComboBox cbDBServer;
        internal ComboBox cbDBProtocolEncryption;
        internal Label lblEncryption;
        internal ComboBox cbDBType;
        internal Label lblDBType;
        internal Label lblPassword;
        internal TextBox txtDBPassword;
        internal Label lblLogin;
        internal Label lblDBName;
        internal Label lblDBServer;
        internal TextBox txtDBUser;
        internal ComboBox cbDBName;
        internal TextBox txtDBWinUser;
        internal TextBox txtDBWinPassword;
        private CheckBox chkWindowsAuthentication;

        public event EventHandler Changed;
        /// <summary>
        /// Raised after each user-visible edit, so a host can react to any change in the settings.
        /// </summary>
        private void RaiseChangedEvent(EventArgs e)
        {
            if (Changed != null)
            {
                Changed(this, e);
            }
        }

        /// <summary>
        /// Setting false also clears the cached server items, so no stale entries stay in the
        /// drop-down.
        /// </summary>
        private bool RefreshServerNames
        {
            get
            {
                return _refreshServerNames;
            }
            set
            {
                _refreshServerNames = value;
                if (!value)
                {
                    cbDBServer.Items.Clear();
                }
            }
        }

        /// <summary>
        /// PopulateDbNames sets this to false before it fetches, so the items are cleared and then
        /// refilled by the background task.
        /// </summary>
        private bool RefreshDatabaseNames
        {
            get
            {
                return _refreshDatabaseNames;
            }
            set
            {
                _refreshDatabaseNames = value;
                if (!value)
                {
                    cbDBName.Items.Clear();
                }
            }
        }

        /// <summary>
        /// Changing this reruns the layout, which shows or hides the name row, moves the encryption
        /// row and resizes the control.
        /// </summary>
        public bool ShowDatabaseName
        {
            get
            {
                return _showDatabaseName;
            }
            set
            {
                _showDatabaseName = value;
                InitializeControls();
            }
        }

        public IConnectionSettings ConnectionSettings
        {
            get
            {
                // Windows authentication counts only when the box is ticked and the current type
                // allows it, so a tick left over from another type does not drop the login
                // credentials.
                bool useWindowsAuthentication = chkWindowsAuthentication.Checked && EnableAuthentication();
                // Oracle, or a hidden name row, yields an empty name rather than the "not
                // applicable" text shown in the box.
                string databaseName = EnableDatabaseName ? GetControlText(cbDBName) : string.Empty;
                UserSelectedConnectionSettings settings;
                if (useWindowsAuthentication)
                {
                    settings = new UserSelectedConnectionSettings(GetControlText(cbDBServer), databaseName, GetDatabaseType(), GetDatabaseProtocolEncryption());
                }
                else
                {
                    // If the user has not typed, the placeholder spaces are ignored and the stored
                    // SecureString is used. A copy is handed out, so disposing the returned
                    // settings leaves the stored password intact.
                    System.Security.SecureString password = _passwordChanged ? txtDBPassword.Text.ToSecureString() : txtDBPassword.Tag as System.Security.SecureString;
                    settings = new UserSelectedConnectionSettings(GetControlText(cbDBServer), databaseName, GetControlText(txtDBUser), password == null ? null : password.Copy(), GetDatabaseType(), GetDatabaseProtocolEncryption());
                }
                settings.RequireDatabaseName = EnableDatabaseName;
                return settings;
            }
            set
            {
                // A null value is ignored and the controls keep their current values.
                if (value == null)
                {
                    return;
                }

                cbDBServer.Text = value.Server;
                // Clearing the stash first stops SetCommandsInternal from restoring a name saved
                // while the field showed "not applicable".
                cbDBName.Tag = null;
                cbDBName.Text = value.DatabaseName;
                // An empty user name, with a type that supports integrated security, is read as
                // Windows authentication.
                chkWindowsAuthentication.Checked = EnableAuthentication(value.DatabaseType) && string.IsNullOrEmpty(value.UserName);
                txtDBUser.Text = value.UserName;
                (txtDBPassword.Tag as System.Security.SecureString).TryDispose(false);
                txtDBPassword.Tag = value.Password == null ? null : value.Password.Copy();

                txtDBPassword.Text = string.Empty.PadRight(14, ' '); // just display a string with length 14, the real password is kept inside the Tag property
                // This must follow the Text assignment, because the TextChanged handler sets the
                // flag to true.
                _passwordChanged = false;
                SetDatabaseType(value.DatabaseType);
                SetDatabaseProtocolEncryption(value.ProtocolEncryption);
                // By this point the Text assignments above have marked the database list stale
                // through the TextChanged handlers, so PopulateDbNames fetches again.
                PopulateDbServerNames();
                PopulateDbNames();
                SetCommands(SetCommandsActions.Update);
            }
        }

        public DatabaseConfig()
        {
            // The database type list is filled before any command update, because the enable rules
            // depend on the selected type.
            InitializeComponent();
            FillDatabaseTypes();
            FillDatabaseProtocolEncryption();
            txtDBWinUser.Enabled = false;
            txtDBWinPassword.Enabled = false;
            // Shows the current Windows account in a read-only box that is displayed only in
            // integrated mode.
            txtDBWinUser.Text = string.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
            // Must run on the UI thread, because the scheduler captured here is the one the
            // continuations use.
            _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            SetCommands(SetCommandsActions.Update);
        }

        private void DatabaseConfig_Load(object sender, EventArgs e)
        {
            SetCommands(SetCommandsActions.Update);
        }

        protected override void SetCommandsInternal(SetCommandsActions action)
        {
            bool addIntegratedSecurity;

            // Calls from another thread are re-run on the UI thread with Invoke, which blocks the
            // caller until the UI thread has applied the change.
            if (InvokeRequired)
            {
                Invoke(new Action(() => SetCommandsInternal(action)));
                return;
            }

            base.SetCommandsInternal(action);

            switch (action)
            {
                // RemoveControls locks every input and shows a wait cursor. Any other action
                // re-enables the controls by the rules below and restores the cursor.
                case SetCommandsActions.RemoveControls:
                    Cursor = Cursors.WaitCursor;
                    cbDBType.Enabled = false;
                    cbDBServer.Enabled = false;
                    chkWindowsAuthentication.Enabled = false;
                    txtDBUser.Enabled = false;
                    txtDBPassword.Enabled = false;
                    cbDBName.Enabled = false;
                    cbDBProtocolEncryption.Enabled = false;
                    break;
                default:
                    cbDBType.Enabled = true;
                    cbDBServer.Enabled = true;

                    // Integrated security is used only when the type allows it and the box is
                    // ticked. When the type does not allow it, the box is also unticked.
                    addIntegratedSecurity = false;
                    if (EnableAuthentication())
                    {
                        chkWindowsAuthentication.Enabled = true;
                        addIntegratedSecurity = chkWindowsAuthentication.Checked;
                    }
                    else
                    {
                        chkWindowsAuthentication.Enabled = false;
                        chkWindowsAuthentication.Checked = false;
                    }

                    // In integrated mode the Windows account boxes are shown in place of the login
                    // boxes. Otherwise the login boxes are shown.
                    if (addIntegratedSecurity)
                    {
                        txtDBWinUser.Visible = true;
                        txtDBWinPassword.Visible = true;
                        txtDBUser.Visible = false;
                        txtDBPassword.Visible = false;
                        lblLogin.Enabled = false;
                        txtDBUser.Enabled = false;
                        lblPassword.Enabled = false;
                        txtDBPassword.Enabled = false;
                    }
                    else
                    {
                        lblLogin.Enabled = true;
                        txtDBUser.Enabled = true;
                        lblPassword.Enabled = true;
                        txtDBPassword.Enabled = true;
                        txtDBPassword.Visible = true;
                        txtDBWinUser.Visible = false;
                        txtDBUser.Visible = true;
                        txtDBWinPassword.Visible = false;
                    }

                    // cbDBName.Tag stashes the real name while the box shows "not applicable". For
                    // example, with MSSQL and name "Sales", switching to Oracle stores "Sales" in
                    // Tag and shows NotApplicable. Switching back restores "Sales" and clears Tag.
                    if (EnableDatabaseName)
                    {
                        if (cbDBName.Tag != null)
                        {
                            cbDBName.Text = (string)cbDBName.Tag;
                            cbDBName.Tag = null;
                        }
                        cbDBName.Enabled = true;
                    }
                    else
                    {
                        if (cbDBName.Tag == null)
                        {
                            cbDBName.Tag = cbDBName.Text;
                            cbDBName.Text = Properties.Resources.NotApplicable;
                        }
                        cbDBName.Enabled = false;
                    }

                    // When encryption is not available, it is forced off so the getter does not
                    // report a setting the user cannot see.
                    if (EnableProtocolEncryption())
                    {
                        lblEncryption.Enabled = true;
                        cbDBProtocolEncryption.Enabled = true;
                    }
                    else
                    {
                        lblEncryption.Enabled = false;
                        cbDBProtocolEncryption.Enabled = false;
                        SetDatabaseProtocolEncryption(false);
                    }

                    Cursor = Cursors.Default;
                    break;
            }
        }

        /// <summary>
        /// Lays out the rows below the name row. The row step is the gap between the type label and
        /// the server label. For example, with lblDBType.Top 20 and lblDBServer.Top 47 the step is
        /// 27. When the name is shown, the encryption row moves one step below the name row;
        /// otherwise it takes the name row's place.
        /// </summary>
        private void InitializeControls()
        {
            try
            {
                int diffDbLabelDbCombo = 0;
                int topDbServerCombo = 0;

                diffDbLabelDbCombo = lblDBServer.Top - lblDBType.Top;
                int topDbNameLabel = 0;
                topDbNameLabel = lblDBName.Top;
                topDbServerCombo = cbDBName.Top;
                lblDBName.Visible = _showDatabaseName;
                cbDBName.Visible = _showDatabaseName;
                if (_showDatabaseName)
                {
                    topDbServerCombo += diffDbLabelDbCombo;
                    topDbNameLabel += diffDbLabelDbCombo;
                }

                lblEncryption.Top = topDbNameLabel;
                cbDBProtocolEncryption.Top = topDbServerCombo;

                Size mySize = this.Size;
                // The height reaches the bottom of the encryption combo plus the group box's
                // bottom padding, and is also used as the minimum size so the control cannot
                // shrink below it.
                mySize = new Size(mySize.Width, topDbServerCombo + cbDBProtocolEncryption.Height + GroupBox1.Padding.Bottom);
                this.MinimumSize = mySize;
                this.Size = mySize;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private bool EnableAuthentication()
        {
            return EnableAuthentication(GetDatabaseType());
        }

        /// <summary>
        /// Integrated security is offered only for MSSQL, and not on Unix platforms. If the check
        /// throws, the exception is handled and the result is false.
        /// </summary>
        private static bool EnableAuthentication(DbType dbType)
        {
            bool returnValue = false;

            try
            {
                if (dbType == DbType.MSSQL)
                {
                    returnValue = !Environment.OSVersion.Platform.IsUnix();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return returnValue;
        }

        /// <summary>
        /// Encryption is offered for MSSQL and MSSQL Azure, and not on Unix platforms.
        /// </summary>
        private bool EnableProtocolEncryption()
        {
            bool returnValue = false;

            try
            {
                DbType dbType = GetDatabaseType();

                if (dbType == DbType.MSSQL || dbType == DbType.MSSQLAZURE)
                {
                    returnValue = !Environment.OSVersion.Platform.IsUnix();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return returnValue;
        }

        /// <summary>
        /// True only when the name row is shown and the type is not Oracle.
        /// </summary>
        private bool EnableDatabaseName
        {
            get
            {
                bool returnValue = false;

                try
                {
                    if (_showDatabaseName)
                    {
                        DbType dbType = GetDatabaseType();
                        if (dbType == DbType.ORACLE)
                        {
                            returnValue = false;
                        }
                        else
                        {
                            returnValue = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Only clients reported as enabled are listed, in a fixed order, and the first is
        /// selected. If none are enabled, nothing is selected and GetDatabaseType falls back to
        /// MYSQL.
        /// </summary>
        private void FillDatabaseTypes()
        {
            try
            {
                cbDBType.Items.Clear();

                if (DbClient.MsSqlClient.Enabled)
                {
                    cbDBType.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DbType>(DbClient.MsSqlClient.Description, DbType.MSSQL));
                }
                if (DbClient.MsSqlAzureClient.Enabled)
                {
                    cbDBType.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DbType>(DbClient.MsSqlAzureClient.Description, DbType.MSSQLAZURE));
                }
                if (DbClient.OracleClient.Enabled)
                {
                    cbDBType.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DbType>(DbClient.OracleClient.Description, DbType.ORACLE));
                }
                if (DbClient.DB2Client.Enabled)
                {
                    cbDBType.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DbType>(DbClient.DB2Client.Description, DbType.DB2));
                }
                if (DbClient.MySqlClient.Enabled)
                {
                    cbDBType.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DbType>(DbClient.MySqlClient.Description, DbType.MYSQL));
                }
                if (DbClient.MsSqlCeClient.Enabled)
                {
                    cbDBType.Items.Add(new ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DbType>(DbClient.MsSqlCeClient.Description, DbType.MSSQLCE));
                }

                if (cbDBType.Items.Count > 0)
                {
                    cbDBType.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns MYSQL when nothing is selected, or when reading the selected item throws.
        /// </summary>
        private DbType GetDatabaseType()
        {
            DbType dbType = DbType.MYSQL;
            try
            {
                if (cbDBType.SelectedItem != null)
                {
                    dbType = ((ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<DbType>)cbDBType.SelectedItem).Value;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return dbType;
        }

        /// <summary>
        /// Returns false when nothing is selected.
        /// </summary>
        private bool GetDatabaseProtocolEncryption()
        {
            bool returnValue = false;
            try
            {
                if (cbDBProtocolEncryption.SelectedItem != null)
                {
                    returnValue = ((ELROVAN.AutomationManager.DataAccess.UI.ComboBoxItem<bool>)cbDBProtocolEncryption.SelectedItem).Value;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the trimmed text. Any exception while reading it gives an empty string instead.
        /// </summary>
        private static string GetControlText(Control comboBox)
        {
            try
            {
                return comboBox.Text.Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Changing the type can change which lists apply, so both are refreshed when the user
        /// leaves the type box.
        /// </summary>
        private void cbDBType_Leave(object sender, EventArgs e)
        {
            PopulateDbServerNames();
            PopulateDbNames();
        }

        /// <summary>
        /// Editing the server only marks the database list stale. The fetch waits until the server
        /// box loses focus, so it does not run on every keystroke.
        /// </summary>
        private void cbDBServer_TextChanged(object sender, EventArgs e)
        {
            RefreshDatabaseNames = true;
            RaiseChangedEvent(e);
        }

        private void cbDBServer_DropDown(object sender, EventArgs e)
        {
            PopulateDbServerNames();
        }

        private void cbDBServer_Leave(object sender, EventArgs e)
        {
            PopulateDbNames();
        }

        /// <summary>
        /// Toggling authentication changes the credentials sent, so the list is marked stale and
        /// SetCommands swaps the credential boxes.
        /// </summary>
        private void chkWindowsAuthentication_CheckedChanged(object sender, EventArgs e)
        {
            RefreshDatabaseNames = true;
            SetCommands(SetCommandsActions.Update);
            RaiseChangedEvent(e);
        }

        private void chkWindowsAuthentication_Leave(object sender, EventArgs e)
        {
            PopulateDbNames();
        }

        /// <summary>
        /// On keyboard focus (no mouse button down) the text is selected at once. On mouse focus,
        /// selecting is left to MouseUp, since the click itself would reset the selection.
        /// </summary>
        private void txtDBUser_Enter(object sender, EventArgs e)
        {
            if (Control.MouseButtons == MouseButtons.None)
            {
                txtDBUser.SelectAll();
                _txtDbUserAlreadyFocused = true;
            }
        }

        /// <summary>
        /// On the first mouse-up after focus, all text is selected unless the user dragged out a
        /// selection.
        /// </summary>
        private void txtDBUser_MouseUp(object sender, MouseEventArgs e)
        {
            if (!_txtDbUserAlreadyFocused)
            {
                if (txtDBUser.SelectionLength == 0)
                {
                    txtDBUser.SelectAll();
                }
                _txtDbUserAlreadyFocused = true;
            }
        }

        private void txtDBUser_TextChanged(object sender, EventArgs e)
        {
            RefreshDatabaseNames = true;
            RaiseChangedEvent(e);
        }

        private void txtDBUser_Leave(object sender, EventArgs e)
        {
            _txtDbUserAlreadyFocused = false;
            PopulateDbNames();
        }

        private void txtDBPassword_Enter(object sender, EventArgs e)
        {
            if (Control.MouseButtons == MouseButtons.None)
            {
                txtDBPassword.SelectAll();
                _txtDbPasswordAlreadyFocused = true;
            }
        }

        private void txtDBPassword_MouseUp(object sender, MouseEventArgs e)
        {
            if (!_txtDbPasswordAlreadyFocused)
            {
                if (txtDBPassword.SelectionLength == 0)
                {
                    txtDBPassword.SelectAll();
                }
                _txtDbPasswordAlreadyFocused = true;
            }
        }

        /// <summary>
        /// Any change to the text, including the placeholder set by the ConnectionSettings setter,
        /// marks the password as typed. The setter resets the flag afterwards.
        /// </summary>
        private void txtDBPassword_TextChanged(object sender, EventArgs e)
        {
            RefreshDatabaseNames = true;
            _passwordChanged = true;
            RaiseChangedEvent(e);
        }

        private void txtDBPassword_Leave(object sender, EventArgs e)
        {
            _txtDbPasswordAlreadyFocused = false;
            PopulateDbNames();
        }

        private void cbDBName_TextChanged(object sender, EventArgs e)
        {
            RaiseChangedEvent(e);
        }

        private void cbDBProtocolEncryption_SelectedIndexChanged(object sender, EventArgs e)
        {
            RaiseChangedEvent(e);
        }

        /// <summary>
        /// Runs off the UI thread. The output stays null unless the type is MSSQL on a non-Unix
        /// platform. On an exception, the exception is handled and the output stays null.
        /// </summary>
        private void PopulateDbServerNamesThreaded(DbType dbType, out List<string> serverNames)
        {
            serverNames = null;

            try
            {
                if (dbType == DbType.MSSQL && !Environment.OSVersion.Platform.IsUnix()) // Mono has no SQL Server browser
                {
                    serverNames = ELROVAN.AutomationManager.DataAccess.UI.SqlInfoEnumerator.EnumerateSqlServers();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Fetches only when the list is marked stale, and clears the flag first, so repeated Leave
        /// events do not start duplicate fetches until another edit marks it stale again.
        /// </summary>
        private void PopulateDbNames()
        {
            if (RefreshDatabaseNames)
            {
                RefreshDatabaseNames = false;
                cbDBName.Items.Clear();

                if (ShowDatabaseName)
                {
                    // The settings are read from the controls here, on the UI thread, before the
                    // task starts, so the worker never touches controls.
                    IConnectionSettings connectionSettings = this.ConnectionSettings;

                    if (_populateDbNamesCancellationTokenSource != null)
                    {
                        _populateDbNamesCancellationTokenSource.Cancel();
                    }
                    _populateDbNamesCancellationTokenSource = new CancellationTokenSource();

                    cbDBName.Cursor = Cursors.AppStarting;

                    List<string> databaseNames = null;

                    // The lambda writes to a captured local that the continuation reads after the
                    // task finishes. The token stops the task only if it is cancelled before the
                    // task starts, so a fetch already running finishes its work.
                    Task task = new Task(() => this.PopulateDbNamesThreaded(connectionSettings, out databaseNames), _populateDbNamesCancellationTokenSource.Token);
                    // The continuation shares the token and uses NotOnCanceled, so a newer fetch
                    // or disposal cancels it and it does not run. The disposal checks cover the
                    // control being torn down between scheduling and running.
                    task.ContinueWith(i =>
                    {
                        if (!i.IsCanceled && !cbDBName.Disposing && !cbDBName.IsDisposed)
                        {
                            if (databaseNames != null)
                            {
                                foreach (string databaseName in databaseNames)
                                {
                                    cbDBName.Items.Add(databaseName);
                                }
                            }

                            cbDBName.Cursor = Cursors.Default;
                        }
                    }, _populateDbNamesCancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, _uiScheduler);
                    task.Start();
                }
            }
        }

        /// <summary>
        /// Wraps the snapshot in a ConnectionSettings for the enumerator. If the enumeration fails,
        /// databaseNames may be left null, and the continuation then adds no items.
        /// </summary>
        private void PopulateDbNamesThreaded(IConnectionSettings connectionSettings, out List<string> databaseNames)
        {
            databaseNames = null;

            try
            {
                ELROVAN.AutomationManager.DataAccess.UI.SqlInfoEnumerator.TryEnumerateSqlServersDatabases(new ELROVAN.AutomationManager.DataAccess.ConnectionSettings(connectionSettings), out databaseNames);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #region IDispose Members

        /// <summary>
        /// Cancels any pending fetches so their continuations do not run on a disposed control,
        /// then disposes the stored password.
        /// </summary>
        private void DisposeCore(bool disposing)
        {
            if (_populateDbNamesCancellationTokenSource != null)
            {
                _populateDbNamesCancellationTokenSource.Cancel();
            }

            if (_populateDbServerNamesCancellationTokenSource != null)
            {
                _populateDbServerNamesCancellationTokenSource.Cancel();
            }

            (txtDBPassword.Tag as System.Security.SecureString).TryDispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            DisposeCore(disposing);

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
