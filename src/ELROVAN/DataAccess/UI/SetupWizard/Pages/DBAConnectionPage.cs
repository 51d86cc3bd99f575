/*
 * Wizard page that edits the DBA connection settings through a DatabaseConfig control and keeps
 * them in the shared CollectedData. Validate stores the control's settings, checks them, and, for
 * any database type except DB2, tries a connection on a background task before letting the page
 * pass.
 */
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using ELROVAN.DataAccess.UI.Controls;
using ELROVAN.DataAccess.UI.Properties;





namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    internal class DBAConnectionPage : CreateDBWizardPage
    {
        private System.ComponentModel.IContainer components;
        private DatabaseConfig databaseConfig1;

        public DBAConnectionPage()
        {
            InitializeComponent();
        }

        protected override void CopyCollectedDataToControls()
        {
            databaseConfig1.ConnectionSettings = CollectedData.DBAConnectionSettings;
        }

        protected override void CopyControlsToCollectedData()
        {
            CollectedData.DBAConnectionSettings = databaseConfig1.ConnectionSettings;
        }

        protected override bool Validate()
        {
            // Stored before the checks, so CollectedData keeps the current entries even when
            // validation fails.
            CollectedData.DBAConnectionSettings = databaseConfig1.ConnectionSettings;

            if (!databaseConfig1.ValidateSettings())
                return false;

            // DB2 skips the live connection test and passes once the settings validate.
            if (CollectedData.DBAConnectionSettings.DatabaseType != DbType.DB2)
            {
                GalvoMex.Result result = GalvoMex.Result.OKResult;
                // The connection attempt runs off the UI thread while this loop pumps window
                // messages every 200 ms, keeping the wizard responsive until the task ends.
                Task task = Task.Factory.StartNew(delegate { result = CollectedData.DBAConnectionPool.TryConnect(); });
                while (!task.Wait(200))
                    Application.DoEvents();

                // Result tests true on success; otherwise its Error text goes into the shown
                // message.
                if (result)
                    return true;
                   
                ShowValidationErrorMessage(string.Format(Resources.DBServerConnectError, result.Error));
                return false;
            }

            return true;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// ShowDatabaseName is set false, so the config control hides its database name field on
        /// this page.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DBAConnectionPage));
            this.databaseConfig1 = new ELROVAN.DataAccess.UI.DatabaseConfig();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.databaseConfig1);
            resources.ApplyResources(this.subtitleLabel, "subtitleLabel");
            resources.ApplyResources(this.titleLabel, "titleLabel");
            // 
            // databaseConfig1
            // 
            resources.ApplyResources(this.databaseConfig1, "databaseConfig1");
            this.databaseConfig1.Name = "databaseConfig1";
            this.databaseConfig1.ShowDatabaseName = false;
            // 
            // DBAConnectionPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DBAConnectionPage";
            this.contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }


    }
}
