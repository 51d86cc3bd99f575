namespace ELROVAN.DataAccess.UI.SetupWizard.Pages
{
    internal partial class FinishPage
    {
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Text = "Completing the Database Schema Creation Wizard";
            // 
            // subtitleLabel
            // 
            this.subtitleLabel.Text = "The database and its schema have been created.\r\n\r\nClick Finish to close the wizard.";
            // 
            // FinishPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "FinishPage";
            this.ResumeLayout(false);
        }
    }
}
