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

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.lvContent = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.BackgroundImage = null;
            this.Banner.ForeColor = System.Drawing.Color.White;
            this.Banner.Size = new System.Drawing.Size(496, 61);
            this.Banner.Subtitle = "The following tasklets will be imported";
            this.Banner.Title = "Ready to Update";
            // 
            // lvContent
            // 
            this.lvContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvContent.Location = new System.Drawing.Point(3, 67);
            this.lvContent.Name = "lvContent";
            this.lvContent.Size = new System.Drawing.Size(490, 230);
            this.lvContent.TabIndex = 4;
            this.lvContent.UseCompatibleStateImageBehavior = false;
            this.lvContent.View = System.Windows.Forms.View.Details;
            this.lvContent.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvContents_ColumnClick);
            // 
            // BeforeUpdatePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvContent);
            this.Name = "BeforeUpdatePage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.PreUpdatePage_SetActive);
            this.WizardBack += new ELROVAN.UI.Wizard.WizardPageEventHandler(this.BeforeUpdatePage_WizardBack);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.lvContent, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
