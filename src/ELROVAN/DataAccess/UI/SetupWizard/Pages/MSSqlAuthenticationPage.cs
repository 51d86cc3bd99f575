/*
 * A wizard page that collects the login for a new MS SQL database, either a SQL Server login name
 * with a password or a Windows group name. The page is offered only when the DBA connection
 * targets MSSQL. Values move between the controls and
 * CollectedData.CreateDatabaseInfo.LoginInformation through the two copy methods. Validate reads
 * the collected values rather than the controls, so the controls must be copied in first. Showing
 * the page starts a background search of the user's domain groups, and the radio buttons switch
 * which fields are enabled through SetCommands.
 */
using GalvoMex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.UI.SetupWizard;
using ELROVAN.UI.SetCommands;
using System.Threading;
using System.Threading.Tasks;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    class MSSqlAuthenticationPage : CreateDBWizardPage
    {
        /// <summary>
        /// Only PopulateGroupNames changes this flag, setting it to false, so the items loaded on
        /// first display stay in the combo box when the page is shown again.
        /// </summary>
        private bool _refreshGroupsNames = true;                        //Group names are looked up only once
        /// <summary>
        /// The token is passed only to the Task constructor, so cancelling it stops a task that has
        /// not yet started; a directory search already running does not observe it.
        /// </summary>
        private CancellationTokenSource _populateGroupNamesCancellationTokenSource;

        private IContainer components;
        private Label lblConfirmPassword;
        private TextBox txtNewPasswordConfirm;
        private Label lblPassword;
        private TextBox txtNewPassword;
        private Label lblLogin;
        private TextBox txtNewLogin;
        private Label lbGroup;
        private ComboBox cbGroups;
        private Label lbWindowsAuthenticationModeInfo;
        private RadioButton rbWindowsAuthenticationMode;
        private RadioButton rbSQLServerAuthenticationMode;

        public MSSqlAuthenticationPage()
        {
            InitializeComponent();
        }

        public override bool IWantToBeNext()
        {
            return CollectedData.DBAConnectionSettings.DatabaseType == DbType.MSSQL;
        }

        protected override void CopyControlsToCollectedData()
        {
            // Values for both modes are copied whichever mode is selected, so switching modes
            // keeps what was typed for the other one.
            CollectedData.CreateDatabaseInfo.LoginInformation.UserName = this.txtNewLogin.Text.Trim();
            CollectedData.CreateDatabaseInfo.LoginInformation.Password = this.txtNewPassword.Text.ToSecureString();
            CollectedData.CreateDatabaseInfo.LoginInformation.PasswordConfirm = this.txtNewPasswordConfirm.Text.ToSecureString();
            // Text is read rather than SelectedItem, so a group name typed by hand and not found
            // in the list is accepted.
            CollectedData.CreateDatabaseInfo.LoginInformation.WindowsAccount = cbGroups.Text;
            CollectedData.CreateDatabaseInfo.LoginInformation.UseWindowsAuthentication = rbWindowsAuthenticationMode.Checked;
        }

        protected override void CopyCollectedDataToControls()
        {
            this.txtNewLogin.Text = CollectedData.CreateDatabaseInfo.LoginInformation.UserName;
            this.txtNewPassword.Text = CollectedData.CreateDatabaseInfo.LoginInformation.Password.ToNormalString();
            this.txtNewPasswordConfirm.Text = CollectedData.CreateDatabaseInfo.LoginInformation.PasswordConfirm.ToNormalString();
            this.cbGroups.Text = CollectedData.CreateDatabaseInfo.LoginInformation.WindowsAccount;
            // The Windows button is set from the negation so exactly one button ends up checked;
            // changing Checked raises the CheckedChanged handlers, which rerun SetCommands.
            this.rbSQLServerAuthenticationMode.Checked = !CollectedData.CreateDatabaseInfo.LoginInformation.UseWindowsAuthentication;
            this.rbWindowsAuthenticationMode.Checked = !this.rbSQLServerAuthenticationMode.Checked;
            // Because of the refresh flag, only the first call starts a lookup.
            PopulateGroupNames();
        }

        protected override bool Validate()
        {
            // The loop serves as a block that can be left early: the Windows path always returns
            // inside it, and only a SQL login that passes every check reaches the break.
            while (true)
            {
                if (CollectedData.CreateDatabaseInfo.LoginInformation.UseWindowsAuthentication)
                {
                    // Windows mode needs only a non-blank group name; no existence check is made
                    // against the server.
                    if (string.IsNullOrWhiteSpace(CollectedData.CreateDatabaseInfo.LoginInformation.WindowsAccount))
                    {
                        ShowValidationErrorMessage(Properties.Resources.PleaseSpecifyAValidGroupName);
                        return false;
                    }

                    return true;
                }

                if (string.IsNullOrWhiteSpace(CollectedData.CreateDatabaseInfo.LoginInformation.UserName))
                {
                    ShowValidationErrorMessage(Properties.Resources.PleaseSpecifyANonEmptyUsername);
                    return false;
                }
                // IsNullOrEmpty is used here, so a password of only spaces passes this check.
                if (CollectedData.CreateDatabaseInfo.LoginInformation.Password == null || string.IsNullOrEmpty(CollectedData.CreateDatabaseInfo.LoginInformation.Password.ToNormalString()))
                {
                    ShowValidationErrorMessage(Properties.Resources.PleaseSpecifyANonEmptyPassword);
                    return false;
                }

                // string.Equals compares ordinally and case-sensitively, so "Abc" and "abc" are
                // reported as not matching.
                if (!CollectedData.CreateDatabaseInfo.LoginInformation.Password.ToNormalString().Equals(CollectedData.CreateDatabaseInfo.LoginInformation.PasswordConfirm.ToNormalString()))
                {
                    ShowValidationErrorMessage(Properties.Resources.PasswordsDoNotMatch);
                    return false;
                }

                break;
            }

            // The name was trimmed when copied, so surrounding spaces do not affect the existence
            // lookup.
            string loginName = CollectedData.CreateDatabaseInfo.LoginInformation.UserName;

            IDbClient client = null;
            try
            {
                // A pooled client is needed to ask the server whether the login already exists;
                // the Result is tested directly as a condition.
                Result result = CollectedData.DBAConnectionPool.TryGetClient(out client);
                if (result)
                {
                    bool loginExists;
                    result = client.TryLoginAccountExists(loginName, out loginExists);
                    if (result)
                    {
                        // A SQL login must be new, so an existing name blocks the page.
                        if (loginExists)
                        {
                            ShowValidationErrorMessage(Properties.Resources.LoginAlreadyExistsError, loginName);
                            return false;
                        }

                        return true;
                    }
                    
                    // Any failure other than NotSupportedException shows the error and falls
                    // through to return false.
                    FailedResult failedResult = result as FailedResult;
                    if (failedResult != null)
                    {
                        // If the login lookup is not supported, ignore the error 
                        // and allow users to continue with the wizard.
                        if (failedResult.Exception is NotSupportedException)
                        {
                            return true;
                        }
                    }

                    ShowValidationErrorMessage(Properties.Resources.ErrorDuringLoginNameValidation, result.Error);
                }
                else
                {
                    ShowValidationErrorMessage(Properties.Resources.ErrorDuringLoginNameValidation, result.Error);
                }
            }
            catch (Exception ex)
            {
                // After an exception the method also reaches the final return false, so the page
                // is not accepted.
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // The client is handed back on every path, including the early returns and the
                // case where TryGetClient failed and client is still null.
                CollectedData.DBAConnectionPool.ReturnClient(ref client);
            }

            return false;
        }

        /// <summary>
        /// The base logic runs first, then this page adjusts its own controls.
        /// </summary>
        protected override void SetCommandsInternal(SetCommandsActions action)
        {
            base.SetCommandsInternal(action);

            bool sqlServerModeEnabled = false;

            switch (action)
            {
                // Every action except Disable, including Update, lands here.
                default:
                    // For example, with SQL Server mode checked the login and password fields are
                    // enabled and the group box is disabled; with Windows mode checked it is the
                    // reverse.
                    sqlServerModeEnabled = this.rbSQLServerAuthenticationMode.Checked;
                    this.lbGroup.Enabled = !sqlServerModeEnabled;
                    this.cbGroups.Enabled = !sqlServerModeEnabled;
                    this.lblConfirmPassword.Enabled = sqlServerModeEnabled;
                    this.lblLogin.Enabled = sqlServerModeEnabled;
                    this.lblPassword.Enabled = sqlServerModeEnabled;
                    this.rbSQLServerAuthenticationMode.Enabled = true;
                    this.rbWindowsAuthenticationMode.Enabled = true;
                    this.txtNewLogin.Enabled = sqlServerModeEnabled;
                    this.txtNewPassword.Enabled = sqlServerModeEnabled;
                    this.txtNewPasswordConfirm.Enabled = sqlServerModeEnabled;

                    break;

                // Disable leaves the labels' enabled state unchanged.
                case SetCommandsActions.Disable:
                    this.cbGroups.Enabled = false;
                    this.rbSQLServerAuthenticationMode.Enabled = false;
                    this.rbWindowsAuthenticationMode.Enabled = false;
                    this.txtNewLogin.Enabled = false;
                    this.txtNewPassword.Enabled = false;
                    this.txtNewPasswordConfirm.Enabled = false;

                    break;
            }
        }

		/// <summary>
		/// Switching mode raises this handler on both buttons, one unchecking and one checking, and
		/// each call reruns the enable logic.
		/// </summary>
		private void rbSQLServerAuthenticationMode_CheckedChanged(object sender, EventArgs e)
        {
			this.SetCommands(SetCommandsActions.Update);
        }

        private void rbWindowsAuthenticationMode_CheckedChanged(object sender, EventArgs e)
        {
            this.SetCommands(SetCommandsActions.Update);
        }

        private bool RefreshGroupsNames
        {
            get { return _refreshGroupsNames; }
            set { _refreshGroupsNames = value; }
        }

        private void PopulateGroupNames()
        {
            // The unconditional break makes this loop act as an if: the body runs at most once per
            // call.
            while (RefreshGroupsNames)
            {
                RefreshGroupsNames = false;
                cbGroups.Items.Clear();
                // The busy cursor stays until the continuation resets it.
                cbGroups.Cursor = Cursors.AppStarting;

                if (_populateGroupNamesCancellationTokenSource != null)
                {
                    _populateGroupNamesCancellationTokenSource.Cancel();
                }

                _populateGroupNamesCancellationTokenSource = new CancellationTokenSource();

                // The background task writes this captured list and the continuation reads it
                // after the task has finished.
                List<string> groupNames = null;
                Task populateGroupNamesTask = new Task(() =>
                {
                    PopulateGroupNamesThreaded(out groupNames);
                },
                    _populateGroupNamesCancellationTokenSource.Token);

                populateGroupNamesTask.ContinueWith(i =>
                {
                    // If the task was cancelled before it started, the items and cursor are left
                    // as they are, so the cursor stays busy.
                    if (!i.IsCanceled)
                    {
                        cbGroups.InvokeEx(() =>
                        {
                            // A failed lookup leaves the list null, so the box stays empty but the
                            // cursor is still reset.
                            if (groupNames != null)
                            {
                                foreach (string groupName in groupNames)
                                {
                                    cbGroups.Items.Add(groupName);
                                }
                            }

                            cbGroups.Cursor = Cursors.Default;
                        });
                    }
                });

                // The task is created unstarted so that the continuation is attached before any
                // work begins.
                populateGroupNamesTask.Start();

                break;
            }
        }

        /// <summary>
        /// Searches every group in the current user's domain and returns names formatted as context
        /// name, backslash, account name. For example, context "CORP" with account "Admins" gives
        /// "CORP\Admins", and the list is sorted with the default string comparer. On an exception,
        /// a warning is traced and groupNames is either null or, if the failure came during
        /// iteration, partly filled and unsorted.
        /// </summary>
        private void PopulateGroupNamesThreaded(out List<string> groupNames)
        {
            groupNames = null;
            try
            {
                using (PrincipalContext context = new PrincipalContext(ContextType.Domain, Environment.UserDomainName))
                using (GroupPrincipal groupFilter = new GroupPrincipal(context))
                using (PrincipalSearcher searcher = new PrincipalSearcher(groupFilter))
                using (PrincipalSearchResult<Principal> results = searcher.FindAll())
                {
                    groupNames = new List<string>();
                    foreach (var result in results)
                    {
                        // Each result principal is disposed once its name has been read.
                        using (result)
                        {
                            groupNames.Add(string.Format(@"{0}\{1}", result.Context.Name, result.SamAccountName));
                        }
                    }
                    groupNames.Sort();
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceWarningWithCategory("Failed to lookup Group names", ex.Message);
            }
        }

        /// <summary>
        /// Disposes the designer component container when disposing managed resources, then the
        /// base page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: texts and positions come from the resource file, SQL Server mode is
        /// checked by default, and both CheckedChanged handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MSSqlAuthenticationPage));
            this.lblConfirmPassword = new Label();
            this.txtNewPasswordConfirm = new TextBox();
            this.lblPassword = new Label();
            this.txtNewPassword = new TextBox();
            this.lblLogin = new Label();
            this.txtNewLogin = new TextBox();
            this.rbSQLServerAuthenticationMode = new RadioButton();
            this.rbWindowsAuthenticationMode = new RadioButton();
            this.lbWindowsAuthenticationModeInfo = new Label();
            this.cbGroups = new ComboBox();
            this.lbGroup = new Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.lbGroup);
            this.contentPanel.Controls.Add(this.cbGroups);
            this.contentPanel.Controls.Add(this.lbWindowsAuthenticationModeInfo);
            this.contentPanel.Controls.Add(this.rbWindowsAuthenticationMode);
            this.contentPanel.Controls.Add(this.rbSQLServerAuthenticationMode);
            this.contentPanel.Controls.Add(this.lblConfirmPassword);
            this.contentPanel.Controls.Add(this.txtNewPasswordConfirm);
            this.contentPanel.Controls.Add(this.lblPassword);
            this.contentPanel.Controls.Add(this.txtNewPassword);
            this.contentPanel.Controls.Add(this.lblLogin);
            this.contentPanel.Controls.Add(this.txtNewLogin);
            // 
            // subtitleLabel
            // 
            resources.ApplyResources(this.subtitleLabel, "subtitleLabel");
            // 
            // titleLabel
            // 
            resources.ApplyResources(this.titleLabel, "titleLabel");
            // 
            // lblConfirmPassword
            // 
            resources.ApplyResources(this.lblConfirmPassword, "lblConfirmPassword");
            this.lblConfirmPassword.Name = "lblConfirmPassword";
            // 
            // txtNewPasswordConfirm
            // 
            resources.ApplyResources(this.txtNewPasswordConfirm, "txtNewPasswordConfirm");
            this.txtNewPasswordConfirm.Name = "txtNewPasswordConfirm";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // txtNewPassword
            // 
            resources.ApplyResources(this.txtNewPassword, "txtNewPassword");
            this.txtNewPassword.Name = "txtNewPassword";
            // 
            // lblLogin
            // 
            resources.ApplyResources(this.lblLogin, "lblLogin");
            this.lblLogin.Name = "lblLogin";
            // 
            // txtNewLogin
            // 
            resources.ApplyResources(this.txtNewLogin, "txtNewLogin");
            this.txtNewLogin.Name = "txtNewLogin";
            // 
            // rbSQLServerAuthenticationMode
            // 
            resources.ApplyResources(this.rbSQLServerAuthenticationMode, "rbSQLServerAuthenticationMode");
            this.rbSQLServerAuthenticationMode.Checked = true;
            this.rbSQLServerAuthenticationMode.Name = "rbSQLServerAuthenticationMode";
            this.rbSQLServerAuthenticationMode.TabStop = true;
            this.rbSQLServerAuthenticationMode.UseVisualStyleBackColor = true;
            this.rbSQLServerAuthenticationMode.CheckedChanged += new EventHandler(this.rbSQLServerAuthenticationMode_CheckedChanged);
            // 
            // rbWindowsAuthenticationMode
            // 
            resources.ApplyResources(this.rbWindowsAuthenticationMode, "rbWindowsAuthenticationMode");
            this.rbWindowsAuthenticationMode.Name = "rbWindowsAuthenticationMode";
            this.rbWindowsAuthenticationMode.UseVisualStyleBackColor = true;
            this.rbWindowsAuthenticationMode.CheckedChanged += new EventHandler(this.rbWindowsAuthenticationMode_CheckedChanged);
            // 
            // lbWindowsAuthenticationModeInfo
            // 
            resources.ApplyResources(this.lbWindowsAuthenticationModeInfo, "lbWindowsAuthenticationModeInfo");
            this.lbWindowsAuthenticationModeInfo.Name = "lbWindowsAuthenticationModeInfo";
            // 
            // cbGroups
            // 
            this.cbGroups.FormattingEnabled = true;
            resources.ApplyResources(this.cbGroups, "cbGroups");
            this.cbGroups.Name = "cbGroups";
            // 
            // lbGroup
            // 
            resources.ApplyResources(this.lbGroup, "lbGroup");
            this.lbGroup.Name = "lbGroup";
            // 
            // MSSqlAuthenticationPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "MSSqlAuthenticationPage";
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
