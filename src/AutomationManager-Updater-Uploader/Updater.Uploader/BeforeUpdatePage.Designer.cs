namespace ELROVAN.AutomationManager.Updater.Uploader
{
    public partial class BeforeUpdatePage
    {
        #region Component member definition

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView lvContent;

        #endregion
    }
}
