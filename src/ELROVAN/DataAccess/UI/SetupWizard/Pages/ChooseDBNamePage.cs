/*
 * Collects the name of the database and checks it on the server with a client borrowed from the
 * DBA pool. The base page requires that the name does not exist yet. DB2ChooseDBNamePage sets
 * DatabaseMustExist to require that it does exist. The two IWantToBeNext overrides split on
 * DbType.DB2, so for any connection exactly one of the two pages is offered.
 */
using System.Drawing;
using System.Windows.Forms;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.UI.Properties;
using GalvoMex;

namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    /// <summary>
    /// Name of the database to create; it must not exist yet.
    /// </summary>
    internal class ChooseDBNamePage : CreateDBWizardPage
    {
        private Label lblDatabaseName;
        private TextBox txtDatabaseName;

        public ChooseDBNamePage()
        {
            InitializeComponent();
        }

        public override bool IWantToBeNext()
        {
            // Any type but DB2 uses this page; DB2 uses the subclass instead.
            return CollectedData.DBAConnectionSettings.DatabaseType != DbType.DB2;
        }

        /// <summary>True where the database must exist already instead of being created.</summary>
        protected virtual bool DatabaseMustExist
        {
            // The value is read in Validate to choose both the check and the error text.
            get { return false; }
        }

        protected override void CopyCollectedDataToControls()
        {
            txtDatabaseName.Text = CollectedData.CreateDatabaseInfo.DatabaseName;
        }

        protected override void CopyControlsToCollectedData()
        {
            // Trimming here means that a name of only spaces becomes empty and fails the check in
            // Validate.
            CollectedData.CreateDatabaseInfo.DatabaseName = txtDatabaseName.Text.Trim();
        }

        protected override bool Validate()
        {
            string databaseName = CollectedData.CreateDatabaseInfo.DatabaseName;
            if (string.IsNullOrEmpty(databaseName))
            {
                ShowValidationErrorMessage(Resources.NoDatabaseNameSpecified);
                return false;
            }

            IDbClient client = null;
            try
            {
                bool exists = false;
                Result result = CollectedData.DBAConnectionPool.TryGetClient(out client);
                // If no client is available, the existence lookup is skipped and the pool's
                // failure is shown as the validation error.
                if (result)
                    result = client.TryDatabaseNameExists(databaseName, out exists);
                if (!result)
                {
                    ShowValidationErrorMessage(Resources.ErrorDuringDatabaseNameValidation, result.Error);
                    return false;
                }
                // For example, if the name exists and DatabaseMustExist is false, then true !=
                // false and DatabaseAlreadyExists is shown. On DB2, a name that is missing gives
                // false != true and DatabaseShouldExist is shown.
                if (exists != DatabaseMustExist)
                {
                    ShowValidationErrorMessage(DatabaseMustExist ? Resources.DatabaseShouldExist : Resources.DatabaseAlreadyExists, databaseName);
                    return false;
                }
                return true;
            }
            finally
            {
                // Returns the borrowed client on every path, early returns included.
                CollectedData.DBAConnectionPool.ReturnClient(ref client);
            }
        }

        private void InitializeComponent()
        {
            this.lblDatabaseName = new System.Windows.Forms.Label();
            this.txtDatabaseName = new System.Windows.Forms.TextBox();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            this.contentPanel.Controls.Add(this.lblDatabaseName);
            this.contentPanel.Controls.Add(this.txtDatabaseName);
            this.titleLabel.Text = "Database Name";
            this.subtitleLabel.Text = "Specify the name of the database.";
            this.lblDatabaseName.AutoSize = true;
            this.lblDatabaseName.Location = new Point(16, 24);
            this.lblDatabaseName.Name = "lblDatabaseName";
            this.lblDatabaseName.Text = "Database name:";
            this.txtDatabaseName.Location = new Point(140, 21);
            this.txtDatabaseName.Name = "txtDatabaseName";
            this.txtDatabaseName.Size = new Size(300, 21);
            this.txtDatabaseName.TabIndex = 1;
            this.Name = "ChooseDBNamePage";
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// DB2: the database is created beforehand by the DBA; the wizard only checks that it exists.
    /// </summary>
    internal class DB2ChooseDBNamePage : ChooseDBNamePage
    {
        public override bool IWantToBeNext()
        {
            return CollectedData.DBAConnectionSettings.DatabaseType == DbType.DB2;
        }

        protected override bool DatabaseMustExist
        {
            get { return true; }
        }
    }
}
