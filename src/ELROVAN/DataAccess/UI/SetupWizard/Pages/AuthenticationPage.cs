/*
 * Collects the login that the new database's data access will use, and is offered for every
 * database type except SQL Server. CopyCollectedDataToControls and CopyControlsToCollectedData
 * move the name and both passwords between the text boxes and
 * CollectedData.CreateDatabaseInfo.LoginInformation. Validate reads those collected values rather
 * than the text boxes, so it checks whatever was last copied from the controls. It runs the local
 * checks first, and only then borrows a client from the DBA connection pool to ask the server
 * whether the login already exists. The client goes back to the pool on every path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.UI.Properties;
using GalvoMex;

namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    /// <summary>
    /// Login (name and password) the data access will use, for all database types but SQL Server.
    /// </summary>
    internal class AuthenticationPage : CreateDBWizardPage
    {
        private Label lblLogin;
        private TextBox txtNewLogin;
        private Label lblPassword;
        private TextBox txtNewPassword;
        private Label lblConfirmPassword;
        private TextBox txtNewPasswordConfirm;

        public AuthenticationPage()
        {
            InitializeComponent();
        }

        public override bool IWantToBeNext()
        {
            // DBAConnectionSettings must already be set when this is asked, because it is
            // dereferenced without a null check.
            return CollectedData.DBAConnectionSettings.DatabaseType != DbType.MSSQL;
        }

        protected override void CopyCollectedDataToControls()
        {
            txtNewLogin.Text = CollectedData.CreateDatabaseInfo.LoginInformation.UserName;
            txtNewPassword.Text = CollectedData.CreateDatabaseInfo.LoginInformation.Password.ToNormalString();
            txtNewPasswordConfirm.Text = CollectedData.CreateDatabaseInfo.LoginInformation.PasswordConfirm.ToNormalString();
        }

        protected override void CopyControlsToCollectedData()
        {
            // Only the name is trimmed; the passwords are kept exactly as typed, so leading or
            // trailing spaces are part of the password.
            CollectedData.CreateDatabaseInfo.LoginInformation.UserName = txtNewLogin.Text.Trim();
            CollectedData.CreateDatabaseInfo.LoginInformation.Password = txtNewPassword.Text.ToSecureString();
            CollectedData.CreateDatabaseInfo.LoginInformation.PasswordConfirm = txtNewPasswordConfirm.Text.ToSecureString();
            // This page always stores a name-and-password login and never Windows authentication.
            CollectedData.CreateDatabaseInfo.LoginInformation.UseWindowsAuthentication = false;
        }

        protected override bool Validate()
        {
            DatabaseLoginInformation login = CollectedData.CreateDatabaseInfo.LoginInformation;
            // The name was trimmed on copy, so a name of only spaces reaches this check as empty
            // and is rejected.
            if (string.IsNullOrWhiteSpace(login.UserName))
            {
                ShowValidationErrorMessage(Resources.PleaseSpecifyANonEmptyUsername);
                return false;
            }
            if (string.IsNullOrEmpty(login.Password.ToNormalString()))
            {
                ShowValidationErrorMessage(Resources.PleaseSpecifyANonEmptyPassword);
                return false;
            }
            // string.Equals compares ordinally, so case matters: "Abc" and "abc" are reported as
            // not matching.
            if (!login.Password.ToNormalString().Equals(login.PasswordConfirm.ToNormalString()))
            {
                ShowValidationErrorMessage(Resources.PasswordsDoNotMatch);
                return false;
            }

            // Starts as null so that the ReturnClient call in finally has a defined value even if
            // TryGetClient throws.
            IDbClient client = null;
            try
            {
                bool loginExists = false;
                Result result = CollectedData.DBAConnectionPool.TryGetClient(out client);
                // Result is tested as a bool; when getting a client fails, the lookup is skipped
                // and that failure is reported below.
                if (result)
                    result = client.TryLoginAccountExists(login.UserName, out loginExists);
                if (!result)
                {
                    // a database type that cannot look logins up lets the user go on
                    FailedResult failedResult = result as FailedResult;
                    if (failedResult != null && failedResult.Exception is NotSupportedException)
                        return true;
                    // Any other failure, a connection failure included, keeps the user on the
                    // page.
                    ShowValidationErrorMessage(Resources.ErrorDuringLoginNameValidation, result.Error);
                    return false;
                }
                if (loginExists)
                {
                    ShowValidationErrorMessage(Resources.LoginAlreadyExistsError, login.UserName);
                    return false;
                }
                return true;
            }
            finally
            {
                // Runs on each return above, including the early NotSupportedException return, so
                // no borrowed client is kept.
                CollectedData.DBAConnectionPool.ReturnClient(ref client);
            }
        }

        private void InitializeComponent()
        {
            this.lblLogin = new System.Windows.Forms.Label();
            this.txtNewLogin = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtNewPassword = new System.Windows.Forms.TextBox();
            this.lblConfirmPassword = new System.Windows.Forms.Label();
            this.txtNewPasswordConfirm = new System.Windows.Forms.TextBox();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            this.contentPanel.Controls.AddRange(new Control[] { this.lblLogin, this.txtNewLogin, this.lblPassword, this.txtNewPassword, this.lblConfirmPassword, this.txtNewPasswordConfirm });
            this.titleLabel.Text = "Authentication";
            this.subtitleLabel.Text = "Specify the login that the data access will use.";
            this.lblLogin.AutoSize = true;
            this.lblLogin.Location = new Point(16, 24);
            this.lblLogin.Name = "lblLogin";
            this.lblLogin.Text = "Login name:";
            this.txtNewLogin.Location = new Point(140, 21);
            this.txtNewLogin.Name = "txtNewLogin";
            this.txtNewLogin.Size = new Size(220, 21);
            this.txtNewLogin.TabIndex = 1;
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(16, 56);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password:";
            this.txtNewPassword.Location = new Point(140, 53);
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtNewPassword.Size = new Size(220, 21);
            this.txtNewPassword.TabIndex = 2;
            this.txtNewPassword.UseSystemPasswordChar = true;
            this.lblConfirmPassword.AutoSize = true;
            this.lblConfirmPassword.Location = new Point(16, 88);
            this.lblConfirmPassword.Name = "lblConfirmPassword";
            this.lblConfirmPassword.Text = "Confirm password:";
            this.txtNewPasswordConfirm.Location = new Point(140, 85);
            this.txtNewPasswordConfirm.Name = "txtNewPasswordConfirm";
            this.txtNewPasswordConfirm.Size = new Size(220, 21);
            this.txtNewPasswordConfirm.TabIndex = 3;
            this.txtNewPasswordConfirm.UseSystemPasswordChar = true;
            this.Name = "AuthenticationPage";
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
