/*
 * Wizard page for choosing a maximum database size of up to 1 GB or up to 10 GB with two radio
 * buttons, kept in CollectedData.CreateDatabaseInfo. It asks to be the next page only when the DBA
 * connection's database type is MSSQLAZURE.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;




namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    internal class MSAzureDBStoragePage : CreateDBWizardPage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.RadioButton rbUpTo10GB;
        private System.Windows.Forms.RadioButton rbUpTo1GB;
        internal System.Windows.Forms.Label Label10;

        public MSAzureDBStoragePage()
        {
            InitializeComponent();
        }

        protected override void CopyControlsToCollectedData()
        {
            // Any state other than the 10 GB button checked is saved as UpTo1GB.
            CollectedData.CreateDatabaseInfo.MaxDatabaseSize = rbUpTo10GB.Checked ? MaxDatabaseSize.UpTo10GB : MaxDatabaseSize.UpTo1GB;
        }

        protected override void CopyCollectedDataToControls()
        {
            // A stored size that is neither value leaves both buttons unchecked.
            rbUpTo1GB.Checked = CollectedData.CreateDatabaseInfo.MaxDatabaseSize == MaxDatabaseSize.UpTo1GB;
            rbUpTo10GB.Checked = CollectedData.CreateDatabaseInfo.MaxDatabaseSize == MaxDatabaseSize.UpTo10GB;
        }

        /// <summary>
        /// Nothing in the try can throw, so this always returns true and never blocks moving on.
        /// </summary>
        protected override bool Validate()
        {
            bool ret = false;

            try
            {
                ret = true;
            }
            catch (Exception ex)
            {
                GalvoMex.ExceptionHandler.HandleException(ex);
            }

            return ret;
        }

        public override bool IWantToBeNext()
        {
            return CollectedData.DBAConnectionSettings.DatabaseType == DbType.MSSQLAZURE;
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
        /// rbUpTo1GB starts checked, so 1 GB is the choice until collected data is copied in.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MSAzureDBStoragePage));
            this.button1 = new System.Windows.Forms.Button();
            this.rbUpTo10GB = new System.Windows.Forms.RadioButton();
            this.rbUpTo1GB = new System.Windows.Forms.RadioButton();
            this.Label10 = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.rbUpTo10GB);
            this.contentPanel.Controls.Add(this.rbUpTo1GB);
            this.contentPanel.Controls.Add(this.Label10);
            resources.ApplyResources(this.subtitleLabel, "subtitleLabel");
            resources.ApplyResources(this.titleLabel, "titleLabel");
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            // 
            // rbUpTo10GB
            // 
            resources.ApplyResources(this.rbUpTo10GB, "rbUpTo10GB");
            this.rbUpTo10GB.Name = "rbUpTo10GB";
            this.rbUpTo10GB.TabStop = true;
            this.rbUpTo10GB.UseVisualStyleBackColor = true;
            // 
            // rbUpTo1GB
            // 
            resources.ApplyResources(this.rbUpTo1GB, "rbUpTo1GB");
            this.rbUpTo1GB.Checked = true;
            this.rbUpTo1GB.Name = "rbUpTo1GB";
            this.rbUpTo1GB.TabStop = true;
            this.rbUpTo1GB.UseVisualStyleBackColor = true;
            // 
            // Label10
            // 
            resources.ApplyResources(this.Label10, "Label10");
            this.Label10.Name = "Label10";
            // 
            // MSAzureDBStoragePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MSAzureDBStoragePage";
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);
        }

    }
}
