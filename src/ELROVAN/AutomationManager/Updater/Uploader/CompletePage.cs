/*
 * The installer wizard's final page. Its constructor builds the label, then fills the banner and
 * the label from the add-on importer's resources. When the page becomes active, SetActive leaves
 * only Finish available and disables Cancel.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ELROVAN.UI.Wizard;

namespace ELROVAN.AutomationManager.Updater.Uploader
{
	/// <summary>
	/// Last page ("Complete"): Finish closes the installer.
	/// </summary>
	public class CompletePage : InternalWizardPage
	{
		private Label lblFinish;

		public CompletePage()
		{
			// Must run first, because it creates lblFinish, which the next lines fill in.
			InitializeComponent();
			Banner.Title = AddOnImporter.Properties.Resources.Complete_Title;
			Banner.Subtitle = AddOnImporter.Properties.Resources.Complete_SubTitle;
			lblFinish.Text = AddOnImporter.Properties.Resources.Complete_FinishText;
		}

		private void CompletePage_SetActive(object sender, CancelEventArgs e)
		{
			SetWizardButtons(WizardButtons.Finish);
			// Cancel is disabled here, so Finish is the only way to leave the last page.
			EnableCancelButton(false);
		}

		private void InitializeComponent()
		{
			this.lblFinish = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblFinish
			// 
			this.lblFinish.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblFinish.Location = new System.Drawing.Point(12, 80);
			this.lblFinish.Name = "lblFinish";
			this.lblFinish.Size = new System.Drawing.Size(472, 60);
			this.lblFinish.TabIndex = 1;
			// 
			// CompletePage
			// 
			this.Controls.Add(this.lblFinish);
			this.Name = "Complete";
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.CompletePage_SetActive);
			this.Controls.SetChildIndex(this.Banner, 0);
			this.ResumeLayout(false);
		}
	}
}
